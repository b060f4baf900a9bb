/*
 * Maps each supported interface language between three codes: the FObj code read from the
 * registry, the Windows LCID kept in Model.ProductLanguage, and the CultureInfo used for
 * resources. The registry lookup chooses the starting language. The combo helpers show the table
 * and write the chosen LCID back to the Model, and UseLanguageFromModel applies that LCID to the
 * current thread and to Resource.Culture. Every lookup goes through the one static table, so a
 * language missing from it is treated as unsupported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Controls;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace Torlatix.Nlp.Setup.UI.Utility
{
    static class FRSLanguages
    {
        public class Language
        {
            // field is used by API: Language code used by FRS
            public int FObjLangCode;

            // field is used by API: Language name used by FRS
            public String FObjLangName;

            // field is used by API: ResourceID as "Common_Language_DE"
            public String ResourceId;

            // field is used by API: Culture string like  "de-DE"
            public CultureInfo CultureInfo;

            // property is used by API
            public int LangCode
            {
                // Derived from the culture, e.g. de-DE yields 1031; this is the value compared
                // with Model.ProductLanguage.
                get
                {
                    return CultureInfo.LCID;
                }
            }
        }

        /// <summary>
        /// Each FObj code and each culture appears once, so the SingleOrDefault lookups find at
        /// most one entry and return null for anything else.
        /// </summary>
        static readonly Language[] Languages =
        {
            new Language { FObjLangCode = 0 , FObjLangName = "English", ResourceId = "Common_Language_EN", CultureInfo = new CultureInfo("en-US") },
            new Language { FObjLangCode = 2 , FObjLangName = "German", ResourceId = "Common_Language_DE", CultureInfo = new CultureInfo("de-DE") },
            new Language { FObjLangCode = 3 , FObjLangName = "French", ResourceId = "Common_Language_FR", CultureInfo = new CultureInfo("fr-FR") },
            new Language { FObjLangCode = 5 , FObjLangName = "Spanish", ResourceId = "Common_Language_ES", CultureInfo = new CultureInfo("es-ES") },
            new Language { FObjLangCode = 6 , FObjLangName = "Italian", ResourceId = "Common_Language_IT", CultureInfo = new CultureInfo("it-IT") },
            new Language { FObjLangCode = 15, FObjLangName = "Polish", ResourceId = "Common_Language_PL", CultureInfo = new CultureInfo("pl-PL") },
            new Language { FObjLangCode = 16, FObjLangName = "Czech", ResourceId = "Common_Language_CS", CultureInfo = new CultureInfo("cs-CZ") },
            new Language { FObjLangCode = 17, FObjLangName = "Hungarian", ResourceId = "Common_Language_HU", CultureInfo = new CultureInfo("hu-HU") },
            new Language { FObjLangCode = 26, FObjLangName = "Japanese", ResourceId = "Common_Language_JP", CultureInfo = new CultureInfo("ja-JP") },
            new Language { FObjLangCode = 27, FObjLangName = "PortugueseBrazilian", ResourceId = "Common_Language_BR", CultureInfo = new CultureInfo("pt-BR") },
            new Language { FObjLangCode = 63, FObjLangName = "Korean", ResourceId = "Common_Language_KO", CultureInfo = new CultureInfo("ko-KR") },
            new Language { FObjLangCode = 64, FObjLangName = "ChineseSimplified", ResourceId = "Common_Language_ZHS", CultureInfo = new CultureInfo("zh-CN") },
        };

        private const int ComboItemWidth = 250;
        /// <summary>
        /// Read once, when the class is first used; the user's UI language ID is compared directly
        /// with the LCIDs in the table.
        /// </summary>
        private static readonly int DefaultProductLanguage = NativeMethods.GetUserDefaultUILanguage();


        public static Language GetByLocale(int locale)
        {
            return Languages.SingleOrDefault(x => x.LangCode == locale);
        }

        public static Language GetByFObjLangCode(int code)
        {
            return Languages.SingleOrDefault(x => x.FObjLangCode == code);
        }

        public static void PrepareComboBox(ComboBox combo, int selectedLanguage)
        {
            // Clearing first keeps the list from growing if the combo is filled again.
            combo.Items.Clear();

            foreach (var i in Languages)
            {
                combo.MinWidth = ComboItemWidth;
                // Each item keeps its Language in Tag, which UseLanguageFromSelectedCombo reads
                // back; the visible text comes from resources in the current culture.
                combo.Items.Add(new ComboBoxItem
                {
                    Content = Resource.ResourceManager.GetString(i.ResourceId),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Width = ComboItemWidth,
                    Tag = i
                });
            }

            var selectedItem =
                combo.Items.Cast<ComboBoxItem>().SingleOrDefault(x => ((Language)x.Tag).LangCode == selectedLanguage);

            // An LCID that is not in the table leaves the combo without a selection.
            if (selectedItem != null)
            {
                combo.SelectedItem = selectedItem;
            }
        }

        public static bool UseLanguageFromModel(Model model)
        {
            // extract culture from current setup
            var langInfo = GetByLocale(model.ProductLanguage);
            // An LCID outside the table is logged as an invalid /Language value, and the current
            // culture is left as it was.
            if (langInfo == null)
            {
                var message = Resource.InvalidCommandLine_Error;
                model.Log(LogLevel.Error, "*** ERROR: " + message + " /Language=" + model.ProductLanguage);
                return false;
            }

            Thread.CurrentThread.CurrentCulture = langInfo.CultureInfo;
            Thread.CurrentThread.CurrentUICulture = langInfo.CultureInfo;

            // True when resources had no culture yet or had a different one, e.g. when switching
            // from en-US to fr-FR.
            var hasChanged = Resource.Culture == null || !Resource.Culture.Equals(Thread.CurrentThread.CurrentCulture);
            Resource.Culture = Thread.CurrentThread.CurrentCulture;
            return hasChanged;
        }

        public static bool UseLanguageFromSelectedCombo(ComboBox combo, Model model)
        {
            if (combo.SelectedItem == null)
                return false;

            var langInfo = (Language)((ComboBoxItem)combo.SelectedItem).Tag;

            // When the chosen LCID differs from the Model's, the condition below short-circuits
            // and returns true without applying the culture here. When it matches, the culture is
            // applied, and true results only if Resource.Culture changed.
            var hasChanged = model.ProductLanguage != langInfo.LangCode;
            model.ProductLanguage = langInfo.LangCode;

            if (!hasChanged && !UseLanguageFromModel(model))
                return false;

            model.Log(LogLevel.Verbose, "UI Language changed to $" + model.ProductLanguage);
            return true;
        }

        public static int GetLanguageCodeFromRegistry(Model model)
        {
            // The current user's value takes precedence; the machine-wide value is read only when
            // the user key or its value is absent.
            using var userKey = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.CurrentUser, Constants.Registry.KeyNLP);

            using var machineKey = RegistryWrap.OpenRegistryKey(RegistryWrap.KeyLocation.LocalMachine, Constants.Registry.KeyNLP);

            object languageCode = null;
            if (userKey != null)
                languageCode = userKey.GetValue(Constants.Registry.ValueInterfaceLanguage);

            if (machineKey != null && languageCode == null)
                languageCode = machineKey.GetValue(Constants.Registry.ValueInterfaceLanguage);

            if (languageCode != null)
            {
                try
                {
                    // A non-numeric value throws in int.Parse, and a code not in the table gives
                    // null, which throws on LangCode. Both land in the empty catch and fall
                    // through to the default, while e.g. "3" returns the LCID of fr-FR.
                    return GetByFObjLangCode(int.Parse(languageCode.ToString())).LangCode;
                }
                catch
                {
                }
            }
            var lang = validateProductLanguage(DefaultProductLanguage);
            model.Log(LogLevel.Verbose, $"Language detected: {lang}. Default language: {DefaultProductLanguage}");
            return lang;
        }

        public const int DefaultTransformLanguage = 1033;

        static int validateProductLanguage(int defaultProductLanguage)
        {
            // A user UI language that is not in the table falls back to 1033.
            return GetByLocale(defaultProductLanguage)?.LangCode ?? DefaultTransformLanguage;
        }
    }
}
