/*
 * Data record for one Revit installation, with the Connected flag read by AutoDeskProduct.
 */
namespace rensaRen.Products
{
    public class RevitProduct
    {
        public string InstallationLocation { get; set; }
        public string ProductName { get; set; }

        public bool Connected { get; set; }
    }
}
