namespace LanleTroAPI.DrawingControl.Enums
{
    /// <summary> Стадия построения эллипса </summary>
    public enum EllipseInitializeState
    {
        /// <summary> Ожидается центр </summary>
        SetCenterPoint,
        /// <summary> Ожидается точка радиуса по X </summary>
        SetRadiusX,
        /// <summary> Ожидается точка радиуса по Y </summary>
        SetRadiusY,
        /// <summary> Эллипс построен </summary>
        Initialized
    }
}
