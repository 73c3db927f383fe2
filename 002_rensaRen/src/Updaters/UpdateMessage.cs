/*
 * Collects the outcome of an update pass in six buckets and renders them into one localized text.
 * The buckets are available and installed components, available and installed function updates,
 * and available and installed new functions. Components are keyed by local name. Function entries
 * are merged by name and product, so one line lists all product versions. GetResultMessage writes
 * the non-empty buckets in a fixed order and then appends notes for dependent applications that
 * are open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Updaters
{
    public class UpdateMessage
    {
        /// <summary>
        /// Keyed by local name; Dictionary.Add throws ArgumentException when the same name is added
        /// twice.
        /// </summary>
        private readonly Dictionary<string, string> _availableComponents = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _installedComponents = new Dictionary<string, string>();
        private readonly List<Function> _availableFunctionsUpdates = new List<Function>();
        private readonly List<Function> _installedFunctionsUpdates = new List<Function>();
        private readonly List<Function> _availableNewFunctions = new List<Function>();
        private readonly List<Function> _installedNewFunctions = new List<Function>();

        /// <summary>
        /// Nothing in this class sets or clears it; FunctionsUpdater sets it to true.
        /// </summary>
        public bool HasImportantUpdates { get; set; }

        public void AddMessageAboutAvailableComponent(string localName, string version)
        {
            _availableComponents.Add(localName, version);
        }

        public void AddMessageAboutInstalledComponent(string localName, string version)
        {
            _installedComponents.Add(localName, version);
        }

        /// <summary>
        /// Merges by name and product. Calls for Foo in product X with versions 2020 and then 2021
        /// leave one entry whose versions read 2020, 2021. The version and local name from the
        /// first call are kept, and a repeated product version is not added again.
        /// </summary>
        public void AddMessageAboutAvailableFunctionUpdate(string name, string localName, string version, string product, string productVersion)
        {
            var existed = _availableFunctionsUpdates.FirstOrDefault(f => f.Name == name && f.Product == product);

            if (existed == null)
            {
                _availableFunctionsUpdates.Add(new Function(name, localName, version, product, productVersion));
            }
            else
            {
                if (!existed.ProductVersions.Contains(productVersion))
                    existed.ProductVersions.Add(productVersion);
            }
        }

        /// <summary>
        /// Same merge rule, applied to installed function updates.
        /// </summary>
        public void AddMessageAboutInstalledFunctionUpdate(string name, string localName, string version, string product, string productVersion)
        {
            var existed = _installedFunctionsUpdates.FirstOrDefault(f => f.Name == name && f.Product == product);

            if (existed == null)
            {
                _installedFunctionsUpdates.Add(new Function(name, localName, version, product, productVersion));
            }
            else
            {
                if (!existed.ProductVersions.Contains(productVersion))
                    existed.ProductVersions.Add(productVersion);
            }
        }

        /// <summary>
        /// Same merge rule, applied to available new functions.
        /// </summary>
        public void AddMessageAboutAvailableNewFunction(string name, string localName, string version, string product, string productVersion)
        {
            var existed = _availableNewFunctions.FirstOrDefault(f => f.Name == name && f.Product == product);

            if (existed == null)
            {
                _availableNewFunctions.Add(new Function(name, localName, version, product, productVersion));
            }
            else
            {
                if (!existed.ProductVersions.Contains(productVersion))
                    existed.ProductVersions.Add(productVersion);
            }
        }

        /// <summary>
        /// Same merge rule, applied to installed new functions.
        /// </summary>
        public void AddMessageAboutInstalledNewFunction(string name, string localName, string version, string product, string productVersion)
        {
            var existed = _installedNewFunctions.FirstOrDefault(f => f.Name == name && f.Product == product);

            if (existed == null)
            {
                _installedNewFunctions.Add(new Function(name, localName, version, product, productVersion));
            }
            else
            {
                if (!existed.ProductVersions.Contains(productVersion))
                    existed.ProductVersions.Add(productVersion);
            }
        }

        /// <summary>
        /// Each non-empty bucket adds a localized heading followed by one indented line per entry.
        /// When no bucket has entries, the method returns an empty string before any note about
        /// open applications is added.
        /// </summary>
        public string GetResultMessage()
        {
            var builder = new StringBuilder();

            if (_availableComponents.Any())
            {
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg9"));
                foreach (var component in _availableComponents)
                {
                    builder.AppendLine("    " + component.Key + " " + Language.GetItem("AutoUpdater", "version") + ": " + component.Value);
                }
            }

            if (_installedComponents.Any())
            {
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg13"));

                foreach (var component in _installedComponents)
                {
                    builder.AppendLine("    " + component.Key + " " + Language.GetItem("AutoUpdater", "version") + ": " + component.Value);
                }
            }

            if (_availableFunctionsUpdates.Any())
            {
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg15"));

                foreach (var function in _availableFunctionsUpdates)
                {
                    builder.AppendLine(GetDisplayMessageAboutFunction(function));
                }
            }

            if (_installedFunctionsUpdates.Any())
            {
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg18"));

                foreach (var function in _installedFunctionsUpdates)
                {
                    builder.AppendLine(GetDisplayMessageAboutFunction(function));
                }
            }

            if (_availableNewFunctions.Any())
            {
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg19"));

                foreach (var function in _availableNewFunctions)
                {
                    builder.AppendLine(GetDisplayMessageAboutFunction(function));
                }
            }

            if (_installedNewFunctions.Any())
            {
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg23"));

                foreach (var function in _installedNewFunctions)
                {
                    builder.AppendLine(GetDisplayMessageAboutFunction(function));
                }
            }

            if (builder.Length == 0)
                return string.Empty;

            // A blank line separates the list from the notes, and each open dependent application
            // then adds its own note.
            if (Helpers.DependencyAppsWorkStatus.IsAnyOpen())
                builder.AppendLine();
            if (Helpers.DependencyAppsWorkStatus.IsAcadOpen())
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg10"));
            if (Helpers.DependencyAppsWorkStatus.IsConfiguratorOpen())
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg11"));
            if (Helpers.DependencyAppsWorkStatus.IsRevitOpen())
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg24"));
            if (Helpers.DependencyAppsWorkStatus.IsRengaOpen())
                builder.AppendLine(Language.GetItem("AutoUpdater", "msg25"));
            return builder.ToString();
        }

        private static string GetDisplayMessageAboutFunction(Function function)
        {
            // Versions appear in parentheses only when at least one is non-empty. Product X with
            // versions 2020 and 2021 shows X (2020, 2021) after the product label. An entry whose
            // only version is the empty string gets no parentheses.
            if (function.ProductVersions.Any(v => !string.IsNullOrEmpty(v)))
            {
                return "    " +
                       Language.GetItem("AutoUpdater", "product") + ": " + function.Product + " (" + function.GetProductVersionsString() + "): " +
                       Language.GetItem("AutoUpdater", "function") + ": " + Language.GetFunctionLocalName(function.Name, function.LocalName) + ". " +
                       Language.GetItem("AutoUpdater", "functionVersion") + ": " + function.Version;
            }

            return "    " +
                   Language.GetItem("AutoUpdater", "product") + ": " + function.Product + ": " +
                   Language.GetItem("AutoUpdater", "function") + ": " + Language.GetFunctionLocalName(function.Name, function.LocalName) + ". " +
                   Language.GetItem("AutoUpdater", "functionVersion") + ": " + function.Version;
        }

        /// <summary>
        /// One line of the result message. ProductVersions starts with the constructor's value,
        /// which may be an empty string, and grows through the merge methods of UpdateMessage.
        /// </summary>
        internal class Function
        {
            public Function(string name, string localName, string version, string product, string productVersion)
            {
                Name = name;
                LocalName = localName;
                Version = version;
                Product = product;
                ProductVersions = new List<string> { productVersion };
            }

            public string Name { get; }
            public string LocalName { get; }
            public string Version { get; }
            public string Product { get; }
            public List<string> ProductVersions { get; }

            /// <summary>
            /// Joins the versions in insertion order with a comma and a space, for example 2020,
            /// 2021.
            /// </summary>
            public string GetProductVersionsString()
            {
                return string.Join(", ", ProductVersions);
            }
        }
    }
}
