namespace LanleTroAPI.DrawingControl.Interfaces
{
    using System.Windows;

    /// <summary> Преобразование глобальных координат чертежа в локальные (пикселы) </summary>
    public interface ICoordinateSystem
    {
        /// <summary> Локальная точка для глобальной </summary>
        Point GetLocalPoint(Point globalPnt);

        /// <summary> Масштаб </summary>
        double GetScale();
    }
}
