/*
 * Checks that Log.Debug formats its arguments and copies only the error line to error.log,
 * prefixed with ":: Debug ::".
 */
using System.IO;
using LogUtility;
using Xunit;

namespace TelviTix.Tests
{
    public class LogTests
    {
        [Fact]
        public void DebugAppendsOnlyTheEepromAndSpiErrorsToErrorLog()
        {
            // The file may already hold lines from earlier runs, so the test checks only the text
            // appended after this point.
            string before = File.Exists("error.log") ? File.ReadAllText("error.log") : "";

            Log.Debug("SetEepromByte() - error - address: {0}, value: 7", 966);
            Log.Debug("SetEepromByte() - success - address: {0}, value: 7", 966);

            string added = File.ReadAllText("error.log").Substring(before.Length);
            Assert.Contains(":: Debug :: SetEepromByte() - error - address: 966, value: 7", added);
            Assert.DoesNotContain("success", added);
        }
    }
}
