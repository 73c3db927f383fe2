namespace LanleTroAPI.DrawingControl.Relations
{
    using System;
    using System.Windows;
    using Geometry;
    using Interfaces;

    /// <summary>
    /// Связь с дугой: доля пути по дуге от первой точки до третьей (0 - первая, 1 - третья) и
    /// расстояние от центра в долях радиуса (1 - на дуге, 0 - центр). Точка остаётся на дуге
    /// после её изменения. У вырожденной дуги (точки на одной прямой) путь берётся по отрезку
    /// от первой точки до третьей
    /// </summary>
    public class ArcGeomRelation : IGeometryRelation
    {
        private readonly double _position;
        private readonly double _radiusRatio;

        private ArcGeomRelation(Guid geometryGuid, double position, double radiusRatio)
        {
            GeometryGuid = geometryGuid;
            _position = position;
            _radiusRatio = radiusRatio;
        }

        /// <summary> Идентификатор дуги </summary>
        public Guid GeometryGuid { get; }

        /// <summary> Связь не внутренняя </summary>
        public bool IsInternalCompositeRelation => false;

        /// <summary> Связь точки с дугой </summary>
        public static IGeometryRelation GetArcGeometryRelation(Arc arc, Point pointOnGeom)
        {
            if (arc == null)
                return null;

            double radius = arc.Radius;
            if (!MathUtils.DGT(radius, 0))
            {
                Vector chord = arc.ThirdPoint - arc.FirstPoint;
                double chordPos = 0;
                if (MathUtils.DGT(chord.Length, 0))
                    chordPos = Vector.Multiply(pointOnGeom - arc.FirstPoint, chord) / chord.LengthSquared;
                return new ArcGeomRelation(arc.GeometryGuid, Math.Max(0, Math.Min(1, chordPos)), 1);
            }

            Point center = arc.CenterPoint;
            double startAngle;
            double sweep = _GetSweep(arc, center, out startAngle);
            double span = Math.Abs(sweep);

            // угол от первой точки в направлении дуги
            double angle = _NormalizeAngle(Math.Atan2(pointOnGeom.Y - center.Y, pointOnGeom.X - center.X) - startAngle);
            if (sweep < 0)
                angle = _NormalizeAngle(-angle);

            double position;
            if (angle <= span)
                position = angle / span;
            else
                // точка вне дуги - берём ближайший конец
                position = (angle - span < 2 * Math.PI - angle) ? 1 : 0;

            return new ArcGeomRelation(arc.GeometryGuid, position, (pointOnGeom - center).Length / radius);
        }

        /// <summary> Точка на дуге по связи </summary>
        public bool GetPointOnGeometry(Arc arc, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);
            if (arc == null || arc.GeometryGuid != GeometryGuid)
                return false;

            double radius = arc.Radius;
            if (!MathUtils.DGT(radius, 0))
            {
                pointOnGeom = arc.FirstPoint + ((arc.ThirdPoint - arc.FirstPoint) * _position);
                return true;
            }

            Point center = arc.CenterPoint;
            double startAngle;
            double sweep = _GetSweep(arc, center, out startAngle);
            double angle = startAngle + (_position * sweep);
            double dist = radius * _radiusRatio;
            pointOnGeom = new Point(center.X + (dist * Math.Cos(angle)), center.Y + (dist * Math.Sin(angle)));
            return true;
        }

        /// <summary>
        /// Угол дуги от первой точки до третьей через вторую: положительный - против часовой
        /// стрелки (ось Y вверх), отрицательный - по часовой
        /// </summary>
        private static double _GetSweep(Arc arc, Point center, out double startAngle)
        {
            startAngle = Math.Atan2(arc.FirstPoint.Y - center.Y, arc.FirstPoint.X - center.X);
            double second = _NormalizeAngle(Math.Atan2(arc.SecondPoint.Y - center.Y, arc.SecondPoint.X - center.X) - startAngle);
            double third = _NormalizeAngle(Math.Atan2(arc.ThirdPoint.Y - center.Y, arc.ThirdPoint.X - center.X) - startAngle);
            return second <= third ? third : third - (2 * Math.PI);
        }

        /// <summary> Угол в диапазоне [0, 2π) </summary>
        private static double _NormalizeAngle(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + (2 * Math.PI) : angle;
        }
    }
}
