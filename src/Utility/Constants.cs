/*
 * Holds the registry key path and value names the setup UI reads, such as the stored interface
 * language.
 */
namespace Torlatix.Nlp.Setup.UI.Utility
{
    static class Constants
    {
        public static class Registry
        {
            public const string KeyNLP = @"SOFTWARE\TORLATIX\NLP Components\3.0";

            public const string ValueInterfaceLanguage = "InterfaceLanguage";
            public const string ValueSetupUiDebugMode = "SetupUiDebugMode";
        }
    }
}
