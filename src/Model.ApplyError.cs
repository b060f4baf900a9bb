using System.Windows.Forms;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using DialogResult = System.Windows.Forms.DialogResult;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace Torlatix.Nlp.Setup.UI
{
	public partial class Model
	{
		/// <summary>
		/// The low bits of UIHint carry the Win32 MB_* button set, whose values match
		/// MessageBoxButtons.
		/// </summary>
		private const int UIHintButtonsMask = 0xF;

		/// <summary>
		/// In full UI an error that offers Abort/Retry/Ignore or Retry/Cancel is put to the user.
		/// Returns true when the answer was Retry or Ignore, so the error is not recorded.
		/// </summary>
		private bool HandleApplyErrorUI( ErrorEventArgs e )
		{
			if( !IsFullUIMode )
				return false;

			var buttons = (MessageBoxButtons)( e.UIHint & UIHintButtonsMask );
			string hint;
			switch( buttons )
			{
				case MessageBoxButtons.AbortRetryIgnore:
					hint = Resource.Common_ErrorHint_AbortRetryIgnore;
					break;
				case MessageBoxButtons.RetryCancel:
					hint = Resource.Common_ErrorHint_RetryCancel;
					break;
				default:
					return false;
			}

			var answer = App.Current.ShowMessage( e.ErrorMessage + "\n\n" + hint, Resource.Common_Installer_Title, buttons );
			e.Result = TranslateDialogResult( answer );
			return answer == DialogResult.Retry || answer == DialogResult.Ignore;
		}
	}
}
