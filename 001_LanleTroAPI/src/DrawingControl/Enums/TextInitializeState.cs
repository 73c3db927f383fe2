namespace LanleTroAPI.DrawingControl.Enums
{
    /// <summary> Стадия построения текста </summary>
    public enum TextInitializeState
    {
        /// <summary> Ожидается точка текста </summary>
        SetOriginPoint,
        /// <summary> Текст построен </summary>
        Initialized
    }
}
