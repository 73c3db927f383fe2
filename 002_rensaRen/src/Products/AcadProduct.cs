/*
 * Plain data record for one AutoCAD installation, carrying the Connected flag that AutoDeskProduct
 * checks when it reports plugin support.
 */
namespace rensaRen.Products
{
    public class AcadProduct
    {
        public string AcadLocation { get; set; }

        public string Location { get; set; }

        public string ProductName { get; set; }

        public string SubVersion { get; set; }

        public string RegistryPath { get; set; }

        public bool Connected { get; set; }
    }
}
