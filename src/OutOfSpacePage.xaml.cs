/*
 * Shows the model's disk-shortage details and logs loading and unloading; its button leaves
 * through the page state machine as a Back exit.
 */
using System.Windows;
using Torlatix.Nlp.Setup.UI.Utility;

namespace Torlatix.Nlp.Setup.UI
{
	/// <summary>
	/// Логика взаимодействия для OutOfSpacePage.xaml
	/// </summary>
	public partial class OutOfSpacePage
	{
		private App App => Torlatix.Nlp.Setup.UI.App.Current;
		private Model Model => App.Model;

		public OutOfSpacePage()
		{
			InitializeComponent();
			// Read once here, so the page must be built after planning has created the install
			// cost.
			Desc.Text = Model.OutOfDiskSpaceInfo;

			Loaded += ( sender, e ) => this.Log( Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Loaded" );
			Unloaded += ( sender, e ) => this.Log( Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Unloaded" );
		}

		private void NextButton_Click( object sender, RoutedEventArgs e )
		{
			this.Log( Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "NextButton_Click" );
			// UiStateProcessor chooses the page that follows this Back exit.
			Model.PageExit( this, UiStateProcessor.PageExit.Back );
		}
	}
}
