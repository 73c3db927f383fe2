namespace LanleTroAPI.DrawingControl.Interfaces
{
    using System.Windows;

    /// <summary> Параметры чертежа, которыми примитивы ограничивают свои точки </summary>
    public interface IDrawingInfo
    {
        /// <summary> Чертёж ограничен листом </summary>
        bool IsLimited { get; }

        /// <summary> Нижний левый угол листа (NaN по координате - с этой стороны не ограничен) </summary>
        Point BotLeftDrawingPoint { get; }

        /// <summary> Верхний правый угол листа (NaN по координате - с этой стороны не ограничен) </summary>
        Point TopRightDrawingPoint { get; }
    }
}
