/*
 * Groups the installed products of one host type and version. The constructor uses
 * TypeOfAutoDeskProduct to choose which version strings are kept and which of the two product
 * lists is created.
 */
using System.Collections.Generic;
using LanleTroAPI.Mvvm;
using rensaRen.Products;

namespace wellaTix.Products
{
    public class AutodeskProduct : VmBase, ISupportedProduct
    {
        public AutodeskProduct(string internalVersion, string externalVersion, TypeOfAutoDeskProduct typeOfAutoDeskProduct)
        {
            TypeOfAutoDeskProduct = typeOfAutoDeskProduct;
            // For the AutoCAD case, External is derived from internalVersion, the externalVersion
            // argument is ignored, and an unsupported internal version throws. For the Revit case,
            // Internal is blank and only RevitProducts exists. A value matched by neither case
            // leaves all four properties null.
            switch (typeOfAutoDeskProduct)
            {
                case TypeOfAutoDeskProduct.AutoCAD:
                    Internal = internalVersion;
                    External = ProductHelpers.AutocadExternalVersionByInternal(Internal);
                    AcadProducts = new List<AcadProduct>();
                    RevitProducts = null;
                    break;
                case TypeOfAutoDeskProduct.Revit:
                    Internal = string.Empty;
                    External = externalVersion;
                    AcadProducts = null;
                    RevitProducts = new List<RevitProduct>();
                    break;
            }
        }

        public TypeOfAutoDeskProduct TypeOfAutoDeskProduct { get; set; }
        public string Internal { get; set; }
        public string External { get; set; }

        public List<AcadProduct> AcadProducts { get; set; }

        public List<RevitProduct> RevitProducts { get; set; }

    }
}
