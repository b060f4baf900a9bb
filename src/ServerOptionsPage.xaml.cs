/*
 * Edits the install location. The text box is filled from Model.Location when the page loads, and
 * SaveModel writes it back before Back or Next leaves the page, while Cancel leaves the Model
 * untouched. Next only leaves when Model.CheckCorrectMessageBox agrees. The constructor hides the
 * folder group unless the action is Install and disables Back for a built-in call.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Controls;
using Torlatix.Nlp.Setup.UI.Utility;

namespace Torlatix.Nlp.Setup.UI
{
    public partial class ServerOptionsPage : UserControl
    {
        public ServerOptionsPage()
        {
            Loaded += LocationPage_Loaded;
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, "Unloaded");

            InitializeComponent();

            if (Model.InstallAction != LaunchAction.Install)
            {
                GroupBoxDestFolder.Visibility = Visibility.Hidden;
            }

            if (Model.IsBuiltInCall)
            {
                BackButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Loading here, not in the constructor, refills the box from the Model each time the page
        /// is shown.
        /// </summary>
        private void LocationPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Loaded");
            LoadModel();
        }

        private App App { get { return Torlatix.Nlp.Setup.UI.App.Current; } }
        private Model Model { get { return App.Model; } }

        private void LoadModel()
        {
            LocationTextBox.Text = Model.Location;
            this.Log(LogLevel.Verbose, "Model loaded.");
        }

        private void SaveModel()
        {
            Model.Location = LocationTextBox.Text;
            this.Log(LogLevel.Verbose, "Model saved.");
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Only an OK result changes the text box; the chosen path reaches the Model only
                // on Back or Next.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    LocationTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "BackButton_Click");
            SaveModel();
            Model.PageExit(this, UiStateProcessor.PageExit.Back);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "NextButton_Click");
            SaveModel();
            // If the check fails the page stays open, but the location has already been saved to
            // the Model.
            if (Model.CheckCorrectMessageBox())
                Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "CancelButton_Click");
            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
