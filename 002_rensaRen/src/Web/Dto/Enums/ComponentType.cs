namespace rensaRen.Web.Dto.Enums
{
    /// <summary>
    /// Тип компонента
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// Автообновление
        /// </summary>
        AutoUpdater,

        /// <summary>
        /// Системные файлы (картинки, иконки и пр)
        /// </summary>
        SystemFiles,

        /// <summary>
        /// AutoCAD
        /// </summary>
        AutoCAD,

        /// <summary>
        /// AutoCAD Mechanical
        /// </summary>
        AutoCADMechanical,

        /// <summary>
        /// AutoCAD Electrical
        /// </summary>
        AutoCADElectrical,

        /// <summary>
        /// Revit
        /// </summary>
        Revit,

        /// <summary>
        /// IntelliCAD
        /// </summary>
        IntelliCAD,

        /// <summary>
        /// T-F
        /// </summary>
        TF,

        /// <summary>
        /// Renga
        /// </summary>
        Renga,

        /// <summary>
        /// Логгирование
        /// </summary>
        Logging,

        /// <summary>
        /// Файлы, которые являются общими для LanleTro
        /// </summary>
        ExtGeneralFiles,

        /// <summary>
        /// AutoCAD Check
        /// </summary>
        AutoCADCheck,

        /// <summary>
        /// Система команд для AutoCAD Electric
        /// </summary>
        ElectricCore,

        /// <summary>
        /// Конфигуратор
        /// </summary>
        Configurator,

        /// <summary>
        /// Рабочие файлы для AutoCAD
        /// </summary>
        ExtAutocadDlls,

        /// <summary>
        /// Рабочие файлы для Revit
        /// </summary>
        ExtRevitDlls,

        /// <summary>
        /// Рабочие файлы для Renga
        /// </summary>
        ExtRengaDlls,

        /// <summary>
        /// Данные
        /// </summary>
        Data,

        /// <summary>
        /// База блоков DwgBase
        /// </summary>
        DwgBase,
    }
}
