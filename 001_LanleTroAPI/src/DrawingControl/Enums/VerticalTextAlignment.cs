namespace LanleTroAPI.DrawingControl.Enums
{
    /// <summary> Вертикальное выравнивание текста </summary>
    public enum VerticalTextAlignment
    {
        /// <summary> По центру </summary>
        Center,
        /// <summary> Сверху </summary>
        Top,
        /// <summary> Снизу </summary>
        Bottom
    }
}
