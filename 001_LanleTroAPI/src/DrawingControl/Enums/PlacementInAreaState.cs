namespace LanleTroAPI.DrawingControl.Enums
{
    /// <summary> Расположение геометрии относительно области </summary>
    public enum PlacementInAreaState
    {
        /// <summary> Целиком внутри </summary>
        Inside,
        /// <summary> Целиком снаружи </summary>
        Outside,
        /// <summary> Частично снаружи </summary>
        PartialOutside
    }
}
