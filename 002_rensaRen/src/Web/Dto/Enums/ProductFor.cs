namespace rensaRen.Web.Dto.Enums
{
    /// <summary>
    /// Members have implicit numbers based on their order. Adding a member in the middle shifts the
    /// values of all members after it.
    /// </summary>
    public enum ProductFor
    {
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
        /// T-F
        /// </summary>
        TF,

        /// <summary>
        /// IntelliCAD
        /// </summary>
        IntelliCAD,

        /// <summary>
        /// Renga
        /// </summary>
        Renga,

        /// <summary>
        /// Кроссплатформенные плагины
        /// </summary>
        Multiplatform,
    }
}
