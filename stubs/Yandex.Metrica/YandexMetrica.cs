// Stand-in for the Yandex AppMetrica statistics SDK (not served as a package).
// It has only the members the suite calls and sends nothing anywhere.
using System;

namespace Yandex.Metrica
{
    /// <summary>
    /// Statistics service (stand-in: sends nothing)
    /// </summary>
    public static class YandexMetrica
    {
        /// <summary>
        /// Activates the service with the application key
        /// </summary>
        public static void Activate(string apiKey)
        {
        }

        /// <summary>
        /// Reports an error (not sent)
        /// </summary>
        public static void ReportError(string message, Exception exception)
        {
        }

        /// <summary>
        /// Reports an event with JSON data (not sent)
        /// </summary>
        public static void ReportEvent(string name, string json)
        {
        }
    }

    /// <summary>
    /// Folder for the statistics service's data (stand-in: nothing is stored)
    /// </summary>
    public static class YandexMetricaFolder
    {
        /// <summary>
        /// Sets the folder for the service's data
        /// </summary>
        public static void SetCurrent(string path)
        {
        }
    }
}
