/*
 * Adjusts the tray icon's context menu each time it is about to open. Every item is reset to
 * enabled. The install-from-file entry and its separator are hidden while any dependent
 * application is open. The change-history entry is shown only when a connectivity check succeeds.
 * Everything except exit is disabled while any of the program's windows is open. Because the
 * handler is async void, it returns to WPF at the await, and the checks that follow may finish
 * after the menu is already showing.
 */
using System.Windows;
using System.Windows.Controls;
using rensaRen.Helpers;
using rensaRen.Web;

namespace rensaRen
{
    public partial class NotifyIconClass : ResourceDictionary
    {
        private async void NotifyIcon_OnPreviewTrayContextMenuOpen(object sender, RoutedEventArgs e)
        {
            if (App.NotifyIcon.ContextMenu is ContextMenu menu)
            {
                // Сначала делаем все пункты меню доступными
                foreach (var item in menu.Items)
                {
                    // This reset is needed because the last block disables items, and nothing else
                    // enables them again on later openings.
                    if (item is MenuItem mi) mi.IsEnabled = true;
                }

                // Если открыто какое-либо зависимое приложение - скрыть элементы установки
                if (DependencyAppsWorkStatus.IsAnyOpen())
                {
                    // The install entry is collapsed, not disabled, so it disappears from the menu
                    // entirely.
                    foreach (var item in menu.Items)
                    {
                        if (item is MenuItem mi && mi.Name.Equals("MiInstallFromFile"))
                            mi.Visibility = Visibility.Collapsed;
                        if (item is MenuItem mi1 && mi1.Name.Equals("MiInstallFromFile"))
                            mi1.Visibility = Visibility.Collapsed;
                    }

                    // скрыть разделитель
                    InstallSeparator.Visibility = Visibility.Collapsed;
                }
                else
                {
                    foreach (var item in menu.Items)
                    {
                        if (item is MenuItem mi && mi.Name.Equals("MiInstallFromFile"))
                            mi.Visibility = Visibility.Visible;
                        if (item is MenuItem mi1 && mi1.Name.Equals("MiInstallFromFile"))
                            mi1.Visibility = Visibility.Visible;
                    }

                    // показать разделитель
                    InstallSeparator.Visibility = Visibility.Visible;
                }
                
                // Проверяем наличие подключения, если оно есть, то делаем пункт доступным
                if (await WebUtils.HasAllConnectionAsync(1, 1000))
                {
                    // Reached only when the connectivity check succeeds; when offline the entry is
                    // collapsed instead of disabled.
                    foreach (var item in menu.Items)
                    {
                        if (item is MenuItem mi && mi.Name.Equals("MiChangeStory")) mi.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // иначе - скрываем
                    foreach (var item in menu.Items)
                    {
                        if (item is MenuItem mi && mi.Name.Equals("MiChangeStory")) mi.Visibility = Visibility.Collapsed;
                    }
                }

                // Checked last so it overrides the enabling done at the top; the visibility
                // choices made above are kept.
                if (UpdaterHelpers.IsAnyWindowOpen())
                {
                    foreach (var item in menu.Items)
                    {
                        if (item is MenuItem mi)
                        {
                            // все недоступны, кроме пункта выхода
                            if (!mi.Name.Equals("MiExit"))
                                mi.IsEnabled = false;
                        }
                    }
                }
            }
        }
    }
}
