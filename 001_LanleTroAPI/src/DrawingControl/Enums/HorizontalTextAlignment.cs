namespace LanleTroAPI.DrawingControl.Enums
{
    /// <summary> Горизонтальное выравнивание текста </summary>
    public enum HorizontalTextAlignment
    {
        /// <summary> По центру </summary>
        Center,
        /// <summary> Слева </summary>
        Left,
        /// <summary> Справа </summary>
        Right
    }
}
