/*
 * Checks that rensaRen.Language reads strings from a language XML file in a temporary program
 * folder. The constructor writes Languages/en-US.xml and points UpdaterSettings.CurDir at the
 * folder, then the test selects the language and reads items and function names. Dispose restores
 * CurDir and deletes the folder.
 */
using System;
using System.IO;
using rensaRen;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// rensaRen.Language on a language file in a temporary program folder. Language takes its folder from
    /// UpdaterSettings.CurDir when the class is first used, so CurDir is set in the constructor.
    /// </summary>
    [Collection("GlobalState")]
    public class RensaRenLanguageTests : IDisposable
    {
        private readonly string _previousCurDir = UpdaterSettings.CurDir;
        private readonly string _curDir = Path.Combine(Path.GetTempPath(), "rensaRen_" + Guid.NewGuid().ToString("N"));

        public RensaRenLanguageTests()
        {
            Directory.CreateDirectory(Path.Combine(_curDir, "Languages"));
            // The msg33 text holds a literal backslash and n, since it is written as \\n in C#.
            // After XML unescaping, LocalName holds &qout;. The test expects Language to turn
            // these into Environment.NewLine and a double quote.
            File.WriteAllText(Path.Combine(_curDir, "Languages", "en-US.xml"),
                "<LanleTro Name=\"en-US\" Version=\"1.0.0.0\">" +
                "<AutoUpdater><msg33>Licence\\nupdated</msg33></AutoUpdater>" +
                "<mpFunction LocalName=\"Local &amp;qout;name&amp;qout;\" Description=\"Text\" />" +
                "</LanleTro>");
            UpdaterSettings.CurDir = _curDir;
        }

        public void Dispose()
        {
            UpdaterSettings.CurDir = _previousCurDir;
            Directory.Delete(_curDir, true);
        }

        [Fact]
        public void GetsItemsAndFunctionNamesOfCurrentLanguage()
        {
            Language.SetCurrentLanguage("en-US");

            Assert.Equal("Licence" + Environment.NewLine + "updated", Language.GetItem("AutoUpdater", "msg33"));
            // A missing item in a known section gives null, while an unknown section gives an
            // empty string.
            Assert.Null(Language.GetItem("AutoUpdater", "msg99"));
            Assert.Equal(string.Empty, Language.GetItem("NoSection", "msg33"));
            Assert.Equal("Local \"name\"", Language.GetFunctionLocalName("mpFunction", "Default"));
            Assert.Equal("Default", Language.GetFunctionLocalName("mpOther", "Default"));
        }
    }
}
