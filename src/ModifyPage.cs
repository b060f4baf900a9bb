/*
 * Lets the user choose a language and then Modify, Uninstall or Repair for an existing
 * installation, or open the administrator's guide. Each action button stores its LaunchAction in
 * the Model before requesting the matching page exit.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Torlatix.Nlp.Setup.UI
{
	public partial class ModifyPage : UserControl
	{
		public ModifyPage()
		{
			Loaded += ModifyPage_Loaded;
			Unloaded += (sender, e) =>
			{
				(this).Log(LogLevel.Verbose, "Unloaded");
			};
			InitializeComponent();
		}

		private void ModifyPage_Loaded(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "Loaded");

			// The combo box is filled starting from Model.ProductLanguage. If applying the
			// selected language reports a change, the hosting Frame reloads the page.
			FRSLanguages.PrepareComboBox(LanguageComboBox, Model.ProductLanguage);
			if (FRSLanguages.UseLanguageFromSelectedCombo(LanguageComboBox, Model))
				Frame.ReloadCurrentPage();

			// The handler is attached after the first check, so later user selections go through
			// the same apply-and-reload step.
			LanguageComboBox.SelectionChanged += (o, args) =>
			{
				(this).Log(LogLevel.Verbose, "Language_Click: " + LanguageComboBox.SelectedIndex);
				if (FRSLanguages.UseLanguageFromSelectedCombo(LanguageComboBox, Model))
					Frame.ReloadCurrentPage();
			};
		}
		private App App => App.Current;

		private Model Model => App.Model;
		private Frame Frame => Parent as Frame;
		private Engine Engine => App.Engine;

		private void AdminGuideButton_Click(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "AdminGuideButton_Click");
			// The guide is looked for first under the bundle's original source folder and then
			// under Model.Location. If neither file exists, nothing is opened. For example, an
			// FObjLanguageName of "English" gives "FineReaderServer_AdminGuide_English.pdf".
			var source = System.IO.Path.Combine(Engine.StringVariables["WixBundleOriginalSourceFolder"],
				"TORLATIX Nlp Components 3.0\\Administrator's Guide\\FineReaderServer_AdminGuide_" + Model.FObjLanguageName + ".pdf");
			if (System.IO.File.Exists(source))
				Process.Start(source);
			else
			{
				source = System.IO.Path.Combine(Model.Location,
					"Administrator's Guide\\FineReaderServer_AdminGuide_" + Model.FObjLanguageName + ".pdf");
				if (System.IO.File.Exists(source))
					Process.Start(source);
			}
		}

		private void ModifyButton_Click(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "ModifyButton_Click");
			// InstallAction is set before PageExit is called. Uninstall and Repair below follow
			// the same order.
			Model.InstallAction = LaunchAction.Modify;
			Model.PageExit(this, UiStateProcessor.PageExit.Modify);
		}

		private void UninstallButton_Click(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "UninstallButton_Click");
			Model.InstallAction = LaunchAction.Uninstall;
			Model.PageExit(this, UiStateProcessor.PageExit.Uninstall);
		}

		private void RepairButton_Click(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "RepairButton_Click");
			Model.InstallAction = LaunchAction.Repair;
			Model.PageExit(this, UiStateProcessor.PageExit.Repair);
		}
	}
}
