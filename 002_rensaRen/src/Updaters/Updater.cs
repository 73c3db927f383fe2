/*
 * Runs one full update pass: after making sure no module window is visible and the server answers,
 * it fetches the component and function lists once and passes them through four stages in a fixed
 * order: general files, component updates, function updates and new-function installs. Every stage
 * writes into the same error list and UpdateMessage, which are then shown as a message box or
 * balloon tips. IsUpdatingProcess is raised for the pass and cleared in finally, and the log is
 * shown and sent after every pass that gets past the window check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using rensaRen.Helpers;
using rensaRen.Products;
using rensaRen.Web;
using rensaRen.Xaml;

namespace rensaRen.Updaters
{
    /// <summary>
    /// Проверка и установка всех обновлений: общие файлы, компоненты, обновления функций и новые функции
    /// </summary>
    public class Updater
    {
        private readonly string _langItem = "AutoUpdater";

        /// <summary>
        /// Проверка и установка всех обновлений
        /// </summary>
        /// <param name="byClick">Запущено пользователем</param>
        public async void CheckAndUpdateAll(bool byClick)
        {
            // The whole pass is skipped, with no flag change and no log sending, while any module
            // window is visible.
            if (UpdaterHelpers.IsAnyWindowOpen())
                return;

            // Raised before the first await; the finally block lowers it even when a stage throws.
            UpdaterHelpers.IsUpdatingProcess = true;
            // Codes from all stages may repeat here; Distinct removes repeats only when they are
            // shown.
            var errors = new List<UpdateMessages.UpdateErrors>();
            var updateMessage = new UpdateMessage();
            // Declared outside the try so the finally block can close a window left open by an
            // exception.
            ProgressWindow progressWindow = null;
            try
            {
                // Up to three server-date requests 1000 ms apart; false sends control to the
                // offline branch below.
                if (await WebUtils.HasAllConnectionAsync(3, 1000))
                {
                    using (var apiClient = ApiClient.CreateClient())
                    {
                        var components = await apiClient.GetAllComponentsAsync();
                        var functions = await apiClient.GetAllFunctionsAsync();
                        var autodeskProducts = AutodeskProductsService.FindAutodeskProducts();
                        var rengaProducts = AutodeskProductsService.FindRengaProducts();

                        // Окно хода установки показывается, когда установка начинается (первое изменение ProgressBar)
                        var window = progressWindow = new ProgressWindow();
                        // The lambda uses the local copy window because progressWindow is set to
                        // null later in this method.
                        progressWindow.ProgressBar.ValueChanged += (sender, args) =>
                        {
                            // A pass with nothing to install never changes the bar, so the window
                            // never appears.
                            if (!window.IsVisible)
                                window.Show();
                        };

                        // Общие файлы компонентов
                        await new ExtFilesUpdate().UpdateExtGeneralFiles(apiClient);

                        // Компоненты
                        var appUpdater = new AppUpdater(errors, autodeskProducts, components, updateMessage);
                        appUpdater.CheckAppUpdates();
                        await appUpdater.UpdateApps(progressWindow);

                        // Обновления функций
                        var functionsUpdater = new FunctionsUpdater(errors, functions, updateMessage);
                        functionsUpdater.CheckFunctionsUpdates();
                        await functionsUpdater.UpdateFunctions(progressWindow);

                        // Новые функции
                        var functionsInstaller = new FunctionsInstaller(errors, functions, autodeskProducts, rengaProducts, updateMessage);
                        functionsInstaller.CheckForNewFunctions();
                        // Because of short-circuiting, DoInstall runs only if the user accepted,
                        // and standard CUI filling happens only when both return true.
                        if (functionsInstaller.AskingForInstall(updateMessage) &&
                            await functionsInstaller.DoInstall(progressWindow))
                        {
                            functionsInstaller.FillStandardCui("AutoCAD");
                            functionsInstaller.FillStandardCui("Revit");
                        }
                    }

                    // Closed after the client is disposed; nulling it keeps the finally block from
                    // closing it a second time.
                    progressWindow.Close();
                    progressWindow = null;

                    // An empty or null result means there is nothing to tell the user.
                    var resultMessage = updateMessage.GetResultMessage();

                    // Установке мешают открытые программы - повторить после их закрытия
                    if (!string.IsNullOrEmpty(resultMessage) && DependencyAppsWorkStatus.IsAnyOpen())
                        UpdaterHelpers.UpdateAfterClosing = true;

                    // Окно сообщения - при проверке по щелчку или при важных обновлениях, иначе - всплывающее сообщение
                    if (!string.IsNullOrEmpty(resultMessage))
                    {
                        if (byClick || updateMessage.HasImportantUpdates)
                            MessageBox.Show(resultMessage, "LanleTro", MessageBoxButton.OK, MessageBoxImage.Information);
                        else
                            App.NotifyIcon.ShowBalloonTip("LanleTro", resultMessage, BalloonIcon.Info);
                    }

                    // Each distinct code is shown once; a code with no localized text falls back
                    // to its enum name.
                    if (errors.Any())
                    {
                        App.NotifyIcon.ShowBalloonTip(
                            Language.GetItem(_langItem, "h32"),
                            string.Join(Environment.NewLine, errors.Distinct().Select(e => Language.GetItem(_langItem, e.ToString()) ?? e.ToString())),
                            BalloonIcon.Error);
                    }
                }
                else
                {
                    // Offline: icon and tooltip always switch, but the balloon appears only for a
                    // check started by the user.
                    App.NotifyIcon.Icon = Properties.Resources.iconOff;
                    if (byClick)
                        App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), Language.GetItem(_langItem, "err19"), BalloonIcon.Error);

                    App.NotifyIcon.ToolTipText = Language.GetItem(_langItem, "err19");
                }
            }
            catch (Exception exception)
            {
                // Any stage's exception ends the pass; the user sees its text only on a manual
                // check, but it is always logged.
                if (byClick)
                    App.NotifyIcon.ShowBalloonTip(Language.GetItem(_langItem, "h32"), exception.Message, BalloonIcon.Error);

                UpdaterHelpers.ProcessException(exception);
            }
            finally
            {
                progressWindow?.Close();
                UpdaterHelpers.IsUpdatingProcess = false;
            }

            // Placed after finally, so it runs after both a finished pass and a caught failure.
            ErrorsLogger.ShowHtmlException();
            await ErrorsLogger.SendLog();
        }
    }
}
