namespace LanleTroAPI.DrawingControl.Relations
{
    using System;
    using System.Windows;
    using Geometry;
    using Interfaces;

    /// <summary>
    /// Связь с окружностью: смещение точки от центра в долях радиуса. Точка на окружности
    /// остаётся на ней, центр остаётся центром после изменения окружности
    /// </summary>
    public class CircleGeomRelation : IGeometryRelation
    {
        private readonly Vector _offset;

        private CircleGeomRelation(Guid geometryGuid, Vector offset)
        {
            GeometryGuid = geometryGuid;
            _offset = offset;
        }

        /// <summary> Идентификатор окружности </summary>
        public Guid GeometryGuid { get; }

        /// <summary> Связь не внутренняя </summary>
        public bool IsInternalCompositeRelation => false;

        /// <summary> Связь точки с окружностью </summary>
        public static IGeometryRelation GetCircleGeometryRelation(Circle circle, Point pointOnGeom)
        {
            if (circle == null)
                return null;

            // Радиус окружности всегда больше нуля
            return new CircleGeomRelation(circle.GeometryGuid, (pointOnGeom - circle.CenterPoint) / circle.Radius);
        }

        /// <summary> Точка на окружности по связи </summary>
        public bool GetPointOnGeometry(Circle circle, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);
            if (circle == null || circle.GeometryGuid != GeometryGuid)
                return false;

            pointOnGeom = circle.CenterPoint + (_offset * circle.Radius);
            return true;
        }
    }
}
