/*
 * Offers the first page of the setup flow. As soon as it loads it asks the Model for an automatic
 * exit, and its Next and Cancel buttons request the matching exits. Page state is kept in the
 * Model reached through App.Current.
 */
using System.Windows;
using System.Windows.Controls;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Torlatix.Nlp.Setup.UI
{
	public partial class FirstPage : UserControl
	{
		private Model Model => App.Current.Model;

		public FirstPage()
		{
			Loaded += Page_Loaded;
			InitializeComponent();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "Loaded");
			// Requesting NextAuto from Loaded lets the Model move on without the user clicking
			// Next.
			Model.PageExit(this, UiStateProcessor.PageExit.NextAuto);
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			Model.PageExit(this, UiStateProcessor.PageExit.Next);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "CancelButton_Click");
			Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
		}

	}
}
