/*
 * Final page after success: it offers help, and a Cancel that reports to the Model through
 * PageExit.
 */
using System.Windows;
using System.Windows.Controls;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Torlatix.Nlp.Setup.UI
{
    public partial class SuccessPage : UserControl
    {
        public SuccessPage()
        {
            Loaded += (sender, e) => this.Log(LogLevel.Verbose, "Loaded.");
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, "Unloaded.");
            
            InitializeComponent();
        }

        private Model Model
        {
            get { return App.Current.Model; }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Help_Click");

            // The help file name joins a fixed prefix with Model.FObjLanguageCode and is looked
            // for in the Help folder under Model.Location.
            var helpPath = System.IO.Path.Combine(Model.Location, "Help\\FineReaderServer" + Model.FObjLanguageCode + ".chm");

            // If the file is missing the click does nothing; otherwise the shell opens it with its
            // associated viewer.
            if (System.IO.File.Exists(helpPath))
            {
                System.Diagnostics.Process.Start(helpPath);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "CancelButton_Click");
            Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
        }
    }
}
