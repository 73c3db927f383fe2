namespace rensaRen.Products
{
    /// <summary>
    /// Типы продуктов AutoDesk
    /// </summary>
    public enum TypeOfAutoDeskProduct
    {
        /// <summary>
        /// AutoCAD
        /// </summary>
        AutoCAD = 1,

        /// <summary>
        /// Revit
        /// </summary>
        Revit = 2
    }
}
