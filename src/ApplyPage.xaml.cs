/*
 * Shows apply progress. Once the page is loaded it subscribes to the App's engine events and
 * starts Engine.Apply. Each event goes to the Model first and is then turned into a status line or
 * a progress value. UI updates go through Dispatcher.Invoke because the engine raises these events
 * off the page's thread. When apply completes, the page fills the bar, enables Next and reports a
 * NextAuto exit to the Model, while Next and Cancel clicks report their own exits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Torlatix.Nlp.Setup.UI.Utility;

namespace Torlatix.Nlp.Setup.UI
{
    /// <summary>
    /// Interaction logic for ApplyPage.xaml
    /// </summary>
    public partial class ApplyPage : UserControl
    {
        public ApplyPage()
        {
            // Handlers attach on Loaded, so applying starts only once the page is shown; they
            // are detached on Unloaded, so a page that has been replaced is let go.
            Loaded += ApplyPage_Loaded;
            Unloaded += ApplyPage_Unloaded;
            InitializeComponent();

            // Only Uninstall picks the uninstall titles; every other launch action, repair
            // included, shows the install titles.
            var isUninstall = Model.InstallAction == LaunchAction.Uninstall;
            Title_0.Text = isUninstall ? Resource.Apply_Page_Uninstall_Title_0 : Resource.Apply_Page_Install_Title_0;
            Title_1.Text = isUninstall ? Resource.Apply_Page_Uninstall_Title_1 : Resource.Apply_Page_Install_Title_1;
        }

        /// <summary>
        /// These read through App.Current on each use, and the constructor already uses Model, so
        /// the page must be built after Run has set Current and Model.
        /// </summary>
        private App App { get { return App.Current; } }
        private Engine Engine { get { return App.Engine; } }
        private Model Model { get { return App.Model; } }

        void ApplyPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Loaded");

            App.ApplyBegin += App_ApplyBegin;
            App.CacheAcquireBegin += App_CacheAcquireBegin;
            App.CacheAcquireProgress += App_CacheAcquireProgress;
            App.CacheAcquireComplete += App_CacheAcquireComplete;
            App.CacheVerifyBegin += App_CacheVerifyBegin;
            App.CacheVerifyComplete += App_CacheVerifyComplete;
            App.ExecutePackageBegin += App_ExecutePackageBegin;
            App.ExecutePackageComplete += App_ExecutePackageComplete;
            App.Progress += App_Progress;
            App.Error += App_Error;
            App.ApplyComplete += App_ApplyComplete;

            // Apply must come after every handler is attached, or the engine's first callbacks
            // would go unseen.
            Engine.Apply(new WindowInteropHelper(App.Frame).Handle);
        }

        /// <summary>
        /// Mirrors Loaded handler for handler, removing all eleven that it added.
        /// </summary>
        void ApplyPage_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Unloaded");

            App.ApplyBegin -= App_ApplyBegin;
            App.CacheAcquireBegin -= App_CacheAcquireBegin;
            App.CacheAcquireProgress -= App_CacheAcquireProgress;
            App.CacheAcquireComplete -= App_CacheAcquireComplete;
            App.CacheVerifyBegin -= App_CacheVerifyBegin;
            App.CacheVerifyComplete -= App_CacheVerifyComplete;
            App.ExecutePackageBegin -= App_ExecutePackageBegin;
            App.ExecutePackageComplete -= App_ExecutePackageComplete;
            App.Progress -= App_Progress;
            App.Error -= App_Error;
            App.ApplyComplete -= App_ApplyComplete;
        }

        /// <summary>
        /// Invoke blocks the calling thread until the text is set on the page's thread, so statuses
        /// appear in the order the events arrive.
        /// </summary>
        private void ShowStatus(string status)
        {
            Dispatcher.Invoke(() => StatusTextBlock.Text = status);
        }

        private void ShowProgress(int overallPercentage)
        {
            Dispatcher.Invoke(() => ApplyProgressBar.Value = overallPercentage);
        }

        /// <summary>
        /// Unknown ids come back unchanged, as the data tests show, so an acquire event with a
        /// container id still yields readable text.
        /// </summary>
        private string PackageName(string packageId)
        {
            return App.BootstrapperApplicationData.GetPackageDisplayName(packageId);
        }

        void App_ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_ApplyBegin");
            Model.OnApplyBegin(e);
            ShowStatus(Resource.Apply_Begin);
        }

        void App_CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_CacheAcquireBegin " + e.PackageOrContainerId);
            Model.OnCacheAcquireBegin(e);
            ShowStatus(string.Format(Resource.Apply_Acquire, PackageName(e.PackageOrContainerId)));
        }

        void App_CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            // The progress handlers skip the log and only move the bar; acquire progress and apply
            // progress both write to the same bar.
            Model.OnCacheAcquireProgress(e);
            ShowProgress(e.OverallPercentage);
        }

        void App_CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_CacheAcquireComplete " + e.PackageOrContainerId + " " + e.Status);
            Model.OnCacheAcquireComplete(e);
        }

        void App_CacheVerifyBegin(object sender, CacheVerifyBeginEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_CacheVerifyBegin " + e.PackageId);
            Model.OnCacheVerifyBegin(e);
            ShowStatus(string.Format(Resource.Apply_Verify, PackageName(e.PackageId)));
        }

        void App_CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_CacheVerifyComplete " + e.PackageId + " " + e.Status);
            Model.OnCacheVerifyComplete(e);
        }

        void App_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_ExecutePackageBegin " + e.PackageId);
            Model.OnExecutePackageBegin(e);
            // Uses the same split as the titles, Uninstall against everything else, to pick the
            // per-package wording.
            var step = Model.InstallAction == LaunchAction.Uninstall ? Resource.Apply_Package_Uninstall : Resource.Apply_Package_Install;
            ShowStatus(string.Format(step, PackageName(e.PackageId)));
        }

        void App_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_ExecutePackageComplete " + e.PackageId + " " + e.Status);
            Model.OnExecutePackageComplete(e);
        }

        void App_Progress(object sender, ProgressEventArgs e)
        {
            Model.OnApplyProgress(e);
            ShowProgress(e.OverallPercentage);
        }

        void App_Error(object sender, ErrorEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_Error " + e.ErrorCode);
            Model.OnApplyError(e);
            // OnApplyError may leave HasErrors false, and the status then keeps its current text
            // instead of showing an error.
            if (Model.HasErrors)
                ShowStatus(Model.ErrorMessage);
        }

        void App_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_ApplyComplete " + e.Status);
            Model.OnApplyComplete(e);

            // Completion shows the error text if there is one, otherwise the done text, and sets
            // the bar to its Maximum whatever the last percentage was.
            Dispatcher.Invoke(() =>
            {
                StatusTextBlock.Text = Model.HasErrors ? Model.ErrorMessage : Resource.Apply_Complete;
                ApplyProgressBar.Value = ApplyProgressBar.Maximum;
                NextButton.IsEnabled = true;
            });

            // Reported after the Invoke returns, so the final status and the enabled Next are in
            // place before the Model chooses what follows; NextAuto is a separate exit from the
            // button's Next.
            Model.PageExit(this, UiStateProcessor.PageExit.NextAuto);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "CancelButton_Click");
            // Cancel reaches the Model only as a page exit; this handler does not call the engine
            // itself.
            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
