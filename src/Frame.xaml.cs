/*
 * Hosts the setup wizard window. Pages are UserControls placed into Content by SwitchPage, which
 * is called with a page type, or with null to close. Closing is cancelled when Model.CanCloseFrame
 * returns false, and once the window has closed the dispatcher is shut down.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Torlatix.Nlp.Setup.UI
{
    public partial class Frame : Window
    {
        private App App { get { return Torlatix.Nlp.Setup.UI.App.Current; } }
        private Model Model { get { return App.Model; } }

        public Frame()
        {
            Loaded += Frame_Loaded;
            Closed += Frame_Closed;
            Closing += Frame_Closing;
            Unloaded += (sender, e) => this.Log(LogLevel.Verbose, "Unloaded");

            InitializeComponent();
        }

        private void Frame_Loaded(object sender, RoutedEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Loaded");
            Title = App.BootstrapperApplicationData.GetBundleDisplayName();
        }

        private void Frame_Closed(object sender, EventArgs e)
        {
            this.Log(LogLevel.Verbose, "Closed.");
            // Shutting down the dispatcher ends this thread's message loop after the window is
            // gone.
            Dispatcher.InvokeShutdown();
        }

        private void Frame_Closing(object sender, CancelEventArgs e)
        {
            this.Log(LogLevel.Verbose, "Cancel Closing.");
            if (!Model.CanCloseFrame())
            {
                e.Cancel = true;
            }
        }

        public void SwitchPage(Type newPage)
        {
            if (newPage == null)
            {
                // A null page type means the wizard is finished, so the window is asked to close
                // instead of switching.
                Dispatcher.Invoke((Action)Close);
                return;
            }

            Dispatcher.Invoke((Action)(() => {
                // Runs on the UI thread through Invoke. A current page of the same type is kept,
                // so its state survives a switch to itself, and only a different type is newly
                // constructed.
                if (Content == null || Content.GetType() != newPage)
                {
                    Content = Activator.CreateInstance(newPage);
                }
            }));
        }
        
        public void ReloadCurrentPage()
        {
            Dispatcher.Invoke((Action)(() =>
            {
                if (Content != null)
                {
                    // A fresh instance runs the constructor again, so pages that read the Model
                    // while constructing pick up its current values.
                    Content = Activator.CreateInstance(Content.GetType());
                }
            }));
        }
    }
}
