/*
 * Holds the installer UI's state and answers the bootstrapper engine's callbacks through the
 * detect, plan and apply phases. Detect callbacks feed package, feature and related-product data
 * into InstallModel, and OnDetectComplete then settles the launch action, copies that data into
 * this model and records any error. Plan callbacks push the model back into engine variables,
 * answer per-package and per-feature request states, and track disk cost. Apply and cache
 * callbacks check a cancel flag behind a ManualResetEvent, so an open cancel-confirmation dialog
 * holds them until the user answers. Each phase raises _needConfirmCancel and lowers
 * _canCloseFrameNow at its start and reverses both at its end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using DialogResult = System.Windows.Forms.DialogResult;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace Torlatix.Nlp.Setup.UI
{
	public partial class Model
	{
		public bool IsBuiltInCall = false;
		/// <summary>
		/// Cleared by setUninstall when planning begins for an uninstall.
		/// </summary>
		public bool Feature = false;
		private bool _isCancelled = false;
		private const bool NeedConfirmCancelDefault = false;
		/// <summary>
		/// While true, CanCloseFrame asks the user to confirm cancelling; it is true only between
		/// the begin and complete callbacks of detect, plan or apply.
		/// </summary>
		private bool _needConfirmCancel = NeedConfirmCancelDefault;

		#region Model variables

		public bool IsFullUIMode => App.Current.Command.Display == Display.Full;

		public bool IsSilentMode => App.Current.Command.Display == Display.None;

		/// <summary>
		/// True outside full UI; in full UI it is false only when SetupUiDebugMode reads "1", and a
		/// missing key or value counts as "0".
		/// </summary>
		public bool AutoGoNext
		{
			get
			{
				if (!IsFullUIMode)
					return true;
				using var key = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.LocalMachine, @"SOFTWARE\TORLATIX\NLP Components\3.0", false);
				return "1" != (key?.GetValue("SetupUiDebugMode")?.ToString() ?? "0");
			}
		}

		public bool IsCancelled
		{
			get { return _isCancelled; }
			// Setting true logs and sets an uninstall-specific or general cancel message; setting
			// false only clears the flag and leaves ErrorMessage as it was.
			private set
			{
				_isCancelled = value;
				if( false == _isCancelled )
					return;

				this.Log( LogLevel.Verbose, "Operation cancelled" );
				ErrorMessage = (InstallAction == LaunchAction.Uninstall ? Resource.Apply_Cancel_Uninstall : Resource.Apply_Cancel);
			}
		}

		private LaunchAction installAction;

		public LaunchAction InstallAction
		{
			get { return installAction; }
			// Logs the old and new action on every assignment, including the constructor's first
			// one.
			set
			{
				this.Log( LogLevel.Verbose, string.Format( Resource.Change_Property, "InstallAction", installAction, value ) );
				installAction = value;
			}
		}

		private bool isUnsupportedVersionInstalled;
		private InstallCost _installCost;

		private bool IsUnsupportedVersionInstalled
		{
			get { return isUnsupportedVersionInstalled; }
			// Logs only when set to true; OnDetectComplete turns a true value into the error that
			// stops detection processing.
			set
			{
				isUnsupportedVersionInstalled = value;
				if( isUnsupportedVersionInstalled )
					this.Log( LogLevel.Verbose, Resource.Another_Product_Version_Installed );
			}
		}

		public bool WasModulesUsed = false;

		/// <summary>
		/// Both read _installCost, which is created in OnPlanBegin, so they are valid only after
		/// planning has begun.
		/// </summary>
		public bool IsOutOfDiskSpace => _installCost.IsOutOfDiskSpace;
		public string OutOfDiskSpaceInfo => _installCost.GetOutOfDiskSpaceInfo();

		public bool MustShowEula = true;
		public string Location = string.Empty;

		private readonly UiStateProcessor _uiStateProcessor;

		/// <summary>
		/// Takes the launch action from the command line, then reads the product language from the
		/// registry and applies it.
		/// </summary>
		public Model()
		{
			_uiStateProcessor = new UiStateProcessor( this );

			InstallAction = App.Current.Command.Action;
			this.Log( LogLevel.Verbose, "Action at start is " + InstallAction.ToString() );

			ProductLanguage = FRSLanguages.GetLanguageCodeFromRegistry( this );
			FRSLanguages.UseLanguageFromModel( this );
		}

		/// <summary>
		/// CanCloseFrame returns this; it is false while any phase runs.
		/// </summary>
		private bool _canCloseFrameNow = true;

		private Features InstallModel = new Features();
		private CommandLine UserCommandLine = new CommandLine();

		private string _errorMessage = string.Empty;

		/// <summary>
		/// Starts signalled so CheckIsCancelled passes straight through; AskCancelConfirmation
		/// resets it while its dialog is open.
		/// </summary>
		private ManualResetEvent CancelDecisionWaitEvent = new ManualResetEvent( true );

		public string ErrorMessage
		{
			get { return _errorMessage; }
			// Every assignment is logged at error level, and HasErrors is true for any non-empty
			// value.
			private set
			{
				_errorMessage = value;
				this.Log( LogLevel.Error, "*** ERROR: " + _errorMessage );
			}
		}

		public bool HasErrors => !string.IsNullOrEmpty( ErrorMessage );

		public int FObjLanguageCode => FRSLanguages.GetByLocale( ProductLanguage ).FObjLangCode;

		public string FObjLanguageName => FRSLanguages.GetByLocale( ProductLanguage ).FObjLangName;

		#endregion

		#region External events (called by handlers)

		private bool isBundleUpgradeDetected;
		private bool IsBundleInstalled;

		public bool IsBundleUpgradeRequired => isBundleUpgradeDetected;

		/// <summary>
		/// Remembers whether the bundle is installed, which OnDetectComplete needs to reject an
		/// uninstall of nothing.
		/// </summary>
		public void OnDetectBegin( DetectBeginEventArgs e )
		{
			IsBundleInstalled = e.Installed;
			_needConfirmCancel = true;
			_canCloseFrameNow = false;
		}

		public void OnDetectPackageBegin( string package )
		{
			InstallModel.AddPackage( package );
		}

		public void OnDetectFeature( string package, string feature, FeatureState state )
		{
			InstallModel.AddFeature( package, feature, state );
		}

		public void OnDetectPackageComplete( string package, PackageState state )
		{
			InstallModel.AddPackageState( package, state );
		}

		/// <summary>
		/// Only during Install does anything happen: a Downgrade or None relation marks an
		/// unsupported version, while MinorUpdate or MajorUpgrade marks a bundle upgrade that keeps
		/// the action unchanged later.
		/// </summary>
		public void OnDetectRelatedBundle( DetectRelatedBundleEventArgs e )
		{
			if( e.Operation == RelatedOperation.Downgrade || e.Operation == RelatedOperation.None )
			{
				if( InstallAction == LaunchAction.Install )
				{
					IsUnsupportedVersionInstalled = true;
					return;
				}
			}
			else if( e.Operation == RelatedOperation.MinorUpdate && InstallAction == LaunchAction.Install )
			{
				isBundleUpgradeDetected = true;
			}
			else if( e.Operation == RelatedOperation.MajorUpgrade && InstallAction == LaunchAction.Install )
			{
				isBundleUpgradeDetected = true;
			}
		}

		/// <summary>
		/// Returns false on a 32-bit OS and true when the engine variable IS_ALT_BIT_FRS_FOUND is
		/// "5"; otherwise it is true unless the registry key exists with an InstallDir value, e.g.
		/// key present with InstallDir gives false.
		/// </summary>
		private bool IsFrsAnotherBitInstalled()
		{
			if( Environment.Is64BitOperatingSystem == false )
				return false;

			if( App.Current.Engine.StringVariables[ "IS_ALT_BIT_FRS_FOUND" ].Equals( "5" ) )
				return true;

			using var key = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.LocalMachine, @"SOFTWARE\TORLATIX\NLP Components\3.0", false);
			bool isLegacyFrsProduct = key != null && ( key.GetValue( "InstallDir" ) != null );

			return isLegacyFrsProduct == false;
		}

		/// <summary>
		/// The update operation is stored for every package first, so planning can later choose
		/// Repair for minor updates.
		/// </summary>
		public void OnDetectRelatedMsiPackage( DetectRelatedMsiPackageEventArgs e )
		{
			InstallModel.SetPackageUpdateOperation( e.PackageId, e.Operation );
			// Past this point only the package "Nlp" is acted on.
			if( e.Operation == RelatedOperation.Downgrade || e.Operation == RelatedOperation.None )
			{
				if( InstallAction == LaunchAction.Install && e.PackageId.Equals( "Nlp" ) )
				{
					IsUnsupportedVersionInstalled = true;
					return;
				}
			}
			else if( e.Operation == RelatedOperation.MajorUpgrade && e.PackageId.Equals( "Nlp" ) )
			{
				if( e.PackageId.Equals( "Nlp" ) && IsFrsAnotherBitInstalled() )
				{
					IsUnsupportedVersionInstalled = true;
					return;
				}

				InstallModel.AddRelatedPackage(e.PackageId, e.Operation);

				DetectRelatedMsiPackageFeaturesState( e );
			}
		}

		/// <summary>
		/// Queries Windows Installer for the old product by its code and copies its feature states
		/// into InstallModel; a product that is not installed is logged and adds nothing.
		/// </summary>
		private void DetectRelatedMsiPackageFeaturesState( DetectRelatedMsiPackageEventArgs e )
		{
			var productCode = e.ProductCode;
			var operation = e.Operation;
			var packageId = e.PackageId;
			var version = e.Version;

			if( operation != RelatedOperation.MajorUpgrade )
				return;
			var product = new ProductInstallation( productCode );

			if( product.IsInstalled == false )
			{
				this.Log( LogLevel.Verbose, "Migrating Package " + packageId + ", which is not installed, so marking it and it's features as Absent" );

				return;
			}

			this.Log( LogLevel.Verbose, "Detect features of related package " + packageId );

			foreach( FeatureInstallation feature in product.Features )
			{
				FeatureState featureState;
				// Any state other than the four listed maps to FeatureState.Unknown.
				switch( feature.State )
				{
					case InstallState.Local:
						featureState = FeatureState.Local;
						break;
					case InstallState.Absent:
						featureState = FeatureState.Absent;
						break;
					case InstallState.Advertised:
						featureState = FeatureState.Advertised;
						break;
					case InstallState.Source:
						featureState = FeatureState.Source;
						break;
					default:
						featureState = FeatureState.Unknown;
						break;
				}

				InstallModel.AddRelatedFeature( packageId, feature.FeatureName, featureState );

				this.Log(LogLevel.Verbose, $"Feature {feature.FeatureName} state: {featureState}");
			}
		}

		/// <summary>
		/// The unsupported-version check comes first so no engine data is merged into the model in
		/// that case.
		/// </summary>
		public void OnDetectComplete()
		{
			_canCloseFrameNow = true;
			_needConfirmCancel = false;

			if( IsUnsupportedVersionInstalled )
			{
				ErrorMessage = Resource.Another_Product_Version_Installed;
				return;
			}


			// Engine data is merged, migrated from the old product on upgrade, and only then
			// copied into this model.
			InstallModel.UpdateFromEngine();
			if( IsBundleUpgradeRequired )
			{
				InstallModel.MigrateOnUpgrade();
			}

			InstallModel.ToModel( this );
			savePreviousValues();

			// Uninstall fails when no bundle is installed; Repair, UpdateReplace,
			// UpdateReplaceEmbedded and upgrades keep their action; anything else becomes Install
			// when the product is absent or Modify when present.
			if( InstallAction == LaunchAction.Uninstall )
			{
				if( IsBundleInstalled == false )
					ErrorMessage = Resource.Detect_Nothing_Install;
			}
			else if( InstallAction != LaunchAction.Repair && InstallAction != LaunchAction.UpdateReplace && InstallAction != LaunchAction.UpdateReplaceEmbedded && IsBundleUpgradeRequired == false )
			{
				if( InstallModel.IsProductInstalled == false )
				{
					// Fresh install path: the command line is applied with true, then defaults,
					// then the Location check.
					InstallAction = LaunchAction.Install;
					UserCommandLine.ToModel( this, true );
					setDefaults();
					CheckCorrectErrorMessage();

				}
				else
				{
					// Existing product: the command line is applied with false before the action
					// switches to Modify.
					UserCommandLine.ToModel( this, false );
					InstallAction = LaunchAction.Modify;
					CheckCorrectErrorMessage();
				}
			}
			
			// Reapplies the language after the model has been refilled above.
			FRSLanguages.UseLanguageFromModel( this );
		}

		/// <summary>
		/// These three lookups log each answer so the plan decisions can be traced.
		/// </summary>
		private FeatureState GetFeatureState( string packageId, string feature )
		{
			var result = InstallModel.GetFeatureState( packageId, feature );
			this.Log( LogLevel.Verbose, feature + " @@ from " + packageId + " >> " + result.ToString() );

			return result;
		}

		private PackageState GetPackageState( string packageId )
		{
			var result = InstallModel.GetPackageState( packageId );
			this.Log( LogLevel.Verbose, packageId + " @@ >> " + result.ToString() );
			return result;
		}

		private RelatedOperation GetPackageUpdateOperation( string packageId )
		{
			var result = InstallModel.GetPackageUpdateOperation( packageId );
			this.Log( LogLevel.Verbose, packageId + " @@ >> " + result.ToString() );
			return result;
		}

		/// <summary>
		/// For uninstall the model is reduced before FromModel copies it into InstallModel, then
		/// engine variables are updated and a fresh InstallCost is built for Location.
		/// </summary>
		public void OnPlanBegin()
		{
			_canCloseFrameNow = false;
			_needConfirmCancel = true;
			if( InstallAction == LaunchAction.Uninstall )
				setUninstall();

			InstallModel.FromModel(this);
			InstallModel.UpdateEngineVariables();
			_installCost = new InstallCost( Location );
		}

		/// <summary>
		/// Remembers the package so OnPlanPackageComplete can check that begin and complete match.
		/// </summary>
		public void OnPlanPackageBegin( PlanPackageBeginEventArgs e )
		{
			_currentPlanPackageId = e.PackageId;
			var packageState = GetPackageState( e.PackageId );
			// Unknown leaves the engine's own request state in place.
			if( packageState == PackageState.Unknown )
				return;

			// Absent gives Absent; otherwise Repair when the action is Repair or the package has a
			// minor update, else Present, e.g. a Present package with MajorUpgrade during Install
			// gives Present.
			e.State = packageState == PackageState.Absent ? RequestState.Absent : (InstallAction == LaunchAction.Repair || GetPackageUpdateOperation( e.PackageId ) == RelatedOperation.MinorUpdate) ? RequestState.Repair : RequestState.Present;
		}

		public void OnPlanPackageComplete( PlanPackageCompleteEventArgs e )
		{
			// A complete for a different package than the last begin is reported as a detection
			// error.
			if( _currentPlanPackageId != e.PackageId )
				ErrorMessage = string.Format( Resource.Detect_Error, e.PackageId );

			// Disk space is counted only for actions that write files, not for uninstall or no-op.
			if( e.Execute == ActionState.Install
			  || e.Execute == ActionState.Modify
			  || e.Execute == ActionState.Repair
			  || e.Execute == ActionState.MajorUpgrade
			  || e.Execute == ActionState.MinorUpgrade )
				_installCost.PlanDiskSpaceForPackage( e.PackageId );
		}

		public void OnPlanMsiFeature( PlanMsiFeatureEventArgs e )
		{
			// The requested feature state comes straight from InstallModel.
			e.State = GetFeatureState( e.PackageId, e.FeatureId );
		}

		public void OnPlanComplete( PlanCompleteEventArgs e )
		{
			// Outside full UI a disk shortage becomes an error; in full UI it is left to the
			// pages, such as OutOfSpacePage, which shows OutOfDiskSpaceInfo.
			if( false == IsFullUIMode && IsOutOfDiskSpace )
			{
				ErrorMessage = Resource.OutOfSpace_Page_Title_1 + "\n\n" + OutOfDiskSpaceInfo;
			}

			_canCloseFrameNow = true;
			_needConfirmCancel = false;
		}

		/// <summary>
		/// Blocks while a cancel dialog is open, then answers Cancel if the user agreed, so a
		/// cancel takes effect at the next callback that calls this.
		/// </summary>
		private void CheckIsCancelled( ResultEventArgs e )
		{
			CancelDecisionWaitEvent.WaitOne();
			if( IsCancelled )
				e.Result = Result.Cancel;
		}

		public void OnApplyBegin( ApplyBeginEventArgs e )
		{
			_needConfirmCancel = true;
			_canCloseFrameNow = false;
		}

		public void OnExecutePackageComplete( ExecutePackageCompleteEventArgs e )
		{
			// A failed package sets a message only when none exists, so an earlier, more detailed
			// one such as OnApplyError's is kept; only success checks for cancel.
			if( e.Status != 0 )
			{
				if( !HasErrors )
					ErrorMessage = string.Format( Resource.Apply_Error_Package, e.PackageId, "" );
			}
			else{
				CheckIsCancelled( e );
			}
		}

		public void OnApplyComplete( ApplyCompleteEventArgs e )
		{
			_needConfirmCancel = false;
			_canCloseFrameNow = true;
		}

		/// <summary>
		/// Maps each DialogResult to the engine Result of the same name; any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static Result TranslateDialogResult( DialogResult result )
		{
			switch( result )
			{
				case DialogResult.None:
					return Result.None;
				case DialogResult.OK:
					return Result.Ok;
				case DialogResult.Cancel:
					return Result.Cancel;
				case DialogResult.Abort:
					return Result.Abort;
				case DialogResult.Retry:
					return Result.Retry;
				case DialogResult.Ignore:
					return Result.Ignore;
				case DialogResult.Yes:
					return Result.Yes;
				case DialogResult.No:
					return Result.No;
			}
			throw new ArgumentOutOfRangeException();
		}

		public void OnApplyError( ErrorEventArgs e )
		{
			this.Log( LogLevel.Verbose, "OnApplyError\r\n"
			  + "PackageId: " + e.PackageId + "\r\n"
			  + ( e.Data != null ? "Error Data:" + string.Join( ";", e.Data ) : "" ) + "\r\n"
			  + string.Format( "ErrorCode: {0}\r\n", e.ErrorCode )
			  + "ErrorMessage: " + e.ErrorMessage + "\r\n"
			  + string.Format( "ErrorType: {0}\r\n", e.ErrorType )
			  + string.Format( "UIHint: {0}", e.UIHint ) );

			// When HandleApplyErrorUI returns false, the error message includes the package id if
			// the engine supplied one.
			if( !HandleApplyErrorUI( e ) )
				ErrorMessage = string.IsNullOrEmpty( e.PackageId ) 
					? string.Format( Resource.Apply_Error, e.ErrorMessage ) 
					: string.Format( Resource.Apply_Error_Package, e.PackageId, e.ErrorMessage );
		}

		/// <summary>
		/// Each cache, execute and progress callback below polls for cancellation so the engine
		/// stops soon after the user confirms.
		/// </summary>
		public void OnCacheAcquireBegin( CacheAcquireBeginEventArgs e )
		{
			CheckIsCancelled( e );
		}

		public void OnCacheAcquireProgress( CacheAcquireProgressEventArgs e )
		{
			CheckIsCancelled( e );
		}

		public void OnCacheAcquireComplete( CacheAcquireCompleteEventArgs e )
		{
			if( e.Status != 0 )
			{
				// A failed acquire records an error instead of checking for cancel.
				ErrorMessage = string.Format( Resource.Apply_Acquire_Error, e.PackageOrContainerId );
			}
			else
			{
				CheckIsCancelled( e );
			}
		}

		public void OnCacheVerifyBegin( CacheVerifyBeginEventArgs e )
		{
			CheckIsCancelled( e );
		}

		public void OnCacheVerifyComplete( CacheVerifyCompleteEventArgs e )
		{
			if( e.Status != 0 )
			{
				// A failed verify reuses the acquire error text, filled with the package id.
				ErrorMessage = string.Format( Resource.Apply_Acquire_Error, e.PackageId );
			}
			else
			{
				CheckIsCancelled( e );
			}
		}

		public void OnExecutePackageBegin( ExecutePackageBeginEventArgs e )
		{
			CheckIsCancelled( e );
		}

		public void OnApplyProgress( ProgressEventArgs e )
		{
			CheckIsCancelled( e );
		}

		#endregion

		#region Callback functions

		private void setDefaults()
		{
		}

		private void setUninstall()
		{
			// Clears Feature before OnPlanBegin copies the model into InstallModel.
			Feature = false;
		}

		private void savePreviousValues()
		{
		}

		/// <summary>
		/// Used where a message box is wanted; returns false after showing the invalid-location
		/// message.
		/// </summary>
		public bool CheckCorrectMessageBox()
		{
			string caption, message;
			if( CheckCorrect( out caption, out message ) )
				return true;
			App.Current.ShowMessage( message, caption, MessageBoxButtons.OK );
			return false;
		}

		/// <summary>
		/// Detection-time variant: records the problem as ErrorMessage instead of showing a dialog.
		/// </summary>
		private void CheckCorrectErrorMessage()
		{
			string caption, message;
			if( !CheckCorrect( out caption, out message ) )
				ErrorMessage = message;
		}

		private bool CheckCorrect( out string caption, out string message )
		{
			// Location fails when empty or when it names an existing file; an existing folder or a
			// not-yet-created path passes.
			if( string.IsNullOrEmpty( Location ) || File.Exists( Location ) )
			{
				caption = Resource.InvalidLocation_Page_Title;
				message = Resource.InvalidLocation_Page_Text;
				return false;
			}
			caption = null;
			message = null;
			return true;
		}

		public int ProductLanguage; // represents Language code for installed FRS software. Initialized in ctor from registry

		/// <summary>
		/// While the dialog is open every callback in CheckIsCancelled waits; the event is set
		/// again whatever the user answered.
		/// </summary>
		private void AskCancelConfirmation()
		{
			if( IsCancelled )
				// we already canceled
				return;

			//stop all other operation while we're asking a question
			CancelDecisionWaitEvent.Reset();

			string caption = Resource.Common_Installer_Title;
			string description = installAction == LaunchAction.Uninstall ? Resource.Common_CancelConfirm_Description_Uninstall : Resource.Common_CancelConfirm_Description;

			if( App.Current.ShowMessage( description, caption, MessageBoxButtons.YesNo ) == DialogResult.Yes )
				IsCancelled = true;

			CancelDecisionWaitEvent.Set();
		}

		#endregion

		#region External Buttons handlers

		public void PageExit( object page, UiStateProcessor.PageExit exit )
		{
			// UiStateProcessor picks the next page from the current page and how it was left; the
			// frame then shows it.
			var newPage = _uiStateProcessor.Process( page, exit );
			App.Current.Frame.SwitchPage( newPage );
		}

		/// <summary>
		/// During a phase this asks first but still returns false, so the window stays open and the
		/// cancel reaches the engine through the next callback; outside a phase it returns true
		/// without asking.
		/// </summary>
		public bool CanCloseFrame()
		{
			if( _needConfirmCancel )
				AskCancelConfirmation();
			return _canCloseFrameNow;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Set in OnPlanPackageBegin and compared in OnPlanPackageComplete.
		/// </summary>
		private string _currentPlanPackageId;

		#endregion
	}
}
