namespace LanleTroAPI.DrawingControl.Controls
{
    using Interfaces;
    using System.Windows.Media;

    /// <summary>
    /// Обертка для визуализации примитива рисунка (по ней же определяется примитив под мышью)
    /// </summary>
    public class GeometryVisualWrapper : DrawingVisual
    {
        /// <summary>
        /// Конструктор обертки для визуализации примитива
        /// </summary>
        /// <param name="owner">Объект-владелец обертки</param>
        /// <param name="geometry">Примитив</param>
        public GeometryVisualWrapper(DrawingControl owner, IGeometry geometry)
        {
            Owner = owner;
            Geometry = geometry;
        }

        /// <summary>
        /// Объект-владелец обертки
        /// </summary>
        public DrawingControl Owner { get; }

        /// <summary>
        /// Примитив
        /// </summary>
        public IGeometry Geometry { get; }

        /// <summary>
        /// Рисует примитив в локальных координатах владельца
        /// </summary>
        public void Draw()
        {
            using (DrawingContext context = RenderOpen())
            {
                if (Geometry != null)
                    Geometry.Draw(Owner, Owner, context);
            }
        }
    }
}
