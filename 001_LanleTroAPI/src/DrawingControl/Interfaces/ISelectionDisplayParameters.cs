namespace LanleTroAPI.DrawingControl.Interfaces
{
    using System.Windows.Media;

    /// <summary> Параметры отображения выбранного примитива и примитива под мышью </summary>
    public interface ISelectionDisplayParameters
    {
        /// <summary> Цвет обводки выбранного примитива </summary>
        Color SelectedGeometryBorderColor { get; }

        /// <summary> Толщина обводки выбранного примитива </summary>
        double SelectedGeometryBorderThickness { get; }

        /// <summary> Цвет обводки примитива под мышью </summary>
        Color MouseHoverGeometryBorderColor { get; }

        /// <summary> Толщина обводки примитива под мышью </summary>
        double MouseHoverGeometryBorderThickness { get; }

        /// <summary> Расстояние, на котором мышь "попадает" в примитив </summary>
        double MouseHoverDistance { get; }
    }
}
