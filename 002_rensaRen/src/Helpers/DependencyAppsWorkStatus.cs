using System;
using System.Diagnostics;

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
            throw new NotImplementedException();
        }

        /// <summary>
        /// Открыта какая-либо САПР (AutoCAD, Revit, Renga)
        /// </summary>
        public static bool IsSaprOpen()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Открыт AutoCAD
        /// </summary>
        public static bool IsAcadOpen()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Открыт конфигуратор
        /// </summary>
        public static bool IsConfiguratorOpen()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Открыт Revit
        /// </summary>
        public static bool IsRevitOpen()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Открыт Renga
        /// </summary>
        public static bool IsRengaOpen()
        {
            throw new NotImplementedException();
        }
    }
}
