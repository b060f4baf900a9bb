/*
 * Writes messages to the bootstrapper engine log prefixed with the caller's runtime type, e.g.
 * "Torlatix.Nlp.Setup.UI.PlanPage: Loaded".
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Torlatix.Nlp.Setup.UI.Utility
{
    public static class Extension
    {
        public static void Log(this object logOwner, LogLevel level, string message)
        {
            var ownerType = logOwner.GetType();
            App.Current.Engine.Log(level, string.Format("{0}: {1}", ownerType, message));
        }
    }
}
