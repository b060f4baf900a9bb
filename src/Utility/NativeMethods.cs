/*
 * Declares the Kernel32 call that returns the current user's UI language ID.
 */
using System.Runtime.InteropServices;

namespace Torlatix.Nlp.Setup.UI.Utility
{

    internal static class NativeMethods
    {
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern ushort GetUserDefaultUILanguage(); 
    }
}
