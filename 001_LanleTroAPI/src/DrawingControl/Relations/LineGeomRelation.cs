namespace LanleTroAPI.DrawingControl.Relations
{
    using System;
    using System.Windows;
    using Geometry;
    using Interfaces;

    /// <summary>
    /// Связь с отрезком: доля длины от первой точки до второй (0 - первая точка, 1 - вторая),
    /// так что точка остаётся на отрезке после его изменения
    /// </summary>
    public class LineGeomRelation : IGeometryRelation
    {
        private readonly double _position;

        private LineGeomRelation(Guid geometryGuid, double position)
        {
            GeometryGuid = geometryGuid;
            _position = position;
        }

        /// <summary> Идентификатор отрезка </summary>
        public Guid GeometryGuid { get; }

        /// <summary> Связь не внутренняя </summary>
        public bool IsInternalCompositeRelation => false;

        /// <summary> Связь точки с отрезком (точка проецируется на отрезок) </summary>
        public static IGeometryRelation GetLineGeometryRelation(Line line, Point pointOnGeom)
        {
            if (line == null)
                return null;

            Vector lineVec = line.SecondPoint - line.FirstPoint;
            double position = 0;
            // У отрезка нулевой длины все точки совпадают с первой
            if (MathUtils.DGT(lineVec.Length, 0))
                position = Vector.Multiply(pointOnGeom - line.FirstPoint, lineVec) / lineVec.LengthSquared;

            return new LineGeomRelation(line.GeometryGuid, Math.Max(0, Math.Min(1, position)));
        }

        /// <summary> Точка на отрезке по связи </summary>
        public bool GetPointOnGeometry(Line line, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);
            if (line == null || line.GeometryGuid != GeometryGuid)
                return false;

            pointOnGeom = line.FirstPoint + ((line.SecondPoint - line.FirstPoint) * _position);
            return true;
        }
    }
}
