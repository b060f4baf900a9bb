using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Torlatix.Nlp.Setup.UI;
using Torlatix.Nlp.Setup.UI.Utility;

[assembly: BootstrapperApplication(typeof(App))]

namespace Torlatix.Nlp.Setup.UI
{
    /// <summary>
    /// The class the Burn engine starts. It owns the model and the one window, Frame, whose pages
    /// drive detect, plan and apply.
    /// </summary>
    public class App : BootstrapperApplication
    {
        /// <summary>
        /// The exit code reported to the engine when the model holds an error.
        /// </summary>
        private const int ErrorExitCode = 1603;

        public static App Current { get; private set; }

        public Model Model { get; private set; }

        public Frame Frame { get; private set; }

        public BootstrapperApplicationData BootstrapperApplicationData { get; private set; }

        /// <summary>
        /// Engine threads call this too, so the message box is shown on the Frame's dispatcher.
        /// </summary>
        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons)
        {
            return Frame.Dispatcher.Invoke(() => System.Windows.Forms.MessageBox.Show(message, caption, buttons));
        }

        protected override void Run()
        {
            Current = this;
            this.Log(LogLevel.Verbose, "Run");

            // Burn writes the bundle's data file beside this assembly.
            var document = new XmlDocument();
            document.Load(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "BootstrapperApplicationData.xml"));
            BootstrapperApplicationData = new BootstrapperApplicationData(document);

            Model = new Model();
            Frame = new Frame();

            // The pages' Loaded handlers drive the engine, so the Frame is shown in every display
            // mode; a silent run keeps it minimized and out of the taskbar.
            if (Model.IsSilentMode)
            {
                Frame.WindowState = WindowState.Minimized;
                Frame.ShowInTaskbar = false;
            }

            Frame.Show();
            Model.PageExit(null, UiStateProcessor.PageExit.Next);

            // Frame_Closed shuts the dispatcher down, which ends this loop.
            Dispatcher.Run();

            Engine.Quit(Model.HasErrors ? ErrorExitCode : 0);
        }
    }
}
