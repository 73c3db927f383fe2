namespace wellaTix.Models
{
    /// <summary>
    /// An installed LanleTro function, as registered under HKCU\LanleTro\Functions.
    /// </summary>
    public class LanleTroFunction
    {
        /// <summary>
        /// Идентификатор функции (имя сборки)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Продукт: AutoCAD, Revit или Renga
        /// </summary>
        public string ProductFor { get; set; }

        /// <summary>
        /// Внешняя версия продукта, например 2019
        /// </summary>
        public string AvailProductExternalVersion { get; set; }
    }
}
