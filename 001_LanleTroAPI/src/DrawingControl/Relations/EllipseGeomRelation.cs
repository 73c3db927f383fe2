namespace LanleTroAPI.DrawingControl.Relations
{
    using System;
    using System.Windows;
    using Geometry;
    using Interfaces;

    /// <summary>
    /// Связь с эллипсом: смещение точки от центра в долях радиусов по X и Y. Точка на эллипсе
    /// остаётся на нём (тот же параметрический угол), центр остаётся центром
    /// </summary>
    public class EllipseGeomRelation : IGeometryRelation
    {
        private readonly double _relX;
        private readonly double _relY;

        private EllipseGeomRelation(Guid geometryGuid, double relX, double relY)
        {
            GeometryGuid = geometryGuid;
            _relX = relX;
            _relY = relY;
        }

        /// <summary> Идентификатор эллипса </summary>
        public Guid GeometryGuid { get; }

        /// <summary> Связь не внутренняя </summary>
        public bool IsInternalCompositeRelation => false;

        /// <summary> Связь точки с эллипсом </summary>
        public static IGeometryRelation GetEllipseGeometryRelation(Ellipse ellipse, Point pointOnGeom)
        {
            if (ellipse == null)
                return null;

            // Радиусы эллипса всегда больше нуля
            return new EllipseGeomRelation(
                ellipse.GeometryGuid,
                (pointOnGeom.X - ellipse.CenterPoint.X) / ellipse.RadiusX,
                (pointOnGeom.Y - ellipse.CenterPoint.Y) / ellipse.RadiusY);
        }

        /// <summary> Точка на эллипсе по связи </summary>
        public bool GetPointOnGeometry(Ellipse ellipse, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);
            if (ellipse == null || ellipse.GeometryGuid != GeometryGuid)
                return false;

            pointOnGeom = new Point(
                ellipse.CenterPoint.X + (_relX * ellipse.RadiusX),
                ellipse.CenterPoint.Y + (_relY * ellipse.RadiusY));
            return true;
        }
    }
}
