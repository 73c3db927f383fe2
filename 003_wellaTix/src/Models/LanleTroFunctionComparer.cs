/*
 * Treats two functions as equal when their Name, ProductFor and AvailProductExternalVersion all
 * match, using each property's own Equals.
 */
namespace wellaTix.Models
{
    using System.Collections.Generic;

    public class LanleTroFunctionComparer : IEqualityComparer<LanleTroFunction>
    {
        public bool Equals(LanleTroFunction x, LanleTroFunction y)
        {
            return x.Name.Equals(y.Name) 
                & x.ProductFor.Equals(y.ProductFor)
                   & x.AvailProductExternalVersion.Equals(y.AvailProductExternalVersion);
        }

        public int GetHashCode(LanleTroFunction obj)
        {
            // A constant hash puts every instance in one bucket, so hashed collections decide
            // equality through Equals alone.
            return 0;
        }
    }
}
