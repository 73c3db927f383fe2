namespace LanleTroAPI.DrawingControl.Relations
{
    using System;
    using System.Windows;
    using Geometry;
    using Interfaces;

    /// <summary>
    /// Связь с текстом: смещение точки от точки текста, так что точка следует за текстом
    /// </summary>
    public class TextGeomRelation : IGeometryRelation
    {
        private readonly Vector _offset;

        private TextGeomRelation(Guid geometryGuid, Vector offset)
        {
            GeometryGuid = geometryGuid;
            _offset = offset;
        }

        /// <summary> Идентификатор текста </summary>
        public Guid GeometryGuid { get; }

        /// <summary> Связь не внутренняя </summary>
        public bool IsInternalCompositeRelation => false;

        /// <summary> Связь точки с текстом </summary>
        public static IGeometryRelation GetTextGeometryRelation(GText text, Point pointOnGeom)
        {
            if (text == null)
                return null;

            return new TextGeomRelation(text.GeometryGuid, pointOnGeom - text.OriginPoint);
        }

        /// <summary> Точка текста по связи </summary>
        public bool GetPointOnGeometry(GText text, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);
            if (text == null || text.GeometryGuid != GeometryGuid)
                return false;

            pointOnGeom = text.OriginPoint + _offset;
            return true;
        }
    }
}
