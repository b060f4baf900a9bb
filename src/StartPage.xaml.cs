/*
 * Lets the user pick the interface language and open the administrator's guide before moving on.
 * On load, the language combo is filled from the Model's product language. Whenever the selected
 * language differs from the one in effect, the hosting Frame reloads the page. The IFilter button
 * hands the Next decision to the Model.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Torlatix.Nlp.Setup.UI.Utility;

namespace Torlatix.Nlp.Setup.UI
{
    /// <summary>
    /// Interaction logic for StartPage.xaml
    /// </summary>
    public partial class StartPage : UserControl
    {
        public StartPage()
        {
            Loaded += StartPage_Loaded;
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, "Unloaded");
            InitializeComponent();
        }

        void StartPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Loaded");

            FRSLanguages.PrepareComboBox(LanguageComboBox, Model.ProductLanguage);
            // Applying the preselected item at once covers a Model language whose culture is not
            // yet in use; if nothing was preselected, this returns false and no reload happens.
            if (FRSLanguages.UseLanguageFromSelectedCombo(LanguageComboBox, Model))
            {
                Frame.ReloadCurrentPage();
            }

            // The handler is attached after PrepareComboBox, so filling and preselecting the combo
            // does not raise it.
            LanguageComboBox.SelectionChanged += (o, args) =>
            {
                this.Log(LogLevel.Verbose, string.Format("Language_Click: {0}", LanguageComboBox.SelectedIndex));

                if (FRSLanguages.UseLanguageFromSelectedCombo(LanguageComboBox, Model))
                {
                    Frame.ReloadCurrentPage();
                }
            };
        }

        private App App { get { return App.Current; } }
        private Model Model { get { return App.Model; } }
        /// <summary>
        /// Null when the page is not hosted directly in a Frame.
        /// </summary>
        private Frame Frame { get { return Parent as Frame; } }

        private Engine Engine
        {
            get { return App.Engine; }
        }

        private void IFilterButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "IFilterButton_Click");
            Model.PageExit(this, UiStateProcessor.PageExit.Next);
        }

        // Starts FRS AdminGuide PDF if the file exists
        private void AdminGuideButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "AdminGuideButton_Click");

            // in original bundle
            var agPath = Path.Combine(Engine.StringVariables["WixBundleOriginalSourceFolder"], @"TORLATIX NLP Components 3.0\Administrator's Guide\FineReaderServer_AdminGuide_" + Model.FObjLanguageName + ".pdf");
            // WixBundleOriginalSourceFolder is the folder the bundle was started from; the file
            // name ends with the Model's FObj language name, e.g. German gives
            // FineReaderServer_AdminGuide_German.pdf.
            if (File.Exists(agPath))
            {
                Process.Start(agPath);
            }
            else
            {
                // in installed product folder
                var parent = ProcessExtensions.Parent();
                // The fallback looks next to the main module of this process's parent process; if
                // neither file exists, the click does nothing.
                var location = Path.GetDirectoryName(parent.MainModule.FileName);
                agPath = Path.Combine(location, @"Administrator's Guide\FineReaderServer_AdminGuide_" + Model.FObjLanguageName + ".pdf");
                if (File.Exists(agPath))
                {
                    Process.Start(agPath);
                }
            }
        }
    }
}
