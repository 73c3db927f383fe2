namespace rensaRen.UpdateMessages
{
    /// <summary>
    /// Ошибки процесса обновления
    /// </summary>
    public enum UpdateErrors
    {
        /// <summary>
        /// Ошибка чтения данных с сайта
        /// </summary>
        ErrorReadingFileOnSite,

        /// <summary>
        /// Ошибка загрузки конфигуратора
        /// </summary>
        ConfiguratorErrorDownload,

        /// <summary>
        /// Ошибка загрузки рабочих файлов
        /// </summary>
        ExtDllsErrorDownload,

        /// <summary>
        /// Ошибка загрузки данных
        /// </summary>
        DataErrorDownload,

        /// <summary>
        /// Ошибка распаковки файлов
        /// </summary>
        ErrorUnpackingFiles,

        /// <summary>
        /// Ошибка загрузки функций
        /// </summary>
        FunctionsErrorDownload,

        /// <summary>
        /// Ошибка сохранения данных функции
        /// </summary>
        FunctionErrorUpdateConfigFile,

        /// <summary>
        /// Ошибка регистрации функции в Revit
        /// </summary>
        ErrorAddingRevitApp,
    }
}
