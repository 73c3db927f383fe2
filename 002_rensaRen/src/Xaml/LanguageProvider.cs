using System.Windows;
using System.Windows.Data;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Перевод окон: источник ресурса "Lang" (XmlDataProvider) - файл текущего языка (<see cref="Language.GetCurrentLangUri"/>)
    /// </summary>
    public static class LanguageProvider
    {
        public static void SetLanguageProviderForWindow(Window window)
        {
            var provider = (XmlDataProvider)window.TryFindResource("Lang");
            if (provider != null)
            {
                provider.Source = Language.GetCurrentLangUri();
            }
        }
        public static void SetLanguageProviderForWindow(ResourceDictionary dictionary)
        {
            var provider = (XmlDataProvider)dictionary["Lang"];
            if (provider != null)
            {
                provider.Source = Language.GetCurrentLangUri();
            }
        }
    }
}
