namespace LanleTroAPI.DrawingControl.Enums
{
    /// <summary> Стадия построения дуги по трём точкам </summary>
    public enum ArcInitializeState
    {
        /// <summary> Ожидается первая точка </summary>
        SetFirstPoint,
        /// <summary> Ожидается вторая точка (на дуге) </summary>
        SetSecondPoint,
        /// <summary> Ожидается третья точка </summary>
        SetThirdPoint,
        /// <summary> Дуга построена </summary>
        Initialized
    }
}
