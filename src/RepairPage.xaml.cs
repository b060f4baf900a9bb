/*
 * Shows the repair choice page and passes the user's Next or Cancel to the shared Model through
 * PageExit.
 */
using System.Windows;
using System.Windows.Controls;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Torlatix.Nlp.Setup.UI
{
    public partial class RepairPage : UserControl
    {
        public RepairPage()
        {
            Loaded += (sender, e) => this.Log(LogLevel.Verbose, "Loaded");
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, "Unloaded");

            InitializeComponent();

            // When the bundle needs an upgrade, the page is reworded as an update: the titles and
            // hint come from the update resources, the cancel hint is hidden and Next is
            // relabelled OK, while its click still reports Next.
            if (Model.IsBundleUpgradeRequired)
            {
                Title_0.Text = Resource.Repair_Page_Title_0_Update;
                Title_1.Text = Resource.Repair_Page_Title_1_Update;
                Hint.Text = Resource.Upgrade_Old_Version_Warning;
                Hint_Cancel.Visibility = Visibility.Hidden;
                NextButton.Content = Resource.Common_Button_OK;
            }
        }

        private App App { get { return Torlatix.Nlp.Setup.UI.App.Current; } }
        /// <summary>
        /// Read through App.Current on each access, so it always reflects the current Model.
        /// </summary>
        private Model Model { get { return App.Model; } }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "NextButton_Click");
            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "CancelButton_Click");
            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
