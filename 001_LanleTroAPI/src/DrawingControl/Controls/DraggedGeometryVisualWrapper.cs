namespace LanleTroAPI.DrawingControl.Controls
{
    using Interfaces;
    using System.Windows.Media;

    /// <summary>
    /// Обертка для визуализации объекта при DragAndDrop
    /// </summary>
    public class DraggedGeometryVisualWrapper : DrawingVisual
    {
        /// <summary>
        /// Конструктор обертки для визуализации объекта при DragAndDrop
        /// </summary>
        /// <param name="owner">Объект-владелец обертки</param>
        public DraggedGeometryVisualWrapper(DrawingControl owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Объект-владелец обертки
        /// </summary>
        public DrawingControl Owner { get; }

        /// <summary>
        /// Рисует перетаскиваемый объект в мировых координатах,
        /// нарисованный объект будет трансформирован методом VisualWrapper при отображении)
        /// </summary>
        /// <param name="draggedGeom">Объект для рисования</param>
        public void Draw(IGeometry draggedGeom)
        {
            using (DrawingContext context = RenderOpen())
            {
                // A null geometry still opens and closes the context, which clears whatever was
                // drawn for the previous drag.
                if (draggedGeom == null)
                {
                }
                else draggedGeom.Draw(Owner, Owner, context);
            }
        }
    }
}
