/*
 * Shows the stored error message when the page loads. For an uninstall it switches the title and
 * description to their uninstall texts, and otherwise leaves them unchanged. After that it asks
 * the Model to leave the page automatically. Cancel requests a cancel exit.
 */
using System.Windows;
using System.Windows.Controls;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Torlatix.Nlp.Setup.UI
{
	public partial class ErrorPage : UserControl
	{
		public ErrorPage()
		{
			Loaded += ErrorPage_Loaded;
			Unloaded += (sender, e) =>
			{
				(this).Log(LogLevel.Verbose, "Unloaded");
			};
			InitializeComponent();
		}

		private void ErrorPage_Loaded(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "ErrorPage_Loaded");
			// Only LaunchAction.Uninstall changes these three texts. Any other action keeps
			// whatever they already hold.
			if (Model.InstallAction == LaunchAction.Uninstall)
			{
				tbTitle0.Text = Resource.Error_Page_Title_0_Uninstall;
				tbTitle1.Text = Resource.Error_Page_Title_1_Uninstall;
				tbErrorDescription.Text = Resource.Error_Page_Description_Uninstall;
			}

			StatusTextBlock.Text = Model.ErrorMessage;
			
			// The automatic exit is requested after the error text has been set on the page.
			Model.PageExit(this, UiStateProcessor.PageExit.NextAuto);
		}
		private Model Model => App.Current.Model;

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "CancelButton_Click");
			Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
		}
	}
}
