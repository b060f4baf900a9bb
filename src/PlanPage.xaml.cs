/*
 * Shows planning progress for the install action chosen earlier in the wizard. When the page loads
 * it subscribes to the application's plan events and asks the engine to plan Model.InstallAction.
 * Each event is first handed to the Model and then turned into a message that replaces the status
 * line and is appended to the summary. When planning completes, Next is enabled and the Model is
 * told to leave the page automatically, while the Next and Cancel buttons hand the same page-exit
 * decision to the Model explicitly.
 */
using System.Windows;
using System.Windows.Controls;
using ActionState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ActionState;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Torlatix.Nlp.Setup.UI.Utility;

namespace Torlatix.Nlp.Setup.UI
{
    /// <summary>
    /// Interaction logic for PlanPage.xaml
    /// </summary>
    public partial class PlanPage : UserControl
    {
        public PlanPage()
        {
            // Handlers attach on Loaded, not in the constructor, so planning starts only once the
            // page is shown; they are detached on Unloaded, so a page left behind by a re-plan
            // no longer handles the engine's callbacks.
            Loaded += PlanPage_Loaded;
            Unloaded += PlanPage_Unloaded;
            InitializeComponent();
        }


        /// <summary>
        /// App, Engine and Model are read through App.Current on every access, so the page keeps no
        /// references of its own.
        /// </summary>
        private App App { get { return App.Current; } }
        private Engine Engine { get { return App.Engine; } }
        private Model Model { get { return App.Model; } }

        void PlanPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Loaded");

            App.PlanBegin += App_PlanBegin;
            App.PlanPackageBegin += App_PlanPackageBegin;
            App.PlanMsiFeature += App_PlanMsiFeature;
            App.PlanPackageComplete += App_PlanPackageComplete;
            App.PlanComplete += App_PlanComplete;
            App.PlanRelatedBundle += App_PlanRelatedBundle;

            // Planning starts only after every handler is attached, so PlanBegin and the first
            // package events cannot be raised before the page listens for them.
            Engine.Plan(Model.InstallAction);
        }

        void PlanPage_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Unloaded");

            App.PlanBegin -= App_PlanBegin;
            App.PlanPackageBegin -= App_PlanPackageBegin;
            App.PlanMsiFeature -= App_PlanMsiFeature;
            App.PlanPackageComplete -= App_PlanPackageComplete;
            App.PlanComplete -= App_PlanComplete;
            App.PlanRelatedBundle -= App_PlanRelatedBundle;
        }

        void App_PlanBegin(object sender, PlanBeginEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_PlanBegin");

            // The Model is updated before the UI, here and in each plan handler, so the page text
            // reflects state the Model already holds.
            Model.OnPlanBegin();

            // Dispatcher.Invoke runs the update on the thread that owns the page and waits for it,
            // so the controls are touched only from that thread.
            Dispatcher.Invoke(() =>
            {
                StatusTextBlock.Text = Resource.Apply_Begin;
            });
        }

        void App_PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            this.Log(LogLevel.Verbose, string.Format("{0} {1} {2}", "App_PlanPackageBegin", e.PackageId, e.State));

            Model.OnPlanPackageBegin(e);

            Dispatcher.Invoke(() =>
            {
                // The line joins the package's display name and its planned state and ends in
                // CRLF; StatusTextBlock shows only the newest line, while SummaryTextBlock
                // accumulates every line.
                var msg = string.Format(Resource.Detect_Package_Begin, App.BootstrapperApplicationData.GetPackageDisplayName(e.PackageId)) + " " +
                    string.Format(Resource.Detect_Package_Complete, e.State) + "\r\n";
                StatusTextBlock.Text = msg;
                SummaryTextBlock.Text += msg;
            });
        }

        void App_PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_PlanMsiFeature " + e.FeatureId + " " + e.State);

            Model.OnPlanMsiFeature(e);

            Dispatcher.Invoke(() =>
            {
                var msg = string.Format(Resource.Detect_Package_Feature, e.FeatureId, e.State) +
                    "\r\n";
                StatusTextBlock.Text = msg;
                SummaryTextBlock.Text += msg;
            });
        }

        void App_PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_PlanPackageComplete " + e.Execute);

            Model.OnPlanPackageComplete(e);

            // HasErrors is checked after the Model has processed the completed package, so an
            // error found at this point replaces the normal completion line with
            // Model.ErrorMessage.
            if (Model.HasErrors)
            {
                Dispatcher.Invoke(() =>
                {
                    var msg = Model.ErrorMessage + "\r\n";
                    StatusTextBlock.Text = msg;
                    SummaryTextBlock.Text += msg;
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    var msg = string.Format(Resource.Detect_Complete, e.Execute) +
                        "\r\n";
                    StatusTextBlock.Text = msg;
                    SummaryTextBlock.Text += msg;
                });
            }
        }

        void App_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            this.Log(LogLevel.Verbose, "App_PlanComplete " + e.Status);

            Model.OnPlanComplete(e);

            Dispatcher.Invoke(() =>
            {
                // The final line reports Model.InstallAction as read after OnPlanComplete, not
                // e.Status, which is only logged.
                var msg = string.Format(Resource.Detect_Complete, Model.InstallAction) +
                    "\r\n";
                StatusTextBlock.Text = msg;
                SummaryTextBlock.Text += msg;
                NextButton.IsEnabled = true;
            });

            // Next is enabled inside the blocking Invoke, so it is already usable when PageExit
            // with NextAuto runs afterwards.
            Model.PageExit(this, UiStateProcessor.PageExit.NextAuto);
        }

        void App_PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            // Related bundles are only logged; this handler does not pass them to the Model.
            this.Log(LogLevel.Verbose, "App_PlanRelatedBundle " + e.BundleId + " " + e.State);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Next and Cancel leave the choice of the following page to Model.PageExit, passing
            // this page as the source.
            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "CancelButton_Click");

            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
