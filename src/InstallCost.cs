using System;
using System.IO;

namespace Torlatix.Nlp.Setup.UI
{
	/// <summary>
	/// The disk space the plan needs on the drive of the chosen location.
	/// </summary>
	public class InstallCost
	{
		private readonly string _drive;
		private long _requiredBytes;

		public InstallCost( string location )
		{
			try
			{
				_drive = Path.GetPathRoot( location );
			}
			catch( ArgumentException )
			{
				_drive = string.Empty;
			}
		}

		public void PlanDiskSpaceForPackage( string packageId )
		{
			_requiredBytes += App.Current.BootstrapperApplicationData.GetPackageInstalledSize( packageId );
		}

		/// <summary>
		/// Nothing planned, or a drive that cannot be read, is never out of space.
		/// </summary>
		public bool IsOutOfDiskSpace
		{
			get
			{
				long? free = GetFreeBytes();
				return free.HasValue && _requiredBytes > free.Value;
			}
		}

		public string GetOutOfDiskSpaceInfo()
		{
			return string.Format( Resource.OutOfSpace_Page_Info, _drive, _requiredBytes, GetFreeBytes() ?? 0 );
		}

		private long? GetFreeBytes()
		{
			if( string.IsNullOrEmpty( _drive ) )
				return null;
			try
			{
				return new DriveInfo( _drive ).AvailableFreeSpace;
			}
			catch( Exception e ) when( e is IOException || e is ArgumentException || e is UnauthorizedAccessException )
			{
				return null;
			}
		}
	}
}
