namespace wellaTix.Products
{
    /// <summary>
    /// A product that LanleTro can be connected to (an AutoCAD/Revit version group or a Renga
    /// edition), so both can stand in one list of the configurator.
    /// </summary>
    public interface ISupportedProduct
    {
    }
}
