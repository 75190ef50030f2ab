/*
 * Checks Translate against its bundled texts: a key resolves per language code, and the static
 * CustomLanguageSuffix switches some keys to variant texts while NameLED keeps its text. Both
 * tests change that shared suffix and put it back to empty in a finally block, so a failed
 * assertion never leaves a variant active for later tests.
 */
using System.Collections.Generic;
using Xunit;

namespace TelviTix.Tests
{
    /// <summary>
    /// Translate is static, so every test of it stays in this class, which xunit runs in order.
    /// </summary>
    public class TranslateTests
    {
        /// <summary>
        /// Every key that the program looks up by its literal name.
        /// </summary>
        private static readonly string[] Keys =
        {
            "Error001", "Error002", "Error003", "Error004",
            "FirmwareUpdate001", "FirmwareUpdate002", "FirmwareUpdate003", "FirmwareUpdate004", "FirmwareUpdateExtension",
            "NameT5", "NameLED", "MenuLedDel", "MenuLedCopy",
            "PredefinedColor1", "PredefinedColor2", "PredefinedColor3", "PredefinedColor4", "PredefinedColor5", "PredefinedColor6",
            "PredefinedColor1bgColor", "PredefinedColor2bgColor", "PredefinedColor3bgColor",
            "PredefinedColor4bgColor", "PredefinedColor5bgColor", "PredefinedColor6bgColor",
            "Slider1ForegroundColor", "Slider2ForegroundColor", "Slider3ForegroundColor", "Slider4ForegroundColor",
            "DeviceName.Hybrid", "DeviceName.Sirius", "DeviceName.HybridOsram", "DeviceName.SiriusOsram"
        };

        [Fact]
        public void GivesTheTextOfTheLanguageAndTheOsramNamesWithSuffixO()
        {
            try
            {
                Translate.CustomLanguageSuffix = "";
                Assert.Equal("LED Module", Translate.GetString("NameLED", "en-EN"));
                Assert.Equal("LED-Modul", Translate.GetString("NameLED", "de-DE"));
                Assert.Equal("Blue Plus", Translate.GetString("PredefinedColor1", "en-EN"));

                // With suffix "o", the colour name changes from Blue Plus to Violet.
                Translate.CustomLanguageSuffix = "o";
                Assert.Equal("Violet", Translate.GetString("PredefinedColor1", "en-EN"));
                Assert.Equal("LED Module", Translate.GetString("NameLED", "en-EN"));
            }
            finally
            {
                Translate.CustomLanguageSuffix = "";
            }
        }

        [Fact]
        public void EveryKeyTheCodeLooksUpHasATextInBothLanguagesForEveryVariant()
        {
            var missing = new List<string>();
            try
            {
                // The empty suffix is the default set, and "n" and "o" are the variants. Each one
                // is checked against every language the class lists.
                foreach (string suffix in new[] { "", "n", "o" })
                {
                    Translate.CustomLanguageSuffix = suffix;
                    foreach (string code in Translate.AvailableLanguages)
                    {
                        foreach (string key in Keys)
                        {
                            // A null text and an empty text both count as missing.
                            if (string.IsNullOrEmpty(Translate.GetString(key, code)))
                            {
                                // Misses are collected as suffix/code/key, such as
                                // "o/de-DE/NameT5", instead of being asserted inside the loop, so
                                // one failure reports every gap at once.
                                missing.Add(suffix + "/" + code + "/" + key);
                            }
                        }
                    }
                }
            }
            finally
            {
                // The reset happens before the assertion, so a failing Assert.Empty still leaves
                // the default suffix in place.
                Translate.CustomLanguageSuffix = "";
            }
            Assert.Empty(missing);
        }
    }
}
