/*
 * Builds the configurator's state and keeps it in step with the registry. InitializeAsync reads
 * the installed products, the installed functions (the palette) and the stored ribbon layouts (one
 * tab per product), then fetches the server's function list and the change story. The ribbon
 * models get this view model as a parameter and use SaveCuiToRegistry,
 * ChangeActiveFunctionsVisibility, QuestionToUserAsync and RegestryRevitApplicationFunctions.
 * _isLoading must stay set while the tree is built, so that building it does not write a
 * half-built layout back. Remote data is optional: without a connection the Revit registration
 * finds no server entry and adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using LanleTroAPI;
using LanleTroAPI.Mvvm;
using LanleTroAPI.Windows;
using LanleTroStyle.Controls;
using LanleTroStyle.Controls.Dialogs;
using Microsoft.Win32;
using rensaRen;
using rensaRen.UpdateMessages;
using rensaRen.Updaters;
using rensaRen.Web;
using rensaRen.Web.Dto;
using wellaTix.Models;
using wellaTix.Products;
using AutodeskProductsService = rensaRen.Products.AutodeskProductsService;
using TypeOfAutoDeskProduct = rensaRen.Products.TypeOfAutoDeskProduct;

namespace wellaTix.ViewModels
{
    /// <summary>
    /// Главная модель конфигуратора: продукты, лента LanleTro, палитра команд и история изменений.
    /// It holds no WPF type in its fields or signatures; the window is reached only when a dialog
    /// is shown.
    /// </summary>
    public class MainViewModel : VmBase
    {
        /// <summary>
        /// Адрес файла истории изменений
        /// </summary>
        private const string ChangeStoryUrl = "https://updates.example/Downloads/ChangeStory.xml";

        /// <summary>
        /// True while the ribbon tree is built from the registry: the models' change handlers then
        /// save nothing.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// Every registry entry, one per name and product version;
        /// RegestryRevitApplicationFunctions filters it by version.
        /// </summary>
        private List<LanleTroFunction> _installedFunctions = new List<LanleTroFunction>();
        /// <summary>
        /// Empty until LoadRemoteDataAsync succeeds; it keeps its old list when a later load fails
        /// or finds no connection.
        /// </summary>
        private List<FunctionDto> _remoteFunctions = new List<FunctionDto>();
        /// <summary>
        /// Typed as object because the tree holds headers, groups, stacked panels and functions;
        /// AddFunctionToRibbon acts only on a group or a stacked panel.
        /// </summary>
        private object _selectedCuiItem;
        private ActiveCuiFunction _selectedActiveFunction;

        public MainViewModel()
        {
            // The command ignores its parameter and reads the two selections at the moment it
            // runs.
            AddFunctionToRibbonCommand = new RelayCommand(AddFunctionToRibbon);
        }

        #region Properties

        /// <summary>
        /// Найденные продукты: группы версий AutoCAD и Revit, редакции Renga
        /// </summary>
        public ObservableCollection<ISupportedProduct> SupportedProducts { get; } = new ObservableCollection<ISupportedProduct>();

        /// <summary>
        /// Лента: по одной вкладке для AutoCAD и Revit
        /// </summary>
        public ObservableCollection<CuiHeader> CuiHeaders { get; } = new ObservableCollection<CuiHeader>();

        /// <summary>
        /// Палитра установленных команд, которые можно поместить на ленту
        /// </summary>
        public ObservableCollection<ActiveCuiFunction> ActiveFunctions { get; } = new ObservableCollection<ActiveCuiFunction>();

        /// <summary>
        /// История изменений
        /// </summary>
        public ObservableCollection<ChangeStoryItem> ChangeStory { get; } = new ObservableCollection<ChangeStoryItem>();

        /// <summary>
        /// The item selected in the ribbon tree (a group or a stacked panel receives palette commands)
        /// </summary>
        public object SelectedCuiItem
        {
            // MainWindow sets this from the tree's SelectedItemChanged, so the value follows the
            // tree but setting it does not select anything in the tree.
            get => _selectedCuiItem;
            set
            {
                _selectedCuiItem = value;
                OnPropertyChanged();
            }
        }

        public ActiveCuiFunction SelectedActiveFunction
        {
            get => _selectedActiveFunction;
            set
            {
                _selectedActiveFunction = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Fills products, palette and ribbon from the machine and the registry, then loads the
        /// server's function list and the change story.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Local loading shares one try block: if products fail, the palette and ribbon are not
            // reloaded. The error is shown and the remote load still runs.
            try
            {
                // Must run before the ribbon: the palette's visibility is worked out at the end of
                // LoadCui from ActiveFunctions.
                LoadProducts();
                LoadActiveFunctions();
                LoadCui();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }

            // Awaited after the local data is shown, so a slow or absent connection delays only
            // the change story and the server list.
            await LoadRemoteDataAsync();
        }

        private void LoadProducts()
        {
            SupportedProducts.Clear();
            foreach (var autodeskProduct in AutodeskProductsService.FindAutodeskProducts())
            {
                // One AutodeskProduct per version group; its AutoCAD or Revit entries are filled
                // in below from the same found record.
                var product = new AutodeskProduct(autodeskProduct.Internal, autodeskProduct.External, autodeskProduct.TypeOfAutoDeskProduct);
                if (autodeskProduct.TypeOfAutoDeskProduct == TypeOfAutoDeskProduct.AutoCAD && autodeskProduct.AutocadProducts != null)
                {
                    foreach (var p in autodeskProduct.AutocadProducts)
                    {
                        // Each entry gets this view model and its Connected state, and copies the
                        // group's Internal version, which the found entry itself does not supply
                        // here.
                        product.AcadProducts.Add(new AcadProduct(this, p.Connected)
                        {
                            AcadLocation = p.AcadLocation,
                            Location = p.Location,
                            ProductName = p.ProductName,
                            InternalVersion = product.Internal,
                            SubVersion = p.SubVersion,
                            RegistryPath = p.RegistryPath
                        });
                    }
                }

                if (autodeskProduct.TypeOfAutoDeskProduct == TypeOfAutoDeskProduct.Revit && autodeskProduct.RevitProducts != null)
                {
                    foreach (var p in autodeskProduct.RevitProducts)
                    {
                        // The Revit entry gets the group's External version, the value
                        // RegestryRevitApplicationFunctions and the add-in folders are keyed by.
                        product.RevitProducts.Add(new RevitProduct(this, p.Connected)
                        {
                            InstallationLocation = p.InstallationLocation,
                            ProductName = p.ProductName,
                            ExternalVersion = product.External
                        });
                    }
                }

                SupportedProducts.Add(product);
            }

            // Renga editions are separate items with no sub-entries, added after all version
            // groups, so the list order is AutoCAD/Revit groups first.
            foreach (var rengaProduct in AutodeskProductsService.FindRengaProducts())
            {
                SupportedProducts.Add(new RengaProduct(this, rengaProduct.Location, rengaProduct.DisplayName, rengaProduct.Connected));
            }
        }

        /// <summary>
        /// Installed functions from HKCU\LanleTro\Functions (one entry per product version), in the
        /// layout the updater writes; the palette gets one command per name and product.
        /// </summary>
        private void LoadActiveFunctions()
        {
            // Collected into a new list and assigned at the end, so the old list stays in place if
            // reading throws.
            var functions = new List<LanleTroFunction>();
            using (var functionsKey = Registry.CurrentUser.OpenSubKey("LanleTro\\Functions"))
            {
                // No Functions key means no installed functions: the palette is emptied below.
                if (functionsKey != null)
                {
                    foreach (var name in functionsKey.GetSubKeyNames())
                    {
                        using (var functionKey = functionsKey.OpenSubKey(name))
                        {
                            // A subkey can be gone between listing the names and opening it; it is
                            // skipped.
                            if (functionKey == null)
                                continue;

                            // Без ProductFor - функция с подразделами версий продукта (без ProductFor в них - AutoCAD)
                            var productFor = functionKey.GetValue("ProductFor") as string;
                            // Example: Functions\Foo without ProductFor, with subkeys 2019 (no
                            // value) and 2020 (ProductFor = Revit), gives (Foo, AutoCAD, 2019) and
                            // (Foo, Revit, 2020).
                            if (productFor == null)
                            {
                                foreach (var version in functionKey.GetSubKeyNames())
                                {
                                    using (var versionKey = functionKey.OpenSubKey(version))
                                    {
                                        // A version key that cannot be opened still yields an
                                        // entry, then counted as AutoCAD.
                                        functions.Add(new LanleTroFunction
                                        {
                                            Name = name,
                                            ProductFor = versionKey?.GetValue("ProductFor") as string ?? "AutoCAD",
                                            AvailProductExternalVersion = version
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // An entry with ProductFor at the top level has an empty version,
                                // which RegestryRevitApplicationFunctions takes as fitting every
                                // version.
                                functions.Add(new LanleTroFunction
                                {
                                    Name = name, ProductFor = productFor, AvailProductExternalVersion = string.Empty
                                });
                            }
                        }
                    }
                }
            }

            // Replaced before the palette filter below, so it also keeps functions the palette
            // skips.
            _installedFunctions = functions;

            // Одна команда палитры на имя и продукт, какой бы ни была версия
            ActiveFunctions.Clear();
            // The version is blanked in the copies before Distinct, so entries that differ only in
            // version are the same to it; the stored list keeps their versions.
            foreach (var function in functions.Select(f => new LanleTroFunction
                         { Name = f.Name, ProductFor = f.ProductFor, AvailProductExternalVersion = string.Empty })
                         .Distinct(new LanleTroFunctionComparer()))
            {
                // Only these two products have a ribbon tab, so other products' functions get no
                // palette command.
                if (function.ProductFor != "AutoCAD" && function.ProductFor != "Revit")
                    continue;
                // Entries for which RegistryData reports no enabled file are left out of the
                // palette but stay in _installedFunctions.
                if (!RegistryData.FunctionFileExistAndOn(function.Name))
                    continue;
                ActiveFunctions.Add(new ActiveCuiFunction
                {
                    Name = function.Name,
                    LName = Language.GetFunctionLocalName(function.Name, function.Name),
                    ProductFor = function.ProductFor,
                    IsVisible = true
                });
            }
        }

        private void LoadCui()
        {
            // Set before the collections change so that models created or attached below save
            // nothing while the tree is half built.
            _isLoading = true;
            try
            {
                CuiHeaders.Clear();
                CuiHeaders.Add(LoadCuiHeader("AutoCAD"));
                CuiHeaders.Add(LoadCuiHeader("Revit"));
            }
            finally
            {
                // Reset in finally: if a layout throws, saving is not left off for the rest of the
                // session.
                _isLoading = false;
            }

            // Run after both tabs exist, so commands already placed on a tab are hidden in the
            // palette.
            ChangeActiveFunctionsVisibility();
        }

        /// <summary>
        /// One tab from the stored layout: Group (GroupName) with Function (Name, WH, SubFunction
        /// children) and StackedPanel (Function children) elements.
        /// </summary>
        private CuiHeader LoadCuiHeader(string productFor)
        {
            // A product with no stored layout still gets an empty tab.
            var header = new CuiHeader(productFor, this);
            var cui = RegistryData.Adaptation.GetCuiAsXElement(productFor);
            if (cui == null)
                return header;
            foreach (var xGroup in cui.Elements("Group"))
            {
                // A missing GroupName attribute gives the group a null name.
                var group = new CuiGroup(xGroup.Attribute("GroupName")?.Value, this, header);
                foreach (var xItem in xGroup.Elements())
                {
                    // Any child other than Function or StackedPanel is skipped and is lost at the
                    // next save.
                    if (xItem.Name == "Function")
                    {
                        group.Items.Add(CreateCuiFunction(xItem, group, true));
                    }
                    else if (xItem.Name == "StackedPanel")
                    {
                        var stackedPanel = new CuiStackedPanel(this, group);
                        foreach (var xFunction in xItem.Elements("Function"))
                            stackedPanel.Functions.Add(CreateCuiFunction(xFunction, stackedPanel, false));
                        group.Items.Add(stackedPanel);
                    }
                }

                header.Groups.Add(group);
            }

            return header;
        }

        private CuiFunction CreateCuiFunction(XElement xFunction, object owner, bool canChangeSize)
        {
            var name = xFunction.Attribute("Name")?.Value;
            var function = new CuiFunction(name, Language.GetFunctionLocalName(name, name), owner, this, canChangeSize);
            // A missing or non-numeric WH falls back to 16, the size AddFunctionToRibbon gives a
            // stacked-panel command.
            function.WH = int.TryParse(xFunction.Attribute("WH")?.Value, out var wh) ? wh : 16;
            foreach (var xSub in xFunction.Elements("SubFunction"))
            {
                var subName = xSub.Attribute("Name")?.Value;
                // Sub-functions are read one level deep; nested SubFunction elements below them
                // are skipped.
                function.SubFunctions.Add(new CuiSubFunction(subName, Language.GetFunctionLocalName(subName, subName), function));
            }

            return function;
        }

        /// <summary>
        /// The server's function list (Revit add-in data) and the change story; both need a
        /// connection and are left empty without one.
        /// </summary>
        private async Task LoadRemoteDataAsync()
        {
            try
            {
                // If the check fails, both lists keep what they held before.
                if (!await WebUtils.HasAllConnectionAsync(3, 1000))
                    return;

                using (var apiClient = ApiClient.CreateClient())
                {
                    // A null answer from the API becomes an empty list, so later lookups need no
                    // null check.
                    _remoteFunctions = await apiClient.GetAllFunctionsAsync() ?? new List<FunctionDto>();
                }

                string changeStory;
                using (var client = WebUtils.GetWebClient())
                {
                    changeStory = await client.DownloadStringTaskAsync(ChangeStoryUrl);
                }

                // Cleared only after the download succeeds; if the XML then fails to parse, the
                // story stays empty.
                ChangeStory.Clear();
                foreach (var item in XElement.Parse(changeStory).Elements())
                    ChangeStory.Add(new ChangeStoryItem(item));
            }
            catch
            {
                // ignore: без подключения списки остаются пустыми
            }
        }

        #endregion

        #region Called by the models

        /// <summary>
        /// Writes every tab back through RegistryData in the layout LoadCuiHeader reads.
        /// </summary>
        public void SaveCuiToRegistry()
        {
            // Calls made while LoadCui builds the tree return here without writing.
            if (_isLoading)
                return;
            try
            {
                foreach (var header in CuiHeaders)
                {
                    // The root name matches the element RestoreCuiFromConfigFile reads for each
                    // product: CUIRevit for "Revit", CUI for every other tab.
                    var cui = new XElement(header.Name.Equals("Revit") ? "CUIRevit" : "CUI");
                    foreach (var group in header.Groups)
                    {
                        var xGroup = new XElement("Group");
                        xGroup.SetAttributeValue("GroupName", group.GroupName);
                        foreach (var item in group.Items)
                        {
                            // Groups hold only functions and stacked panels; an item of any other
                            // type is not written.
                            if (item is CuiFunction function)
                            {
                                xGroup.Add(CuiFunctionToXElement(function));
                            }
                            else if (item is CuiStackedPanel stackedPanel)
                            {
                                var xStackedPanel = new XElement("StackedPanel");
                                foreach (var f in stackedPanel.Functions)
                                    xStackedPanel.Add(CuiFunctionToXElement(f));
                                xGroup.Add(xStackedPanel);
                            }
                        }

                        cui.Add(xGroup);
                    }

                    // Each tab is written on its own, so an exception in a later tab leaves the
                    // earlier ones already saved.
                    RegistryData.SaveCuiFromXElement(header.Name, cui);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// The ribbons of a configuration file restored from the cloud (Config/CUI and Config/CUIRevit, as
        /// BackupItem uploads them) go back to the registry; nothing else of the file is applied.
        /// </summary>
        public static void RestoreCuiFromConfigFile()
        {
            try
            {
                // ConfigFileZone.Config as a string gives the element name; a file without it
                // restores nothing.
                var config = UserConfigFile.ConfigFileXml.Element(UserConfigFile.ConfigFileZone.Config.ToString());
                var cui = config?.Element("CUI");
                if (cui != null)
                    RegistryData.SaveCuiFromXElement("AutoCAD", cui);
                cui = config?.Element("CUIRevit");
                if (cui != null)
                    RegistryData.SaveCuiFromXElement("Revit", cui);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        private static XElement CuiFunctionToXElement(CuiFunction function)
        {
            // Icon URLs are not written, so a command's icons come back from the layout only as
            // its name.
            var xFunction = new XElement("Function");
            xFunction.SetAttributeValue("Name", function.Name);
            // WH is written as an integer, which LoadCuiHeader parses back with int.TryParse.
            xFunction.SetAttributeValue("WH", function.WH);
            foreach (var subFunction in function.SubFunctions)
            {
                var xSub = new XElement("SubFunction");
                xSub.SetAttributeValue("Name", subFunction.Name);
                xFunction.Add(xSub);
            }

            return xFunction;
        }

        /// <summary>
        /// A palette command is hidden while a command of that name is on the tab of its product.
        /// </summary>
        public void ChangeActiveFunctionsVisibility()
        {
            foreach (var activeFunction in ActiveFunctions)
            {
                // Palette entries are matched to tabs by product name.
                var header = CuiHeaders.FirstOrDefault(h => h.Name == activeFunction.ProductFor);
                // A product with no tab keeps its command visible. Example: "Foo" in a stacked
                // panel of the Revit tab hides the Revit palette entry "Foo" but not an AutoCAD
                // one.
                activeFunction.IsVisible = header == null || !GetCuiFunctions(header).Any(f => f.Name == activeFunction.Name);
            }
        }

        /// <summary>
        /// Yields group functions and stacked-panel functions in tree order; sub-functions are not
        /// included, so a name present only as a sub-function leaves the palette command visible.
        /// </summary>
        private static IEnumerable<CuiFunction> GetCuiFunctions(CuiHeader header)
        {
            foreach (var group in header.Groups)
            {
                foreach (var item in group.Items)
                {
                    if (item is CuiFunction function)
                        yield return function;
                    else if (item is CuiStackedPanel stackedPanel)
                        foreach (var f in stackedPanel.Functions)
                            yield return f;
                }
            }
        }

        /// <summary>
        /// Вопрос пользователю в окне конфигуратора (Да/Нет)
        /// </summary>
        public Task<MessageDialogResult> QuestionToUserAsync(string message, string title)
        {
            // Needs the application's main window to be a LanleTroWindow; any other window type
            // makes the cast throw.
            var window = (LanleTroWindow)System.Windows.Application.Current.MainWindow;
            return window.ShowMessageAsync(title, message, MessageDialogStyle.AffirmativeAndNegative);
        }

        /// <summary>
        /// Adds the installed Revit functions of this version to its LanleTro.addin, with the add-in
        /// data of the server's function list.
        /// </summary>
        public void RegestryRevitApplicationFunctions(string externalVersion)
        {
            // Errors from all functions are collected and shown once after the loop.
            var errors = new List<UpdateErrors>();
            // Example: for 2020, (Foo, Revit, 2020) and (Bar, Revit, empty) are taken, (Baz,
            // Revit, 2019) is not.
            foreach (var function in _installedFunctions.Where(f => f.ProductFor == "Revit" &&
                                                                   (f.AvailProductExternalVersion == externalVersion || f.AvailProductExternalVersion == string.Empty)))
            {
                var remoteFunction = _remoteFunctions.FirstOrDefault(f => f.Name == function.Name);
                // A function the server does not list, or whose list lacks this version, is
                // skipped, so nothing is added while _remoteFunctions is empty.
                if (remoteFunction?.AvailProductExternalVersion == null || !remoteFunction.AvailProductExternalVersion.Contains(externalVersion))
                    continue;
                // The file is looked up for the requested version, not the version stored in the
                // registry entry.
                var filePath = FunctionsInstaller.FindFunctionFile(new FunctionsInstallItem
                {
                    Name = function.Name,
                    AvailProductExternalVersion = externalVersion
                });
                // A function whose file is not on disk is skipped without an error entry.
                if (File.Exists(filePath))
                {
                    AutodeskProductsService.RegistryRevitApplicationFunction(
                        externalVersion,
                        function.Name,
                        filePath,
                        remoteFunction.AddInId,
                        remoteFunction.AppFullClassName,
                        remoteFunction.Author,
                        errors);
                }
            }

            // Repeated error kinds are shown once; a kind with no text in the language file is
            // shown by its enum name.
            if (errors.Any())
                MessageBox.Show(
                    string.Join(Environment.NewLine, errors.Distinct().Select(e => Language.GetItem("AutoUpdater", e.ToString()) ?? e.ToString())),
                    Language.GetItem(App.LangItem, "err"), MessageBoxIcon.Warning);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Places the selected palette command into the selected group or stacked panel of its
        /// product's tab.
        /// </summary>
        public ICommand AddFunctionToRibbonCommand { get; }

        private void AddFunctionToRibbon(object o)
        {
            // Read once so that both branches use the same palette entry.
            var activeFunction = SelectedActiveFunction;
            // A hidden entry is already on its product's tab, so a second copy is not added.
            if (activeFunction == null || !activeFunction.IsVisible)
                return;
            // A group of another product's tab is not a target; the command then does nothing.
            if (SelectedCuiItem is CuiGroup group && group.OwnerCuiHeader.Name == activeFunction.ProductFor)
            {
                var function = new CuiFunction(activeFunction.Name, activeFunction.LName, group, this, true)
                {
                    SmallIconUrl = activeFunction.SmallIconUrl,
                    BigIconUrl = activeFunction.BigIconUrl
                };
                // A command placed straight in a group is sized 32 and may change size.
                function.WH = 32;
                group.Items.Add(function);
            }
            else if (SelectedCuiItem is CuiStackedPanel stackedPanel &&
                     stackedPanel.OwnerGroup.OwnerCuiHeader.Name == activeFunction.ProductFor)
            {
                var function = new CuiFunction(activeFunction.Name, activeFunction.LName, stackedPanel, this, false)
                {
                    SmallIconUrl = activeFunction.SmallIconUrl,
                    BigIconUrl = activeFunction.BigIconUrl
                };
                // A stacked-panel command is sized 16 and cannot change size, matching how loaded
                // stacked-panel functions are created.
                function.WH = 16;
                stackedPanel.Functions.Add(function);
            }
        }

        #endregion
    }
}
