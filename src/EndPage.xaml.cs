/*
 * Shows the final wizard page. The constructor reads the shared Model once to pick which result
 * texts and error status to show, and the cancel handler hands control back to the Model through
 * PageExit. Because every choice is made in the constructor, a later change to Model.ErrorMessage
 * or InstallAction only appears when a new instance is created.
 */
using System.Windows;
using System.Windows.Controls;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
namespace Torlatix.Nlp.Setup.UI
{
    public partial class EndPage : UserControl 
    {
        public EndPage()
        {
            Loaded += (sender, e) => this.Log(LogLevel.Verbose, "Loaded.");
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, "Unloaded.");

            InitializeComponent();

            // A null or empty ErrorMessage hides the status line; Hidden rather than Collapsed
            // keeps its layout space.
            if (!string.IsNullOrEmpty(Model.ErrorMessage))
            {
                StatusTextBlock.Visibility = Visibility.Visible;
                StatusTextBlock.Text = Model.ErrorMessage;
            }
            else
            {
                StatusTextBlock.Visibility = Visibility.Hidden;
            }

            // Uninstall returns early so the repair check below is skipped; for any action other
            // than Uninstall or Repair, the install texts stay as they are.
            if (Model.InstallAction == LaunchAction.Uninstall)
            {
                TextInstallCap.Visibility = Visibility.Hidden;
                TextInstall.Visibility = Visibility.Hidden;
                TextUninstallCap.Visibility = Visibility.Visible;
                TextUninstall.Visibility = Visibility.Visible;
                return;
            }
            
            if (Model.InstallAction == LaunchAction.Repair)
            {
                TextInstallCap.Visibility = Visibility.Hidden;
                TextInstall.Visibility = Visibility.Hidden;
                TextRepairCap.Visibility = Visibility.Visible;
                TextRepair.Visibility = Visibility.Visible;
            }

            
        }
        

        /// <summary>
        /// Copies ErrorMessage into the status text and asks the Model to move on by itself with
        /// NextAuto.
        /// </summary>
        private void EndPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "EndPage_Loaded");
            
            StatusTextBlock.Text = Model.ErrorMessage;
            Model.PageExit(this, UiStateProcessor.PageExit.NextAuto);
        }

        private Model Model
        {
            get { return App.Current.Model; }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "CancelButton_Click");
            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
