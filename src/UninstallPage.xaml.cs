/*
 * Shows the uninstall confirmation page and forwards Next and Cancel to the shared Model through
 * PageExit.
 */
using System.Windows;
using System.Windows.Controls;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Torlatix.Nlp.Setup.UI
{
    public partial class UninstallPage : UserControl
    {
        public UninstallPage()
        {
            Loaded += (sender, e) => this.Log(LogLevel.Verbose, "Loaded");
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, "Unloaded");

            InitializeComponent();
        }

        private App App { get { return Torlatix.Nlp.Setup.UI.App.Current; } }
        /// <summary>
        /// Fetched through App.Current on every access rather than stored, so the page always talks
        /// to the current Model.
        /// </summary>
        private Model Model { get { return App.Model; } }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "NextButton_Click");
            // The page starts nothing itself; it only reports Next and leaves the next step to the
            // Model.
            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "CancelButton_Click");
            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
