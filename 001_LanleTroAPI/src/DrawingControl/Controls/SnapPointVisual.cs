namespace LanleTroAPI.DrawingControl.Controls
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Отображение точки захвата
    /// </summary>
    public class SnapPointVisual : DrawingVisual
    {
        /// <summary>
        /// Конструктор отображения точки захвата
        /// </summary>
        /// <param name="owner">Объект-владелец</param>
        public SnapPointVisual(DrawingControl owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Объект-владелец
        /// </summary>
        public DrawingControl Owner { get; }

        /// <summary>
        /// Рисует точку захвата крестом размером, толщиной и цветом владельца;
        /// невидимая точка стирается
        /// </summary>
        /// <param name="snapPointGlobal">Точка захвата в глобальных координатах</param>
        /// <param name="isVisible">Показывать точку</param>
        public void Draw(Point snapPointGlobal, bool isVisible)
        {
            using (DrawingContext context = RenderOpen())
            {
                if (!isVisible) return;

                Point locPnt = Owner.GetLocalPoint(snapPointGlobal);
                double half = Owner.SnapDisplaySize / 2;
                var pen = new Pen(new SolidColorBrush(Owner.SnapDisplayColor), Owner.SnapDisplayThickness);
                context.DrawLine(pen, new Point(locPnt.X - half, locPnt.Y - half), new Point(locPnt.X + half, locPnt.Y + half));
                context.DrawLine(pen, new Point(locPnt.X - half, locPnt.Y + half), new Point(locPnt.X + half, locPnt.Y - half));
            }
        }
    }
}
