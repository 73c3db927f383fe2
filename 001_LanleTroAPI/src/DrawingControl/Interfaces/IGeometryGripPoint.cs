namespace LanleTroAPI.DrawingControl.Interfaces
{
    using System;

    /// <summary> Ручка (управляющая точка) примитива </summary>
    public interface IGeometryGripPoint
    {
        /// <summary> Идентификатор примитива, которому принадлежит ручка </summary>
        Guid GeometryGuid { get; }

        /// <summary> Индекс ручки </summary>
        int GripIndex { get; }
    }
}
