/*
 * Covers Configurator (wellaTix) code that runs without WPF: change-history items parsed from XML,
 * the comparer that merges duplicate functions, AutoCAD version mapping and the Revit manifest.
 * WellaTixFolderTests points UpdaterSettings.CurDir at a LanleTro folder inside a temporary root,
 * next to a sibling Renga folder, and then exercises the jobs that write there. Its Dispose
 * restores CurDir and deletes the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using rensaRen;
using wellaTix.Models;
using wellaTix.Products;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// The Configurator's models and product helpers that MainViewModel joins, where they run
    /// without WPF.
    /// </summary>
    public class WellaTixTests
    {
        [Fact]
        public void ChangeStoryItemBuildsHeaderAndChangeLines()
        {
            // The header has the form Product: DisplayName Version (Date). Each Change element
            // becomes a line starting with "- ", and the lines are joined by Environment.NewLine
            // with no trailing break.
            var item = new ChangeStoryItem(XElement.Parse(
                "<Item Product=\"AutoCAD\" DisplayName=\"Walls\" Version=\"1.2\" Date=\"01.02.2019\">" +
                "<Change>First</Change><Change>Second</Change></Item>"));

            Assert.Equal("AutoCAD: Walls 1.2 (01.02.2019)", item.Header);
            Assert.Equal("- First" + Environment.NewLine + "- Second", item.Changes);
        }

        [Fact]
        public void ChangeStoryItemWithoutAttributesAndChanges()
        {
            var item = new ChangeStoryItem(XElement.Parse("<Item Version=\"3\" />"));

            // With only Version given, the missing parts become empty strings, which leaves " 3 "
            // with its spaces; no Change elements give an empty string.
            Assert.Equal(" 3 ", item.Header);
            Assert.Equal(string.Empty, item.Changes);
        }

        [Fact]
        public void FunctionComparerMergesOnlyAllThreeFieldsEqual()
        {
            var functions = new List<LanleTroFunction>
            {
                new LanleTroFunction { Name = "mpWalls", ProductFor = "AutoCAD", AvailProductExternalVersion = "2019" },
                new LanleTroFunction { Name = "mpWalls", ProductFor = "AutoCAD", AvailProductExternalVersion = "2019" },
                new LanleTroFunction { Name = "mpWalls", ProductFor = "AutoCAD", AvailProductExternalVersion = "2020" },
                new LanleTroFunction { Name = "mpWalls", ProductFor = "Revit", AvailProductExternalVersion = "2019" }
            };

            // Of the four functions, only the first two share Name, ProductFor and
            // AvailProductExternalVersion, so three remain. A difference in version or in product
            // alone keeps functions apart.
            var distinct = functions.Distinct(new LanleTroFunctionComparer()).ToList();

            Assert.Equal(3, distinct.Count);
        }

        [Fact]
        public void AutocadVersionMapsAndUnknownVersionFails()
        {
            // R23.1 maps to 2020, while an internal version outside the mapping throws
            // ArgumentOutOfRangeException.
            Assert.Equal("2020", ProductHelpers.AutocadExternalVersionByInternal("R23.1"));
            Assert.Throws<ArgumentOutOfRangeException>(() => ProductHelpers.AutocadExternalVersionByInternal("R24.0"));
        }

        [Fact]
        public void RevitManifestPointsAtVersionAssembly()
        {
            // The AddIn element names the assembly for the requested year under the given folder.
            // For 2021, the test expects no AddInId.
            var addIn = ProductHelpers.CreateManifestAddinForRevit("ext", "2019").Root?.Element("AddIn");

            Assert.NotNull(addIn);
            Assert.Equal("Application", addIn.Attribute("Type")?.Value);
            Assert.Equal(System.IO.Path.Combine("ext", "LanleTro_Revit_2019.dll"), addIn.Element("Assembly")?.Value);
            Assert.Equal("416debeb-4502-4d40-b9a1-d34c2b0dbb28", addIn.Element("AddInId")?.Value);
            Assert.Equal("LanleTro_Revit.LanleTro", addIn.Element("FullClassName")?.Value);
            Assert.Null(ProductHelpers.CreateManifestAddinForRevit("ext", "2021").Root?.Element("AddIn")?.Element("AddInId"));
        }
    }

    /// <summary>
    /// The Configurator's jobs on the program folder, UpdaterSettings.CurDir (a temporary folder):
    /// Renga's manifest and the ribbons of a restored configuration file.
    /// </summary>
    [Collection("GlobalState")]
    public class WellaTixFolderTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "wellaTix_" + Guid.NewGuid().ToString("N"));
        private readonly string _oldCurDir = UpdaterSettings.CurDir;

        public WellaTixFolderTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "LanleTro", "Extensions"));
            Directory.CreateDirectory(Path.Combine(_root, "Renga"));
            UpdaterSettings.CurDir = Path.Combine(_root, "LanleTro");
        }

        public void Dispose()
        {
            UpdaterSettings.CurDir = _oldCurDir;
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ConnectWritesManifestAndDisconnectRemovesIt()
        {
            var plugin = Path.Combine(_root, "LanleTro", "Extensions", "LanleTro_Renga.dll");
            // The test's own assembly is copied under Extensions as LanleTro_Renga.dll, and the
            // manifest's PluginFilename is expected to be this full path.
            File.Copy(typeof(RengaProduct).Assembly.Location, plugin);
            var manifest = Path.Combine(_root, "Renga", "Plugins", "LanleTro", "LanleTro.rndesc");
            var renga = new RengaProduct(null, Path.Combine(_root, "Renga"), "Renga Architecture", false);

            // Setting Connected to true writes Plugins/LanleTro/LanleTro.rndesc under the Renga
            // folder. Setting it to false removes the whole LanleTro plugin folder, not only the
            // file.
            renga.Connected = true;

            Assert.True(renga.Connected);
            var rndesc = XElement.Load(manifest);
            Assert.Equal(plugin, rndesc.Element("PluginFilename")?.Value);
            Assert.Equal("Net", rndesc.Element("PluginType")?.Value);

            renga.Connected = false;

            Assert.False(renga.Connected);
            Assert.False(Directory.Exists(Path.GetDirectoryName(manifest)));
        }

        [Fact]
        public void RestoredConfigFileRibbonsReturnToRegistry()
        {
            const string key = @"LanleTro\Adaptation\AutoCAD";
            // The current Cui value is saved here and put back in finally, because the restore
            // writes to the HKCU adaptation key itself.
            var old = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key)?.GetValue("Cui");
            Directory.CreateDirectory(Path.Combine(_root, "LanleTro", "UserData"));
            // The configuration file lives at UserData/wellaTix.mpcf under CurDir. Its CUI group
            // is expected to come back as the AutoCAD Cui value, with the same Group and Function
            // elements.
            File.WriteAllText(Path.Combine(_root, "LanleTro", "UserData", "wellaTix.mpcf"),
                "<LanleTro><User/><Config><Functions/><CUI><Group GroupName=\"G\"><Function Name=\"mpWalls\" WH=\"32\"/></Group></CUI></Config></LanleTro>");
            try
            {
                wellaTix.ViewModels.MainViewModel.RestoreCuiFromConfigFile();

                var cui = RegistryData.Adaptation.GetCuiAsXElement("AutoCAD");
                Assert.Equal("mpWalls", cui.Element("Group")?.Element("Function")?.Attribute("Name")?.Value);
            }
            finally
            {
                using (var regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                {
                    if (old == null) regKey.DeleteValue("Cui", false);
                    else regKey.SetValue("Cui", old);
                }
            }
        }
    }
}
