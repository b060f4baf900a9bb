/*
 * Shows the licence agreement page. On load it resets both agreement check boxes, disables Next
 * and fills the rich text box with the RTF text from resources. A change to either check box
 * decides again whether Next is allowed, and the buttons report Next or Back to the shared Model
 * through PageExit. A separate link opens the privacy policy web page for the Model's product
 * language.
 */
using Torlatix.Nlp.Setup.UI.Utility;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Torlatix.Nlp.Setup.UI
{
    public partial class EulaPage : UserControl
    {
        /// <summary>
        /// Captured once when the page is created, unlike the other pages, which read
        /// App.Current.Model on each use.
        /// </summary>
        private readonly Model Model = App.Current.Model;

        public EulaPage()
        {
            Loaded += EulaPage_Loaded;
            Unloaded += (sender, e) => this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Unloaded");

            InitializeComponent();
        }

        private void EulaPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Loaded");

            CheckAcceptEula.Checked += OnAgreementCheckChanged;
            CheckAcceptEula.Unchecked += OnAgreementCheckChanged;
            CheckAcceptPrivacyPolicy.Checked += OnAgreementCheckChanged;
            CheckAcceptPrivacyPolicy.Unchecked += OnAgreementCheckChanged;

            // The handlers are attached first, and Next is disabled explicitly because setting an
            // already unchecked box raises no Unchecked event.
            CheckAcceptEula.IsChecked = false;
            CheckAcceptPrivacyPolicy.IsChecked = false;
            NextButton.IsEnabled = false;

            try
            {
                // The resource string is turned into bytes and loaded as RTF over the whole
                // selection, replacing any existing content.
                using (MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(Resource.EULA)))
                {
                    EulaRichTextBox.SelectAll();
                    EulaRichTextBox.Selection.Load(stream, DataFormats.Rtf);
                }
            }
            catch (Exception ex)
            {
                this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, String.Format("EULA load failed: {0}", ex));
                // On failure the exception text is shown in the box itself, so the user can see
                // why the text is missing.
                EulaRichTextBox.AppendText(String.Format(" load failed: {0}", ex));
            }
        }

        private void OnAgreementCheckChanged(object sender, RoutedEventArgs e)
        {
            // Next is enabled only when both boxes are checked; a null (indeterminate) state
            // counts as unchecked, so EULA checked with privacy unchecked gives true && false,
            // which is false.
            NextButton.IsEnabled = CheckAcceptEula.IsChecked.GetValueOrDefault() && CheckAcceptPrivacyPolicy.IsChecked.GetValueOrDefault();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "NextButton_Click");

            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "CancelButton_Click");

            // The cancel button reports Back here, not Cancel.
            Model.PageExit(this, UiStateProcessor.PageExit.Back);
        }

        private string TorlatixPrivacyPolicyUrl { get { return "http://go.vendor.example/?Target=PrivacyPolicy&Language=" + Model.ProductLanguage; } }

        private void PrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            var startInfo = new ProcessStartInfo()
            {
                FileName = TorlatixPrivacyPolicyUrl,
                UseShellExecute = true
            };
            // UseShellExecute lets the shell open the URL with its default handler.
            Process.Start(startInfo);
        }
    }
}
