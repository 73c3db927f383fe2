using System;
using LanleTroAPI.DrawingControl.Interfaces;

namespace LanleTroAPI.DrawingControl.Geometry
{
    /// <summary> Точка узла объекта </summary>
    public class GeometryGripPoint : IGeometryGripPoint
    {
        /// <summary> Создание нового экземпляра класса </summary>
        /// <param name="geometryGuid">Guid объекта, которому принадлежит точка узла</param>
        /// <param name="gripIndex">Индекс точки узла</param>
        public GeometryGripPoint(Guid geometryGuid, int gripIndex)
        {
            // Identifies a grip by owning shape and index only; the point position is kept
            // separately.
            GeometryGuid = geometryGuid;
            GripIndex = gripIndex;
        }

        /// <summary> Guid объекта, которому принадлежит точка узла </summary>
        public Guid GeometryGuid { get; }

        /// <summary> Индекс точки узла </summary>
        public int GripIndex { get; }

    }
}
