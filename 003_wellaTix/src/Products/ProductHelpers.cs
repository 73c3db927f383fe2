/*
 * Keeps the tables of supported host versions, plus helpers that map between them and build the
 * Revit add-in manifest. The internal and external version lists are parallel: an item in
 * SupportedAutocadInternalVersions matches the item at the same index in
 * SupportedAutocadExternalVersions. Both lookup methods depend on that alignment. RevitProduct
 * uses the manifest builder when connecting a version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace wellaTix.Products
{
    /// <summary>
    /// Вспомогательные методы для работы с продуктами
    /// </summary>
    public static class ProductHelpers
    {
        /// <summary>
        /// Order matters here. Adding an internal version requires adding its external year at the
        /// same position in the next list, otherwise lookups return the wrong year or throw.
        /// </summary>
        public static readonly IList<string> SupportedAutocadInternalVersions = new List<string>
        {
            "R19.0", // 2013
            "R19.1", // 2014
            "R20.0", // 2015
            "R20.1", // 2016
            "R21.0", // 2017
            "R22.0", // 2018
            "R23.0", // 2019
            "R23.1"  // 2020
        };

        public static readonly IList<string> SupportedAutocadExternalVersions = new List<string>
        {
            "2013",
            "2014",
            "2015",
            "2016",
            "2017",
            "2018",
            "2019",
            "2020"
        };

        public static readonly IList<string> SupportedRevitVersions = new List<string>
        {
            "2015",
            "2016",
            "2017",
            "2018",
            "2019",
            "2020"
        };

        public static readonly string RengaArchitectureKey = "{CED4CEA7-E3E4-41B3-8740-B59DB9324CB5}";
        public static readonly string RengaStructureKey = "{E9B4447F-262A-4C38-94FB-738A695212C9}";
        public static readonly string RengaMEPKey = "{B8A4EB0C-F244-4EAE-8BC6-8D71BCEC5028}";
        public static readonly List<string> RengaKeys = new List<string> { RengaArchitectureKey, RengaStructureKey, RengaMEPKey };

        /// <summary>
        /// Finds the index of internalVersion in the internal list and returns the external item at
        /// the same index. For example, "R20.1" is at index 3 and gives "2016". An unknown or null
        /// version gives index -1, so the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static string AutocadExternalVersionByInternal(string internalVersion)
        {
            return SupportedAutocadExternalVersions[SupportedAutocadInternalVersions.IndexOf(internalVersion)];
        }

        /// <summary>
        /// Example: "R23.0" gives "LanleTro_2019.dll"; an unknown version throws like
        /// AutocadExternalVersionByInternal.
        /// </summary>
        public static string GetAutocadLibraryNameByInternalVersion(string internalVersion)
        {
            string external = SupportedAutocadExternalVersions[SupportedAutocadInternalVersions.IndexOf(internalVersion)];
            return "LanleTro_" + external + ".dll";
        }

        /// <summary>
        /// Builds the Revit .addin manifest that points to the version-specific assembly, e.g.
        /// LanleTro_Revit_2019.dll for "2019".
        /// </summary>
        public static XDocument CreateManifestAddinForRevit(string extensionDirectory, string externalVersion)
        {
            // The declaration sets version 1.0, UTF-8 encoding and standalone "no", and it is
            // written out when the document is saved.
            XDeclaration xd = new XDeclaration("1.0", "utf-8", "no");
            XDocument xmlDocument = new XDocument(xd);

            var xRevitAddIns = new XElement("RevitAddIns");
            var xAddIn = new XElement("AddIn");
            xAddIn.SetAttributeValue("Type", "Application");

            xAddIn.Add(new XElement("Name", "LanleTro"));
            xAddIn.Add(new XElement("Assembly", Path.Combine(extensionDirectory, "LanleTro_Revit_" + externalVersion + ".dll")));

            // Each supported year gets its own fixed AddInId. A version outside this switch
            // produces a manifest with no AddInId element, while all other elements are still
            // written.
            switch (externalVersion)
            {
                case "2015":
                    xAddIn.Add(new XElement("AddInId", "595952f3-7f4d-4ea0-af74-c5e3a83b8b66"));
                    break;
                case "2016":
                    xAddIn.Add(new XElement("AddInId", "2b61b93c-b906-4d60-b1e3-a745a3645c69"));
                    break;
                case "2017":
                    xAddIn.Add(new XElement("AddInId", "2fd2665d-f77b-494b-857c-a265c5ae85d5"));
                    break;
                case "2018":
                    xAddIn.Add(new XElement("AddInId", "05a8ea53-82b9-fd88-5261-bb3eed0527d1"));
                    break;
                case "2019":
                    xAddIn.Add(new XElement("AddInId", "416debeb-4502-4d40-b9a1-d34c2b0dbb28"));
                    break;
                case "2020":
                    xAddIn.Add(new XElement("AddInId", "db133aee-ab1b-466d-baab-4d415f2427ae"));
                    break;
            }

            // Inside AddIn the elements follow the order of the Add calls: Name, Assembly,
            // AddInId, FullClassName, VendorId, VendorDescription.
            xAddIn.Add(new XElement("FullClassName", "LanleTro_Revit.LanleTro"));
            xAddIn.Add(new XElement("VendorId", "Example Vendor"));
            xAddIn.Add(new XElement("VendorDescription", "LanleTro, https://lanletro.example"));

            xRevitAddIns.Add(xAddIn);
            xmlDocument.Add(xRevitAddIns);
            return xmlDocument;
        }
    }
}
