namespace LanleTroAPI.DrawingControl.Interfaces
{
    using System;

    /// <summary> Связь точки одного примитива с местом на другом примитиве </summary>
    public interface IGeometryRelation
    {
        /// <summary> Идентификатор примитива, на котором лежит точка </summary>
        Guid GeometryGuid { get; }

        /// <summary> Внутренняя связь составного примитива (не удаляется при сбросе связей) </summary>
        bool IsInternalCompositeRelation { get; }
    }
}
