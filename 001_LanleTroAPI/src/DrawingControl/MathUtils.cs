namespace LanleTroAPI.DrawingControl
{
    using System;

    /// <summary>
    /// Сравнение вещественных чисел с допуском: значения, отличающиеся меньше чем на допуск,
    /// считаются равными
    /// </summary>
    public static class MathUtils
    {
        /// <summary> Допуск сравнения </summary>
        private const double Tolerance = 1e-05;

        /// <summary> a == b </summary>
        public static bool DEQ(double a, double b)
        {
            return Math.Abs(a - b) < Tolerance;
        }

        /// <summary> a != b </summary>
        public static bool DNE(double a, double b)
        {
            return !DEQ(a, b);
        }

        /// <summary> a &lt; b </summary>
        public static bool DLT(double a, double b)
        {
            return a < b - Tolerance;
        }

        /// <summary> a &gt; b </summary>
        public static bool DGT(double a, double b)
        {
            return a > b + Tolerance;
        }

        /// <summary> a &lt;= b </summary>
        public static bool DLE(double a, double b)
        {
            return a <= b + Tolerance;
        }

        /// <summary> a &gt;= b </summary>
        public static bool DGE(double a, double b)
        {
            return a >= b - Tolerance;
        }
    }
}
