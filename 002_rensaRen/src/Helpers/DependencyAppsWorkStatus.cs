using System;
using System.Diagnostics;
using System.Linq;

namespace rensaRen.Helpers
{
    /// <summary>
    /// Состояние программ, при работе которых нельзя устанавливать обновления
    /// </summary>
    public static class DependencyAppsWorkStatus
    {
        /// <summary>
        /// Открыта какая-либо зависимая программа
        /// </summary>
        public static bool IsAnyOpen()
        {
            return IsSaprOpen() || IsConfiguratorOpen();
        }

        /// <summary>
        /// Открыта какая-либо САПР (AutoCAD, Revit, Renga)
        /// </summary>
        public static bool IsSaprOpen()
        {
            return IsAcadOpen() || IsRevitOpen() || IsRengaOpen();
        }

        /// <summary>
        /// Открыт AutoCAD
        /// </summary>
        public static bool IsAcadOpen()
        {
            return IsProcessOpen("acad");
        }

        /// <summary>
        /// Открыт конфигуратор
        /// </summary>
        public static bool IsConfiguratorOpen()
        {
            return IsProcessOpen("wellatix");
        }

        /// <summary>
        /// Открыт Revit
        /// </summary>
        public static bool IsRevitOpen()
        {
            return IsProcessOpen("revit");
        }

        /// <summary>
        /// Открыт Renga (имя процесса начинается с Renga)
        /// </summary>
        public static bool IsRengaOpen()
        {
            return Process.GetProcesses().Any(IsRengaProcess);
        }

        private static bool IsRengaProcess(Process process)
        {
            try
            {
                return process.ProcessName.StartsWith("renga", StringComparison.OrdinalIgnoreCase);
            }
            catch (InvalidOperationException)
            {
                // Процесс уже завершился
                return false;
            }
        }

        private static bool IsProcessOpen(string processName)
        {
            return Process.GetProcessesByName(processName).Any();
        }
    }
}
