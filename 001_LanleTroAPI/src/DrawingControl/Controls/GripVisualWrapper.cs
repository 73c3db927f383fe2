namespace LanleTroAPI.DrawingControl.Controls
{
    using Interfaces;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Обертка для визуализации ручки выбранного примитива и её перетаскивания
    /// </summary>
    public class GripVisualWrapper : DrawingVisual
    {
        /// <summary>
        /// Конструктор обертки для визуализации ручки
        /// </summary>
        /// <param name="owner">Объект-владелец обертки</param>
        /// <param name="document">Рисунок примитива</param>
        /// <param name="geometry">Примитив</param>
        /// <param name="gripPoint">Ручка примитива</param>
        public GripVisualWrapper(DrawingControl owner, DrawingDocument document, IGeometry geometry, IGeometryGripPoint gripPoint)
        {
            Owner = owner;
            Document = document;
            Geometry = geometry;
            GripPoint = gripPoint;
        }

        /// <summary>
        /// Объект-владелец обертки
        /// </summary>
        public DrawingControl Owner { get; }

        /// <summary>
        /// Рисунок примитива
        /// </summary>
        public DrawingDocument Document { get; }

        /// <summary>
        /// Примитив
        /// </summary>
        public IGeometry Geometry { get; }

        /// <summary>
        /// Ручка примитива
        /// </summary>
        public IGeometryGripPoint GripPoint { get; }

        /// <summary>
        /// Переносит ручку примитива в точку
        /// </summary>
        /// <param name="globalPnt">Точка в глобальных координатах</param>
        /// <param name="geomUnderPnt">Примитив под точкой, к которому привязывается ручка</param>
        public bool SetGripPoint(Point globalPnt, IGeometry geomUnderPnt)
        {
            if (Geometry == null) return false;
            return Geometry.SetGripPoint(GripPoint, globalPnt, Document, geomUnderPnt);
        }

        /// <summary>
        /// Рисует ручку в её текущем положении (примитив мог измениться) размером и цветами владельца
        /// </summary>
        public void Draw()
        {
            using (DrawingContext context = RenderOpen())
            {
                if (Geometry == null || GripPoint == null) return;

                // Ручки сравниваются по индексу: каждый вызов GetGripPoints создаёт новые ключи
                foreach (var keyVal in Geometry.GetGripPoints())
                {
                    if (keyVal.Key == null || keyVal.Key.GripIndex != GripPoint.GripIndex) continue;

                    Point locPnt = Owner.GetLocalPoint(keyVal.Value);
                    double size = Owner.GripSize;
                    var pen = new Pen(new SolidColorBrush(Owner.GripBorderColor), Owner.GripBorderThickness);
                    context.DrawRectangle(new SolidColorBrush(Owner.GripFillColor), pen,
                        new Rect(locPnt.X - size / 2, locPnt.Y - size / 2, size, size));
                    break;
                }
            }
        }
    }
}
