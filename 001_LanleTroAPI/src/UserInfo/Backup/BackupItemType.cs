namespace LanleTroAPI.UserInfo.Backup
{
    /// <summary>Тип элемента резервной копии</summary>
    internal enum BackupItemType
    {
        /// <summary>Файл конфигурации LanleTro (wellaTix.mpcf)</summary>
        ConfigurationFile,

        /// <summary>Настройки размеров по наружному контуру</summary>
        ExteriorPlanDimensions,

        /// <summary>Настройки размеров по линии</summary>
        DimensionsByLine,

        /// <summary>Армирование стен</summary>
        WallsReinforcement,

        /// <summary>Армирование колонн</summary>
        ColumnsReinforcement,

        /// <summary>Стандарты</summary>
        Standards,

        /// <summary>Заметки</summary>
        Notes,

        /// <summary>Стили ЕСКД</summary>
        Eskd
    }
}
