using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LanleTroAPI.DrawingControl.Enums;
using LanleTroAPI.DrawingControl.Interfaces;
using LanleTroAPI.DrawingControl.Relations;

namespace LanleTroAPI.DrawingControl.Geometry
{
    /// <summary> Эллипс </summary>
    public class Ellipse : ShapeGeometry
    {
        /// <summary>
        /// Grip indexes double as dependency keys: CenterPoint, RadiusX and RadiusY key relations
        /// in _SetRelation and OnDependencyFired, while Left/Right/Top/Bottom are only handed out
        /// as grips, so renumbering breaks stored relations.
        /// </summary>
        internal enum GripIndexes
        {
            /// <summary> Средняя точка эллипса </summary>
            CenterPoint = 1,
            /// <summary> Левая точка эллипса </summary>
            LeftPoint = 2,
            /// <summary> Правая точка эллипса </summary>
            RightPoint = 3,
            /// <summary> Верхняя точка эллипса </summary>
            TopPoint = 4,
            /// <summary> Нижняя точка эллипса </summary>
            BottomPoint = 5,
            /// <summary> Точка радиуса по оси x эллипса </summary>
            RadiusX = 6,
            /// <summary> Точка радиуса по оси y эллипса </summary>
            RadiusY = 7
        }

        /// <summary>
        /// Drives the placement sequence in SetPoint: center, then radius X, then radius Y, then
        /// initialized; once initialized SetPoint refuses further points.
        /// </summary>
        private EllipseInitializeState m_InitializeState;
        private Point m_CenterPnt;
        /// <summary>
        /// Radii start at 1.0 rather than 0 because the radius setters reject values not greater
        /// than zero, so a zero radius can never be stored.
        /// </summary>
        private double m_RadiusX = 1.0;
        private double m_RadiusY = 1.0;
        private Color m_FillColor = Colors.Transparent;

        /// <summary> Создание нового экземпляра геометрии </summary>
        /// <remarks> Делаем internal чтобы гарантировать создать геометрию через класс Drawing</remarks>
        internal Ellipse()
        {
            Name = @"EllipseGeometry";
            // A shape made this way waits for interactive placement; its first SetPoint call sets
            // the center.
            m_InitializeState = EllipseInitializeState.SetCenterPoint;
        }

        /// <summary> Создание нового экземпляра геометрии </summary>
        /// <remarks> Стоит делать internal чтобы гарантировать создать геометрию через класс Drawing</remarks>
        public Ellipse(Point centerPnt, double radiusX, double radiusY)
        {
            Name = @"EllipseGeometry";
            m_CenterPnt = centerPnt;
            // Goes through the property setter, so a radius of zero or less is ignored and the
            // default 1.0 stays.
            RadiusX = radiusX;
            RadiusY = radiusY;
            // Marked initialized up front, so SetPoint on this instance always returns false.
            m_InitializeState = EllipseInitializeState.Initialized;
        }

        /// <summary> Property system name </summary>
        public static string PropCenterPoint => @"Center point";

        /// <summary> Property system name </summary>
        public static string PropCenterPointX => @"Center point X";

        /// <summary> Property system name </summary>
        public static string PropCenterPointY => @"Center point Y";

        /// <summary> Property system name </summary>
        public static string PropRadiusX => @"Radius X";

        /// <summary> Property system name </summary>
        public static string PropRadiusXPoint => @"Radius X point";

        /// <summary> Property system name </summary>
        public static string PropRadiusY => @"Radius Y";

        /// <summary> Property system name </summary>
        public static string PropRadiusYPoint => @"Radius Y point";

        /// <summary> Property system name </summary>
        public static string PropFillColor => @"Fill color";

        /// <summary> Проверка - объект создан? </summary>
        public override bool IsInitialized => m_InitializeState == EllipseInitializeState.Initialized;

        /// <summary> Средняя точка эллипса </summary>
        /// <remarks> Редактируемое свойство (местная система координат)</remarks>
        public Point CenterPoint
        {
            get => m_CenterPnt;
            set
            {
                // Assigns directly, bypassing drawing limits, relations and change notification;
                // use SetPropertyValue for edits that must respect those.
                if (!value.Equals(m_CenterPnt))
                    m_CenterPnt = value;
            }
        }

        /// <summary> Радиус по оси x эллипса </summary>
        /// <remarks> Редактируемое свойство (местная система координат)</remarks>
        public double RadiusX
        {
            get => m_RadiusX;
            // Passes no drawing info, so the value is checked for being positive but is not
            // clamped to the drawing limits.
            set => _SetRadiusX(value, null);
        }

        /// <summary> Радиус по оси y эллипса </summary>
        /// <remarks> Редактируемое свойство (местная система координат)</remarks>
        public double RadiusY
        {
            get => m_RadiusY;
            set => _SetRadiusY(value, null);
        }

        /// <summary> Цвет заливки </summary>
        public Color FillColor
        {
            get => m_FillColor;
            set => m_FillColor = value;
        }

        /// <summary> Получение левой точки на эллипсе(местная система координат) </summary>
        public Point LeftPoint => new Point(m_CenterPnt.X - m_RadiusX, m_CenterPnt.Y);

        /// <summary> Получение правой точки на эллипсе(местная система координат) </summary>
        public Point RightPoint => new Point(m_CenterPnt.X + m_RadiusX, m_CenterPnt.Y);

        /// <summary> Получение верхней точки на эллипсе(местная система координат) </summary>
        public Point TopPoint => new Point(m_CenterPnt.X, m_CenterPnt.Y + m_RadiusY);

        /// <summary> Получение нижней точки на эллипсе(местная система координат) </summary>
        public Point BotPoint => new Point(m_CenterPnt.X, m_CenterPnt.Y - m_RadiusY);

        /// <summary> Получение ограничивающего прямоугольника объекта(местная система координат) </summary>
        /// <param name="botLeftPnt"> Левая нижняя точка ограничивающего прямоугольника объекта </param>
        /// <param name="topRightPnt"> Правая верхняя точка ограничивающего прямоугольника объекта </param>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // Built from the axis end points, which for an unrotated ellipse give the exact box,
            // e.g. centre (5,5), radii 3 and 2 give (2,3)-(8,7).
            botLeftPnt = new Point(LeftPoint.X, BotPoint.Y);
            topRightPnt = new Point(RightPoint.X, TopPoint.Y);
        }

        /// <summary> Установка одного из узлов объекта </summary>
        /// <param name="globalPoint">В мировой системе координат </param>
        /// <param name="bInit">Является ли этот вызов частью метода инициализации? </param>
        /// <param name="drawingInfo">Информация о чертеже. Для ограничения координат объекта областью чертежа</param>
        /// <param name="geomUnderPnt">Геометрия, точка которой под курсором во время взаимодействия с пользователем</param>
        public override bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            // Placement only; a fully built ellipse is edited through grips or properties instead.
            if (IsInitialized)
                return false;
            // Clamp the clicked point to the drawing area before any stage uses it.
            globalPoint = _GetPointInsideDrawing(globalPoint, drawingInfo);
            if (m_InitializeState == EllipseInitializeState.SetCenterPoint)
            {
                bool b = SetPropertyValue(PropCenterPoint, globalPoint, true, drawingInfo, geomUnderPnt);
                if (bInit)
                    m_InitializeState = EllipseInitializeState.SetRadiusX;
                return b;
            }

            if (m_InitializeState == EllipseInitializeState.SetRadiusX)
            {
                bool b = SetPropertyValue(PropRadiusXPoint, globalPoint, true, drawingInfo, geomUnderPnt);
                // While choosing radius X the Y radius follows the same point, so the preview is a
                // circle until the second radius is picked; the && skips it if the X update
                // failed.
                b = b && SetPropertyValue(PropRadiusYPoint, globalPoint, true, drawingInfo, null);
                if (bInit)
                    m_InitializeState = EllipseInitializeState.SetRadiusY;
                return b;
            }

            if (m_InitializeState == EllipseInitializeState.SetRadiusY)
            {
                bool b = SetPropertyValue(PropRadiusYPoint, globalPoint, true, drawingInfo, geomUnderPnt);
                if (bInit)
                    m_InitializeState = EllipseInitializeState.Initialized;
                return b;
            }

            // Unreachable for known states; kept as a safe default.
            return false;
        }

        /// <summary> Отрисовка объекта </summary>
        /// <param name="cs">Местная система координат</param>
        /// <param name="selectionParameters">Параметры выделения объекта</param>
        /// <param name="dc">DrawingContext для отрисовки</param>
        public override void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc)
        {
            if (cs == null)
                return;
            if (dc == null)
                return;
            // Преобразуем точку в локальную(из мировых)
            Point locCenterPnt = cs.GetLocalPoint(m_CenterPnt);

            // Radii are scaled by the coordinate system scale only; the centre goes through
            // GetLocalPoint, so the two must stay consistent if the transform changes.
            double locRadiusX = cs.GetScale() * m_RadiusX;
            double locRadiusY = cs.GetScale() * m_RadiusY;
            Pen borderPen = _GetBorderPen(selectionParameters);
            // A new brush per draw call; a transparent fill still lets the fill area take part in
            // WPF hit testing.
            Brush fillBrush = new SolidColorBrush(m_FillColor);
            dc.DrawEllipse(fillBrush, borderPen, locCenterPnt, locRadiusX, locRadiusY);
            // Preselection
            if (selectionParameters != null && MathUtils.DGT(selectionParameters.MouseHoverDistance, 0))
            {
                // Invisible wide pen widens the hit area around the border by the hover distance
                // so the cursor can preselect the ellipse near its outline.
                Pen p = new Pen(new SolidColorBrush(Colors.Transparent), BorderThickness + selectionParameters.MouseHoverDistance);
                dc.DrawEllipse(null, p, locCenterPnt, locRadiusX, locRadiusY);
            }
        }

        /// <summary> Получить словарь узлов вершин </summary>
        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            // RadiusX and RadiusY indexes are not grips; they exist only as relation keys.
            Dictionary<IGeometryGripPoint, Point> dict = new Dictionary<IGeometryGripPoint, Point>();
            // Центральная точка
            dict.Add(
                new GeometryGripPoint(GeometryGuid, (int) GripIndexes.CenterPoint),
                m_CenterPnt);
            // X точки
            dict.Add(
                new GeometryGripPoint(GeometryGuid, (int) GripIndexes.LeftPoint),
                LeftPoint);
            dict.Add(
                new GeometryGripPoint(GeometryGuid, (int) GripIndexes.RightPoint),
                RightPoint);
            // Y точки
            dict.Add(
                new GeometryGripPoint(GeometryGuid, (int) GripIndexes.TopPoint),
                TopPoint);
            dict.Add(
                new GeometryGripPoint(GeometryGuid, (int) GripIndexes.BottomPoint),
                BotPoint);
            return dict;
        }

        /// <summary> Обработка изменения точки узла </summary>
        /// <remarks> Для изменения точки/точек объекта мышью. Вызывается для изменения только одной точки за 1 вызов</remarks>
        /// <param name="gripPntInfo">Информация о точке узла</param>
        /// <param name="gripGlobalPoint">В мировой системе координат</param>
        /// <param name="drawingInfo">Информация о чертеже. Для ограничения координат объекта областью чертежа</param>
        /// <param name="geomUnderPnt">Геометрия, точка которой под курсором во время взаимодействия с пользователем</param>
        public override bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            if (gripPntInfo == null)
                return false;
            // Проверяем - точка обрабатываемого объекта или точка другого объекта?
            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;
            // Grip indexes here must match those handed out by GetGripPoints.
            if (gripPntInfo.GripIndex == (int) GripIndexes.CenterPoint)
            {
                return SetPropertyValue(PropCenterPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }

            // Both side grips map to the X radius point: the radius becomes the distance from
            // centre to the dragged point, so either side gives the same result.
            if (gripPntInfo.GripIndex == (int) GripIndexes.LeftPoint || gripPntInfo.GripIndex == (int) GripIndexes.RightPoint)
            {
                return SetPropertyValue(PropRadiusXPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }

            if (gripPntInfo.GripIndex == (int) GripIndexes.TopPoint || gripPntInfo.GripIndex == (int) GripIndexes.BottomPoint)
            {
                return SetPropertyValue(PropRadiusYPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }

            return false;
        }

        /// <summary> Получить состояние расположения объекта в области(мировая система координат) </summary>
        /// <param name="rectangle">Ограничивающий прямоугольник в мировой системе координат</param>
        public override PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            // Only the centre and four axis points are tested, not the whole curve, so the result
            // is an approximation for partial overlap.
            bool bCent = rectangle.Contains(m_CenterPnt);
            bool bLeftPnt = rectangle.Contains(LeftPoint);
            bool bRightPnt = rectangle.Contains(RightPoint);
            bool bTopPnt = rectangle.Contains(TopPoint);
            bool bBotPnt = rectangle.Contains(BotPoint);
            // Non-short-circuit & is harmless here since all flags are already computed.
            if (bCent & bLeftPnt & bRightPnt & bTopPnt & bBotPnt)
                return PlacementInAreaState.Inside;
            if (!bCent && !bLeftPnt && !bRightPnt && !bTopPnt && !bBotPnt)
                return PlacementInAreaState.Outside;
            return PlacementInAreaState.PartialOutside;
        }

        /// <summary> Получить ближайшую к указанной глобальной точке расположения курсора на объекте </summary>
        /// <remarks> В мировой системе координат</remarks>
        /// <param name="globalPnt">Расположение курсора в мировой системе координат</param>
        public override Point GetNearestPoint(Point globalPnt)
        {
            // Newton iteration on the parametric angle; 10 steps usually converge well before the
            // limit.
            int iterationCount = 10;
            var a = m_RadiusX;
            var b = m_RadiusY;

            const double limit = 0.1;

            var direction = new
            {
                x = globalPnt.X - m_CenterPnt.X,
                y = globalPnt.Y - m_CenterPnt.Y
            };

            // Stop tolerance in angle units: a 0.1 distance step divided by the larger radius,
            // e.g. radii 10 and 5 give 0.01 rad.
            var small = limit / (a > b ? a : b);

            // Starting guess is the angle of the cursor direction after scaling by the radii,
            // which is close to the answer for points near the curve.
            var angleDifference = Math.Atan2(a * direction.y, b * direction.x);

            for (var i = 0; i < iterationCount; ++i)
            {
                var cosTheta = Math.Cos(angleDifference);
                var sinTheta = Math.Sin(angleDifference);

                // A is proportional to the derivative of the squared distance from the cursor to
                // the point at the current angle; B is its derivative, so A/B is a Newton step.
                var A = ((a * a) - (b * b)) * cosTheta * sinTheta - direction.x * a * sinTheta + direction.y * b * cosTheta;
                var B = ((a * a) - (b * b)) * (cosTheta * cosTheta - sinTheta * sinTheta) - direction.x * a * cosTheta - direction.y * b * sinTheta;

                // If B is zero the step becomes infinite or NaN and the result point will not be
                // finite.
                var theta2 = A / B;
                angleDifference -= theta2;

                if (MathUtils.DLT(Math.Abs(theta2), small))
                    break;
            }

            // The result always lies on the ellipse, even if the iteration did not reach the
            // tolerance.
            return new Point(m_CenterPnt.X + a * Math.Cos(angleDifference), m_CenterPnt.Y + b * Math.Sin(angleDifference));
        }

        /// <summary> Перемещение объекта ухватом мыши. Перетаскиванипе (drag-and-drop) </summary>
        /// <param name="dragDropGlobalPoint">В мировой системе координат</param>
        /// <param name="drawingInfo">Информация об области чертежа</param>
        public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo)
        {
            // The drop point becomes the new centre, clamped to the drawing limits; notification
            // fires and relations are recomputed with no related geometry.
            SetPropertyValue(PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        /// <summary> Создание копии геометрии </summary>
        protected override IGeometry _CloneGeometry(
            ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // Constructor path yields an initialized copy with the same centre and radii.
            Ellipse ellipse = new Ellipse(CenterPoint, RadiusX, RadiusY);
            ellipse._CopyProperties(this);
            if (oldToNewGeometryMap != null)
                oldToNewGeometryMap.Add(this, ellipse);
            return ellipse;
        }

        /// <summary> Копировать общие свойства другого экземпляра геометрии в текущую геометрию.  </summary>
        /// <remarks> Без копирования свойств: GeometryGuid, DictParameters, Dependencies и DependencyOf </remarks>
        /// <param name="geom">Экземпляр геометрии с которой копируются свойства</param>
        protected override void _CopyProperties(BaseGeometry geom)
        {
            base._CopyProperties(geom);
            // Base properties are always copied; fill colour only when the source is an ellipse
            // too.
            if (!(geom is Ellipse ellipseGeom))
                return;
            // Копируем все свойства, которые есть
            FillColor = ellipseGeom.FillColor;
        }

        /// <summary> Получить список имен свойств, которые должны отображаться в AutoCAD Properties Panel </summary>
        public override List<string> GetDisplayProperties()
        {
            List<string> list = base.GetDisplayProperties();
            if (list == null)
                list = new List<string>();
            // Appended after the base list, so base properties show first.
            list.Add(PropCenterPointX);
            list.Add(PropCenterPointY);
            list.Add(PropRadiusX);
            list.Add(PropRadiusY);
            list.Add(PropFillColor);
            return list;
        }

        /// <summary> Получить список имен свойств, которые должны отображаться в AutoCAD Properties Panel (только вычисляемые/геометрические) </summary>
        public override List<string> GetDisplayGeometryProperties()
        {
            return new List<string>
            {
                PropCenterPointX, PropCenterPointY, PropRadiusX, PropRadiusY
            };
        }

        /// <summary> Получить значение свойства(для отображения в AutoCAD Properties Panel) </summary>
        /// <param name="strPropertySystemName">System name свойства</param>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            // Чтобы правильно работало должна быть обработка и set и get
            if (strPropertySystemName == PropCenterPoint)
                return m_CenterPnt;
            if (strPropertySystemName == PropCenterPointX)
                return m_CenterPnt.X;
            if (strPropertySystemName == PropCenterPointY)
                return m_CenterPnt.Y;
            if (strPropertySystemName == PropRadiusX)
                return m_RadiusX;
            if (strPropertySystemName == PropRadiusY)
                return m_RadiusY;
            if (strPropertySystemName == PropFillColor)
                return m_FillColor;
            return base.GetPropertyValue(strPropertySystemName);
        }

        /// <summary> Задать значение свойства </summary>
        /// <param name="strPropertySystemName">System name свойства</param>
        /// <param name="propertyValue">Значение свойства(боксированное простое значение или структура, для очень сложных
        /// значений возможно использование коллекций)</param>
        /// <param name="bNotifyPropertyChanged">Вызывать ли событие PropertyChanged при удачном изменении свойства</param>
        /// <param name="drawingInfo">Информация о чертеже. Для ограничения координат объекта областью чертежа</param>
        /// <param name="relatedGeometry">(Необязательно) Любая геометрия, связанная со свойством объекта. GetRelation</param>
        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, IDrawingInfo drawingInfo, IGeometry relatedGeometry)
        {
            // A read-only shape accepts only a change to its read-only flag itself.
            if (IsReadOnly && PropReadonly != strPropertySystemName)
                return false;
            // Чтобы правильно работало должна быть обработка и set и get
            if (PropCenterPoint == strPropertySystemName ||
                PropCenterPointX == strPropertySystemName ||
                PropCenterPointY == strPropertySystemName ||
                PropRadiusX == strPropertySystemName ||
                PropRadiusXPoint == strPropertySystemName ||
                PropRadiusY == strPropertySystemName ||
                PropRadiusYPoint == strPropertySystemName ||
                PropFillColor == strPropertySystemName)
            {
                // Success means the value was accepted, not that it changed; a clamped or rejected
                // radius still returns true.
                bool b = _SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);
                if (b && bNotifyPropertyChanged)
                {
                    // Prefix check groups Center point, Center point X and Center point Y, so any
                    // of them notifies all three because each changes the centre.
                    if (strPropertySystemName.StartsWith(PropCenterPoint))
                    {
                        OnPropertyChanged(PropCenterPoint);
                        OnPropertyChanged(PropCenterPointX);
                        OnPropertyChanged(PropCenterPointY);
                    }
                    else
                    {
                        // Setting the radius X point raises a change for Radius X point, not
                        // Radius X.
                        OnPropertyChanged(strPropertySystemName);
                    }
                }
                return b;
            }

            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        /// <summary> Переместить объект на указанный отступ </summary>
        /// <param name="moveOffset">Смещение объекта (местная система координат)</param>
        /// <param name="drawingInfo">Информация о чертеже. Для ограничения координат объекта областью чертежа</param>
        /// <param name="bRemoveDependencies">Удалить ли зависимости - параметр SetPropertyValue bUpdateDependencies.
        /// При создании копии объекта связи между объектом и внешней геометрией удалены не будут. При перемещении объекта связи должны быть восстановлены</param>
        public override bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            Point newCentPnt = CenterPoint + moveOffset;
            // Goes straight to _SetProperty, so no change notification fires; moving with relation
            // update clears the centre relation since no related geometry is given.
            return _SetProperty(PropCenterPoint, newCentPnt, drawingInfo, null, bRemoveDependencies);
        }

        /// <summary> Получить взаимосвязь точки и объекта </summary>
        /// <remarks> Метод для связи одного объекта с другим. Точка не сохраняется - она используется только для возможности
        /// вычислений. Точка должна быть расчитана или проверена как принадлежащая геометрии! Вызов метода без проверки
        /// принадлежности точки объекту может полностью исказить данные!</remarks>
        /// <param name="pointOnGeom">Точка на геометрии</param>
        public override IGeometryRelation GetRelation(Point pointOnGeom)
        {
            // The point must already lie on this ellipse, for example from GetNearestPoint.
            return EllipseGeomRelation.GetEllipseGeometryRelation(this, pointOnGeom);
        }

        /// <summary> Получить точку на объекте </summary>
        /// <param name="geomRelation">Взаимосвязь точки и объекта</param>
        /// <param name="pointOnGeom">Точка на геометрии - результирующая вычисленная точка</param>
        public override bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            // Out value is set before the checks so callers get a defined point on failure.
            pointOnGeom = new Point(0, 0);
            if (geomRelation == null)
                return false;
            if (!(geomRelation is EllipseGeomRelation ellipseGeomRelation))
                return false;
            return ellipseGeomRelation.GetPointOnGeometry(this, out pointOnGeom);
        }
        /// <summary> Получить 2 точки фокуса эллипса </summary>
        /// <param name="f1">Фокус 1</param>
        /// <param name="f2">Фокус 2</param>
        public void GetFociPoints(out Point f1, out Point f2)
        {
            // Focal distance is sqrt(|a^2 - b^2|), e.g. radii 5 and 3 give 4; the foci lie on the
            // longer axis.
            double A = Math.Sqrt(Math.Abs(RadiusX * RadiusX - RadiusY * RadiusY));
            // Equal radii make a circle, whose two foci coincide at the centre.
            if (MathUtils.DEQ(RadiusX, RadiusY))
            {
                f1 = CenterPoint;
                f2 = CenterPoint;
                return;
            }

            if (MathUtils.DGT(RadiusX, RadiusY))
            {
                f1 = CenterPoint;
                f1.X -= A;
                f2 = CenterPoint;
                f2.X += A;
                return;
            }

            f1 = CenterPoint;
            f1.Y -= A;
            f2 = CenterPoint;
            f2.Y += A;
        }

        #region ============================Private methods============================

        /// <summary> Изменение свойства - одна точка на объекте либо геометрический параметр
        /// Все точки нужно предварительно преобразовать в мировые для выполнения вычислений</summary>
        private void _SetRadiusX(double radius, IDrawingInfo drawingInfo)
        {
            
            // Zero, negative and unchanged radii are ignored silently; NaN also fails the
            // comparison.
            if (MathUtils.DGT(radius, 0) && MathUtils.DNE(radius, m_RadiusX))
            {
                double locRadius = radius;
                // Limit region
                if (drawingInfo != null && drawingInfo.IsLimited)
                {
                    if (!Double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                    {
                        // Shrinks the radius so the left edge meets the limit, e.g. centre X 2,
                        // limit 0, radius 5 becomes 2.
                        if (MathUtils.DLT(m_CenterPnt.X - locRadius, drawingInfo.BotLeftDrawingPoint.X))
                            locRadius = m_CenterPnt.X - drawingInfo.BotLeftDrawingPoint.X;
                    }

                    if (!Double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                    {
                        if (MathUtils.DGT(m_CenterPnt.X + locRadius, drawingInfo.TopRightDrawingPoint.X))
                            locRadius = drawingInfo.TopRightDrawingPoint.X - m_CenterPnt.X;
                    }
                }
                // Устанавливаем значение
                if (MathUtils.DGT(locRadius, 0))
                    m_RadiusX = locRadius;
            }
        }

        /// <summary> Изменение свойства - одна точка на объекте либо геометрический параметр
        /// Все точки нужно предварительно преобразовать в мировые для выполнения вычислений</summary>
        private void _SetRadiusY(double radius, IDrawingInfo drawingInfo)
        {
            if (MathUtils.DGT(radius, 0) && MathUtils.DNE(radius, m_RadiusY))
            {
                double locRadius = radius;
                // Limit region
                if (drawingInfo != null && drawingInfo.IsLimited)
                {
                    if (!Double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                    {
                        if (MathUtils.DLT(m_CenterPnt.Y - locRadius, drawingInfo.BotLeftDrawingPoint.Y))
                            locRadius = m_CenterPnt.Y - drawingInfo.BotLeftDrawingPoint.Y;
                    }

                    if (!Double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                    {
                        if (MathUtils.DGT(m_CenterPnt.Y + locRadius, drawingInfo.TopRightDrawingPoint.Y))
                            locRadius = drawingInfo.TopRightDrawingPoint.Y - m_CenterPnt.Y;
                    }
                }
                // Устанавливаем значение
                if (MathUtils.DGT(locRadius, 0))
                    m_RadiusY = locRadius;
            }
        }

        /// <summary> Изменение свойства - одна точка на объекте либо геометрический параметр
        /// Все точки нужно предварительно преобразовать в мировые для выполнения вычислений</summary>
        private void _SetCenterPoint(Point newCenterPnt, IDrawingInfo drawingInfo)
        {
            // Устанавливаем точку с учетом размеров чертежа
            if (drawingInfo != null && drawingInfo.IsLimited)
            {
                if (!Double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                {
                    // Shifts the centre rather than shrinking the radius, so the whole ellipse
                    // stays inside; a box smaller than the ellipse ends up pinned to the top-right
                    // limit.
                    if (MathUtils.DLT(newCenterPnt.X - RadiusX, drawingInfo.BotLeftDrawingPoint.X))
                        newCenterPnt.X = drawingInfo.BotLeftDrawingPoint.X + RadiusX;
                }

                if (!Double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                {
                    if (MathUtils.DLT(newCenterPnt.Y - RadiusY, drawingInfo.BotLeftDrawingPoint.Y))
                        newCenterPnt.Y = drawingInfo.BotLeftDrawingPoint.Y + RadiusY;
                }

                if (!Double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                {
                    if (MathUtils.DGT(newCenterPnt.X + RadiusX, drawingInfo.TopRightDrawingPoint.X))
                        newCenterPnt.X = drawingInfo.TopRightDrawingPoint.X - RadiusX;
                }

                if (!Double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                {
                    if (MathUtils.DGT(newCenterPnt.Y + RadiusY, drawingInfo.TopRightDrawingPoint.Y))
                        newCenterPnt.Y = drawingInfo.TopRightDrawingPoint.Y - RadiusY;
                }
            }
            // Установка значения
            m_CenterPnt = newCenterPnt;
        }

        /// <summary> Изменение свойства - одна точка на объекте либо геометрический параметр
        /// Все точки нужно предварительно преобразовать в мировые для выполнения вычислений</summary>
        /// <param name="strPropertySystemName">Системное имя свойства</param>
        /// <param name="propertyValue">Значение которое должно быть установлено</param>
        /// <param name="drawingInfo">Информация о чертеже (для проверки всех переданных в него значений - гарантируют корректность всех значений при сохранении)</param>
        /// <param name="relatedGeometry">(Необязательно) Любая геометрия, связанная со свойством объекта. GetRelation</param>
        /// <param name="bUpdateDependencies">
        /// True - для точек на геометрии. Установить новую точку на объекте – т.е. обновить зависимую точку.
        /// Т.е. если свойство предназначено связывания объектов и если это свойство связанной точки - то для связанных объектов будет вызван данный метод для автоматического обновления связанной точки. Но если связанные точки обновлены не будут - не страшно - т.к. данный объект всегда может найти точку на связанной с ним геометрии - т.к. сохраняется ссылка на объект/в IDrawingInfo есть ссылка на _LoadedObjId, в котором хранятся координаты геометрии, которую можно найти по Guid-у. Т. е. задача этого параметра - лишь уменьшить сложность и затраты на поиск точки
        /// </param>
        private bool _SetProperty(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo, IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            // CenterPoint
            if (PropCenterPoint == strPropertySystemName)
            {
                if (propertyValue is Point point)
                {
                    Point locPnt = point;
                    _SetCenterPoint(locPnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation relation = null;
                        // Self-relations are not stored; passing null clears any relation for this
                        // grip.
                        if (relatedGeometry != null && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(CenterPoint);
                        _SetRelation((int)GripIndexes.CenterPoint, relation, true);
                    }
                    return true;
                }
            }
            // PropCenterPointX
            else if (PropCenterPointX == strPropertySystemName)
            {
                try
                {
                    Point locCenterPnt = m_CenterPnt;
                    // Non-numeric input throws here and is swallowed, returning false with the
                    // centre unchanged.
                    locCenterPnt.X = Convert.ToDouble(propertyValue);
                    _SetCenterPoint(locCenterPnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation relation = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(CenterPoint);
                        _SetRelation((int)GripIndexes.CenterPoint, relation, true);
                    }
                    return true;
                }
                catch
                {
                    // ignored
                }
            }
            // PropCenterPointY
            else if (PropCenterPointY == strPropertySystemName)
            {
                try
                {
                    Point locCenterPnt = m_CenterPnt;
                    locCenterPnt.Y = Convert.ToDouble(propertyValue);
                    _SetCenterPoint(locCenterPnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation relation = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(CenterPoint);
                        _SetRelation((int)GripIndexes.CenterPoint, relation, true);
                    }
                    return true;
                }
                catch
                {
                    // ignored
                }
            }
            // PropRadiusX
            else if (PropRadiusX == strPropertySystemName)
            {
                try
                {
                    double dv = Convert.ToDouble(propertyValue);
                    _SetRadiusX(dv, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        // Для вычисляемого параметра здесь задаем null зависимость чтобы не вызывался никакой метод исправления точки
                        _SetRelation((int)GripIndexes.RadiusX, null, true);
                    }
                    return true;
                }
                catch
                {
                    // ignored
                }
            }
            // PropRadiusXPoint
            else if (PropRadiusXPoint == strPropertySystemName)
            {
                if (propertyValue is Point point)
                {
                    Point locPnt = point;
                    // The radius is the straight distance to the point in any direction, not only
                    // along X.
                    double measuredLength = (locPnt - m_CenterPnt).Length;
                    _SetRadiusX(measuredLength, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        // When clamping changed the radius, the related point is pulled back onto
                        // the real radius along the same direction before the relation is taken.
                        // A point at the centre has no direction and is taken as it is.
                        if (MathUtils.DNE(RadiusX, measuredLength) && MathUtils.DGT(measuredLength, 0))
                        {
                            Vector v = locPnt - m_CenterPnt;
                            v.Normalize();
                            locPnt = m_CenterPnt + RadiusX * v;
                        }

                        IGeometryRelation relation = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(locPnt);
                        _SetRelation((int)GripIndexes.RadiusX, relation, true);
                    }
                    return true;
                }
            }
            // PropRadiusY
            else if (PropRadiusY == strPropertySystemName)
            {
                try
                {
                    double dv = Convert.ToDouble(propertyValue);
                    _SetRadiusY(dv, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        // Для вычисляемого параметра здесь задаем null зависимость чтобы не вызывался никакой метод исправления точки
                        _SetRelation((int)GripIndexes.RadiusY, null, true);
                    }
                    return true;
                }
                catch
                {
                    // ignored
                }
            }
            // PropRadiusYPoint
            else if (PropRadiusYPoint == strPropertySystemName)
            {
                if (propertyValue is Point point)
                {
                    Point locPnt = point;
                    double measuredLength = (locPnt - m_CenterPnt).Length;
                    _SetRadiusY(measuredLength, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        if (MathUtils.DNE(RadiusY, measuredLength) && MathUtils.DGT(measuredLength, 0))
                        {
                            Vector v = locPnt - m_CenterPnt;
                            v.Normalize();
                            locPnt = m_CenterPnt + RadiusY* v;
                        }

                        IGeometryRelation relation = null;
                        if (relatedGeometry != null && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(locPnt);
                        _SetRelation((int)GripIndexes.RadiusY, relation, true);
                    }
                    return true;
                }
            }
            // FillColor
            else if (PropFillColor == strPropertySystemName)
            {
                if (propertyValue is Color color)
                {
                    m_FillColor = color;
                    return true;
                }
                if (propertyValue is String strColor)
                {
                    if (!string.IsNullOrEmpty(strColor))
                    {
                        try
                        {
                            // Accepts any string ColorConverter knows, such as named colours or
                            // hex; invalid strings return false.
                            m_FillColor = (Color)ColorConverter.ConvertFromString(strColor);
                            return true;
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }
            return false;
        }

        /// <summary> Обработка события OnDependencyFired (для связанных объектов) </summary>
        /// <param name="geom">Изменившиеся геометрия</param>
        public override void OnDependencyFired(IGeometry geom)
        {
            if (geom == null)
                return;
            // Keys are copied first because SetPropertyValue below can update Dependencies during
            // the loop.
            List<int> li = new List<int>(Dependencies.Keys);
            foreach (int i in li)
            {
                List<IGeometryRelation> iGeometryRelations = Dependencies[i];
                if (iGeometryRelations == null)
                    continue;
                foreach (IGeometryRelation iGeometryRelation in iGeometryRelations)
                {
                    if (iGeometryRelation.GeometryGuid != geom.GeometryGuid)
                        continue;
                    // Skips relations whose point can no longer be found on the changed shape.
                    if (!geom.GetPointOnGeometry(iGeometryRelation, out Point pnt))
                        continue;
                    // Setup new point
                    string propertyName = string.Empty;
                    if (i == (int)GripIndexes.CenterPoint)
                        propertyName = PropCenterPoint;
                    else if (i == (int)GripIndexes.RadiusX)
                        propertyName = PropRadiusXPoint;
                    else if (i == (int)GripIndexes.RadiusY)
                        propertyName = PropRadiusYPoint;

                    if (string.IsNullOrEmpty(propertyName))
                        continue;
                    // No notification and no drawing limits here; the related geometry is passed
                    // so the relation is rebuilt for the new point.
                    SetPropertyValue(propertyName, pnt, false, null, geom);
                    // Only the first matching relation per grip is applied.
                    break;
                }
            }
        }

        #endregion

    }
}
