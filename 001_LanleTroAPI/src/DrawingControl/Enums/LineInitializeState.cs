namespace LanleTroAPI.DrawingControl.Enums
{
    /// <summary> Стадия построения отрезка </summary>
    public enum LineInitializeState
    {
        /// <summary> Ожидается первая точка </summary>
        SetFirstPoint,
        /// <summary> Ожидается вторая точка </summary>
        SetSecondPoint,
        /// <summary> Отрезок построен </summary>
        Initialized
    }
}
