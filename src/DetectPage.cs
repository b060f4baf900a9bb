/*
 * Drives and shows the installer's detection phase, and can find the parent of the current
 * process. DetectPage subscribes to the application's detect events when it is loaded, then starts
 * detection on the engine. Each callback first passes its data to the shared Model and then
 * updates two text blocks on the page's dispatcher thread. StatusTextBlock shows only the newest
 * line, while SummaryTextBlock collects all of them. When detection completes, the page enables
 * Next and asks the Model to leave the page automatically. ProcessExtensions reads Windows
 * performance counters to map the current process to its creating process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Torlatix.Nlp.Setup.UI.Utility;

namespace Torlatix.Nlp.Setup.UI
{
	public static class ProcessExtensions
	{
		/// <summary>
		/// Performance counter instances of the "Process" category are named after the process,
		/// with "#index" added for duplicates. The loop tries each candidate name and returns the
		/// one whose "ID Process" counter equals pid. For example, with three processes named
		/// "setup", it tries "setup", "setup#1" and "setup#2".
		/// </summary>
		private static string FindIndexedProcessName(int pid)
		{
			var processName = Process.GetProcessById(pid).ProcessName;
			var processesByName = Process.GetProcessesByName(processName);
			string processIndexdName = null;

			for (var index = 0; index < processesByName.Length; index++)
			{
				processIndexdName = index == 0 ? processName : processName + "#" + index;
				// Each counter is created for a single lookup and disposed at the end of the loop
				// iteration.
				using var processId = new PerformanceCounter("Process", "ID Process", processIndexdName);
				if ((int)processId.NextValue() == pid)
				{
					return processIndexdName;
				}
			}

			return processIndexdName;
		}

		private static Process FindPidFromIndexedProcessName(string indexedProcessName)
		{
			// The "Creating Process ID" counter for the instance holds the PID of the process that
			// started it, which is then resolved to a Process object.
			using var parentId = 
				new PerformanceCounter("Process", "Creating Process ID", indexedProcessName);
			return Process.GetProcessById((int) parentId.NextValue());
		}

		/// <summary>
		/// Returns the process that started the current one, by way of its indexed counter instance
		/// name.
		/// </summary>
		public static Process Parent()
		{
			using (var process = Process.GetCurrentProcess())
				return FindPidFromIndexedProcessName(FindIndexedProcessName(process.Id));
		}
	}

	public partial class DetectPage : UserControl
	{
		public DetectPage()
		{
			Loaded += DetectPage_Loaded;
			Unloaded += DetectPage_Unloaded;
			InitializeComponent();
		}

		/// <summary>
		/// These properties are looked up through App.Current on each access instead of being
		/// stored in fields.
		/// </summary>
		private App App => App.Current;
		private Engine Engine => App.Engine;
		private Model Model => App.Model;

		/// <summary>
		/// Handlers are added on Loaded and removed on Unloaded, so a page that has been replaced
		/// no longer handles the engine's callbacks.
		/// </summary>
		private void DetectPage_Loaded(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "DetectPage_LoadedLoaded");
			// Every handler is attached before Engine.Detect is called below, so events raised
			// during detection have a handler to reach.
			App.DetectBegin += App_DetectBegin;
			App.DetectPackageBegin += App_DetectPackageBegin;
			App.DetectMsiFeature += App_DetectMsiFeature;
			App.DetectPackageComplete += App_DetectPackageComplete;
			App.DetectComplete += App_DetectComplete;
			App.DetectUpdateBegin += App_DetectUpdateBegin;
			App.DetectUpdate += App_DetectUpdate;
			App.DetectUpdateComplete += App_DetectUpdateComplete;
			App.DetectRelatedBundle += App_DetectRelatedBundle;
			App.DetectRelatedMsiPackage += App_DetectRelatedMsiPackage;
			Engine.Detect();
		}

		private void DetectPage_Unloaded(object sender, RoutedEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "Unloaded");
			App.DetectBegin -= App_DetectBegin;
			App.DetectPackageBegin -= App_DetectPackageBegin;
			App.DetectMsiFeature -= App_DetectMsiFeature;
			App.DetectPackageComplete -= App_DetectPackageComplete;
			App.DetectComplete -= App_DetectComplete;
			App.DetectUpdateBegin -= App_DetectUpdateBegin;
			App.DetectUpdate -= App_DetectUpdate;
			App.DetectUpdateComplete -= App_DetectUpdateComplete;
			App.DetectRelatedBundle -= App_DetectRelatedBundle;
			App.DetectRelatedMsiPackage -= App_DetectRelatedMsiPackage;
		}

		/// <summary>
		/// DetectBegin assigns SummaryTextBlock instead of appending to it, so each detection run
		/// starts with an empty summary.
		/// </summary>
		private void App_DetectBegin(object sender, DetectBeginEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectBegin: Installed = " + e.Installed);
			Model.OnDetectBegin(e);
			// Dispatcher.Invoke runs the update on the page's dispatcher thread and waits for it
			// to finish before the handler returns.
			this.Dispatcher.Invoke(() =>
			{
				var status = Resource.Detect_Begin + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text = status;
			});
		}

		private void App_DetectPackageBegin(object sender, DetectPackageBeginEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectPackageBegin:  " + e.PackageId);
			Model.OnDetectPackageBegin(e.PackageId);
			this.Dispatcher.Invoke(() =>
			{
				// The package id is turned into a display name here, so the status line shows that
				// name and not the raw id.
				var packageName = App.BootstrapperApplicationData.GetPackageDisplayName(e.PackageId);
				var status = string.Format(Resource.Detect_Package_Begin, packageName) + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
			});
		}

		private void App_DetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectMsiFeature:  " + e.PackageId + ";" + e.FeatureId + "=" + e.State);
			Model.OnDetectFeature(e.PackageId, e.FeatureId, e.State);
			this.Dispatcher.Invoke(() =>
			{
				var status = string.Format(Resource.Detect_Package_Feature, e.FeatureId, e.State) + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
			});
		}

		private void App_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectPackageComplete:  " + e.PackageId + "=" + e.State);
			Model.OnDetectPackageComplete(e.PackageId, e.State);
			this.Dispatcher.Invoke(() =>
			{
				var status = string.Format(Resource.Detect_Package_Complete, e.State) + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
			});
		}

		/// <summary>
		/// The three update handlers only report progress on the page and pass nothing to the
		/// Model.
		/// </summary>
		private void App_DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectUpdateBegin:  " + e.UpdateLocation);
			this.Dispatcher.Invoke(() =>
			{
				var status = Resource.Detect_Update + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
			});
		}

		private void App_DetectUpdate(object sender, DetectUpdateEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectUpdate:  " + e.Version);
			this.Dispatcher.Invoke(() =>
			{
				var status = string.Format(Resource.Detect_Version, e.Version) + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
			});
		}

		private void App_DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectUpdateComplete  " + e.UpdateLocation);
			this.Dispatcher.Invoke(() =>
			{
				var status = string.Format(Resource.Detect_Location, e.UpdateLocation) + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
			});
		}

		private void App_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectRelatedBundle version:" + e.Version + ", operation:" + e.Operation);
			Model.OnDetectRelatedBundle(e);
			this.Dispatcher.Invoke(() =>
			{
				var status = string.Format(Resource.Detect_Related_Bundle, e.ProductCode, e.Operation) + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
			});
		}

		private void App_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
		{
			(this).Log(LogLevel.Verbose, $"App_DetectRelatedMsiPackage package: {e.PackageId}, version: {e.Version}, operation: {e.Operation}");
			this.Dispatcher.Invoke(() =>
			{
				var status = string.Format(Resource.Detect_Related_Package, e.PackageId, e.Operation) + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
			});
			// Here the Model is updated after the text blocks, the reverse of the order used in
			// the other handlers.
			Model.OnDetectRelatedMsiPackage(e);
		}

		private void App_DetectComplete(object sender, DetectCompleteEventArgs e)
		{
			(this).Log(LogLevel.Verbose, "App_DetectComplete:  " + ((StatusEventArgs)e).Status);
			Model.OnDetectComplete();

			// HasErrors, ErrorMessage and InstallAction are read only after Model.OnDetectComplete
			// has run. When there is an error, its message is appended before the completion line.
			if (Model.HasErrors)
				this.Dispatcher.Invoke(() =>
				{
					var status = Model.ErrorMessage + "\r\n";
					StatusTextBlock.Text = status;
					SummaryTextBlock.Text += status;
				});

			this.Dispatcher.Invoke(() =>
			{
				var status = string.Format(Resource.Detect_Complete, Model.InstallAction) + "\r\n";
				StatusTextBlock.Text = status;
				SummaryTextBlock.Text += status;
				// Next is enabled only at this point, so a manual advance is possible only once
				// detection has completed.
				NextButton.IsEnabled = true;
			});

			// The automatic exit is requested last, after the Model and the page text have been
			// updated.
			Model.PageExit(this, UiStateProcessor.PageExit.NextAuto);
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			Model.PageExit(this, UiStateProcessor.PageExit.Next);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Model.PageExit(this, UiStateProcessor.PageExit.Cancel);
		}
	}
}
