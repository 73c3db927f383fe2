/*
 * Groups the installations of one Autodesk release under a single version. The constructor uses
 * the product type to choose which version strings are kept and which list is created; the list
 * for the other type stays null. HasLanleTroSupport then scans whichever list exists and reports
 * whether any entry is Connected.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace rensaRen.Products
{
    public class AutoDeskProduct
    {
        public AutoDeskProduct(string internalVersion, string externalVersion, TypeOfAutoDeskProduct typeOfAutoDeskProduct)
        {
            TypeOfAutoDeskProduct = typeOfAutoDeskProduct;
            // A type matched by neither case leaves both version strings and both lists null.
            switch (typeOfAutoDeskProduct)
            {
                case TypeOfAutoDeskProduct.AutoCAD:
                    Internal = internalVersion;
                    // For AutoCAD the externalVersion argument is ignored, and the external
                    // version is derived from the internal one instead.
                    External = wellaTix.Products.ProductHelpers.AutocadExternalVersionByInternal(this.Internal);
                    AutocadProducts = new List<AcadProduct>();
                    RevitProducts = null;
                    break;
                case TypeOfAutoDeskProduct.Revit:
                    // Revit releases are keyed only by their external version, so Internal is an
                    // empty string rather than null.
                    Internal = string.Empty;
                    External = externalVersion;
                    AutocadProducts = null;
                    RevitProducts = new List<RevitProduct>();
                    break;
            }
        }

        public TypeOfAutoDeskProduct TypeOfAutoDeskProduct { get; set; }
        
        public string Internal { get; set; }

        public string External { get; set; }

        [CanBeNull]
        public List<AcadProduct> AutocadProducts { get; set; }

        [CanBeNull]
        public List<RevitProduct> RevitProducts { get; set; }
        
        /// <summary>
        /// The result is true as soon as one Connected entry is found in either list. It is false
        /// when both lists are null, when both are empty, or when no entry is Connected.
        /// </summary>
        public bool HasLanleTroSupport
        {
            get
            {
                var support = false;
                if (AutocadProducts != null && AutocadProducts.Any())
                {
                    foreach (var acadp in AutocadProducts)
                    {
                        if (acadp.Connected)
                        {
                            support = true;
                            break;
                        }
                    } 
                }

                if (RevitProducts != null && RevitProducts.Any())
                {
                    foreach (var revp in RevitProducts)
                    {
                        if (revp.Connected)
                        {
                            support = true;
                            break;
                        }
                    }
                }

                return support;
            }
        }
    }
}
