/*
 * Overrides model settings with /Name=value arguments taken from the application's command line,
 * which is read once at construction. Each lookup scans the arguments in order, matches the prefix
 * case-insensitively and returns the first match. A missing or unparsable value leaves the model's
 * current value in place.
 */
#region

using System;
using System.Windows;
using Torlatix.Nlp.Setup.UI.Utility;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

#endregion

namespace Torlatix.Nlp.Setup.UI
{
    public class CommandLine
    {
        public CommandLine() {
            arguments = App.Current.Command.GetCommandLineArgs();
        }

        public void ToModel(Model model, bool firstInstall) {
            // The current location is passed as the default, so with no InstallationDir argument
            // installDir equals model.Location and neither branch below changes it.
            string installDir = extactStringValue("InstallationDir", model.Location);
            if (firstInstall)
                model.Location = installDir;
            else
            {
                // For an existing install a differing directory is not adopted; the location is
                // cleared instead, e.g. a current C:\A with /InstallationDir=C:\B leaves an empty
                // string.
                if (model.Location != installDir)
                    model.Location = string.Empty;
            }

            model.ProductLanguage = extactIntValue("Language", model.ProductLanguage) ??
                                    model.ProductLanguage;
            model.Feature = extactBoolValue("FeatureName", model.Feature);
            model.IsBuiltInCall = extactBoolValue("BuiltInCall", model.IsBuiltInCall);
            model.MustShowEula = extactBoolValue("ShowEULA", model.MustShowEula);
        }

        private string extactStringValue(string name, string defaultValue) {
            string prefix = "/" + name + "=";
            for (int i = 0;
                i < arguments.Length;
                i++) {
                if (arguments[i].StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase)) {
                    return arguments[i].Substring(prefix.Length);
                }
            }

            return defaultValue;
        }

        private int? extactIntValue(string name, int? defaultValue) {
            string prefix = "/" + name + "=";
            for (int i = 0;
                i < arguments.Length;
                i++) {
                if (arguments[i].StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase)) {
                    string part = arguments[i].Substring(prefix.Length);
                    int value = 0;
                    // A matching argument whose value is not an integer is skipped and the scan
                    // continues, so a later valid argument with the same name can still win.
                    if (int.TryParse(part, out value)) {
                        return value;
                    }
                }
            }

            return defaultValue;
        }

        private bool extactBoolValue(string name, bool defaultValue) {
            string prefix = "/" + name + "=";
            for (int i = 0;
                i < arguments.Length;
                i++) {
                if (arguments[i].StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase)) {
                    string part = arguments[i].Substring(prefix.Length);
                    bool result = defaultValue;
                    // TryParse accepts only true or false, in any letter case; anything else, e.g.
                    // /ShowEULA=1, falls through and leaves the default.
                    if (bool.TryParse(part, out result)) {
                        return result;
                    }
                }
            }

            return defaultValue;
        }

        private string[] arguments;
    }
}
