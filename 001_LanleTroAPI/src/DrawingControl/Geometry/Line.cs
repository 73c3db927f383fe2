/*
 * Represents a straight segment between two global points that can be built by clicks, edited
 * through grips or the property panel, moved, drawn and linked to other geometries. Point,
 * coordinate and center edits by name go through SetPropertyValue into _SetProperty. _SetProperty
 * writes the value, passes endpoints through _GetPointInsideDrawing with the drawing info, and
 * records a relation under the matching grip index. The GripIndexes values tie together the grip
 * points, the dependency keys read in OnDependencyFired and the properties those keys update. A
 * line made with the parameterless constructor needs two committed SetPoint calls before
 * IsInitialized turns true.
 */
namespace LanleTroAPI.DrawingControl.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Отрезок
    /// </summary>
    public class Line : ShapeGeometry
    {
        /// <summary>
        /// Drives SetPoint through three stages: SetFirstPoint, then SetSecondPoint, then
        /// Initialized. The public constructor starts at Initialized, so only the internal one goes
        /// through interactive creation.
        /// </summary>
        private Enums.LineInitializeState _initializeState;

        /// <summary>
        /// Both endpoints are kept in global drawing coordinates; Draw converts them to local ones
        /// only while rendering.
        /// </summary>
        private Point _firstPoint;
        private Point _secondPoint;

        /// <summary>
        /// Затычка
        /// </summary>
        internal Line()
        {
            Name = "LineGeometry";
            // Starts the interactive build; both points stay at their default (0,0) until SetPoint
            // writes them.
            _initializeState = Enums.LineInitializeState.SetFirstPoint;
        }
        /// <summary>
        /// Создание линии
        /// </summary>
        /// <param name="firstPoint">Начальная точка</param>
        /// <param name="secondPoint">Конечная точка</param>
        public Line(Point firstPoint, Point secondPoint)
        {
            Name = "LineGeometry";
            _firstPoint = firstPoint;
            _secondPoint = secondPoint;
            // Both ends are given, so SetPoint refuses any further point for this instance.
            _initializeState = Enums.LineInitializeState.Initialized;
        }
#region Свойства геометрии

        /// <summary>
        /// Первая точка
        /// </summary>
        public static string PropFirstPoint { get { return "First point"; } }
        /// <summary>
        /// X первой точки
        /// </summary>
        public static string PropFirstPointX { get { return "First point X"; } }
        /// <summary>
        /// Y первой точки
        /// </summary>
        public static string PropFirstPointY { get { return "First point Y"; } }

        /// <summary>
        /// Вторая точка
        /// </summary>
        public static string PropSecondPoint { get { return "Second point"; } }
        /// <summary>
        /// X второй точки
        /// </summary>
        public static string PropSecondPointX { get { return "Second point X"; } }
        /// <summary>
        /// Y второй точки
        /// </summary>
        public static string PropSecondPointY { get { return "Second point Y"; } }

        /// <summary>
        /// Центральная точка
        /// </summary>
        public static string PropCenterPoint { get { return "Center point"; } }
#endregion

        /// <summary>
        /// Геометрия инициализирована?
        /// </summary>
        public override bool IsInitialized
        {
            get
            {
                return (_initializeState == Enums.LineInitializeState.Initialized);
            }
        }
        /// <summary>
        /// Первая точка
        /// </summary>
        public Point FirstPoint
        {
            get
            {
                return _firstPoint;
            }
            set
            {
                // Point is a struct compared by value, so assigning an equal point changes
                // nothing. This setter writes the field directly and raises no notification, does
                // not pass the point through _GetPointInsideDrawing and records no relation,
                // unlike SetPropertyValue(PropFirstPoint, ...).
                if (!value.Equals(_firstPoint))
                    _firstPoint = value;
            }
        }
        /// <summary>
        /// Вторая точка
        /// </summary>
        public Point SecondPoint
        {
            get
            {
                return _secondPoint;
            }
            set
            {
                // Same as FirstPoint: a direct field write with no notification, point adjustment
                // or relation update.
                if (!value.Equals(_secondPoint))
                    _secondPoint = value;
            }
        }
        /// <summary>
        /// Центральная точка
        /// </summary>
        public Point CenterPoint
        {
            get
            {
                // Midpoint as the first point plus half the difference vector, e.g. (2,4) and
                // (6,8) give (2,4) + (4,4)/2 = (4,6). It is not stored, so it follows the current
                // endpoints.
                return _firstPoint + (_secondPoint - _firstPoint) / 2;
            }
        }

        /// <summary>
        /// Прямоугольник, описанный вокруг геометрии
        /// </summary>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // Each axis takes the smaller and the larger of the two coordinates, so the box does
            // not depend on which end is first; e.g. ends (5,1) and (2,7) give bottom-left (2,1)
            // and top-right (5,7). A horizontal or vertical segment yields a box of zero height or
            // width.
            double dMinX = _firstPoint.X;
            if (MathUtils.DLT(_secondPoint.X, dMinX))
                dMinX = _secondPoint.X;

            double dMaxX = _secondPoint.X;
            if (MathUtils.DGT(_firstPoint.X, dMaxX))
                dMaxX = _firstPoint.X;

            double dMinY = _firstPoint.Y;
            if (MathUtils.DLT(_secondPoint.Y, dMinY))
                dMinY = _secondPoint.Y;

            double dMaxY = _secondPoint.Y;
            if (MathUtils.DGT(_firstPoint.Y, dMaxY))
                dMaxY = _firstPoint.Y;

            botLeftPnt = new Point(dMinX, dMinY);
            topRightPnt = new Point(dMaxX, dMaxY);
        }

        /// <summary>
        /// Изменение представления геометрии на основе добавления очередной точки.
        /// Используется для графического создания геометрии
        /// </summary>
        /// <param name="globalPoint">Точка в глобальных координатах</param>
        /// <param name="bInit">Завершить инициализация геометрии?</param>
        /// <param name="drawingInfo">Параметры чертежа</param>
        /// <param name="geomUnderPnt">Ссылка на геометрию под точкой, на которую ссылается данная геометрия</param>
        /// <returns>True - точка установлена/False - нет</returns>
        public override bool SetPoint(Point globalPoint, bool bInit, Interfaces.IDrawingInfo drawingInfo = null, Interfaces.IGeometry geomUnderPnt = null)
        {
            // Once both points are committed, interactive input is rejected; grip and property
            // edits use other methods.
            if (IsInitialized)
                return false;

            Interfaces.IGeometry laGeom = null;
            // The geometry under the cursor is linked only on a committed click; preview calls
            // pass no related geometry.
            if (bInit)
                laGeom = geomUnderPnt;

            // In the first stage both ends are set to the same point, so the preview starts as a
            // zero-length segment that second-stage calls then stretch.
            if (_initializeState == Enums.LineInitializeState.SetFirstPoint)
            {
                // Первая попытка установить точку, изменяем обе координаты
                bool bSet = SetPropertyValue(PropFirstPoint, globalPoint, true, drawingInfo, laGeom);
                // Short-circuit: if the first point is refused, the second is not touched and
                // false is returned. The second point gets no related geometry here, so only the
                // first end is linked to the object under the cursor.
                bSet = bSet && SetPropertyValue(PropSecondPoint, globalPoint, true, drawingInfo, null);

                // Перевести в режим "установки второй точки" если надо
                if (bInit)
                {
                    // Only a committed click advances the stage; with bInit false the call just
                    // updates the preview and stays in SetFirstPoint.
                    _initializeState = Enums.LineInitializeState.SetSecondPoint;
                }
                return bSet;
            }
            // The second stage moves only the end point, so the first end stays where the first
            // committed click put it. For example, a click at (0,0) followed by previews at (3,4)
            // and (5,5) leaves a line from (0,0) to (5,5).
            if (_initializeState == Enums.LineInitializeState.SetSecondPoint)
            {
                // Вторая попытка -> только вторая точка
                bool bSet = SetPropertyValue(PropSecondPoint, globalPoint, true, drawingInfo, laGeom);

                if (bInit)
                {
                    // From here on the line counts as initialized, and later SetPoint calls return
                    // false.
                    _initializeState = Enums.LineInitializeState.Initialized;
                }
                return bSet;
            }
            return false;
        }

        /// <summary>
        /// Отрисовка геометрии
        /// </summary>
        public override void Draw(Interfaces.ICoordinateSystem cs, 
            Interfaces.ISelectionDisplayParameters selectionParameters,
            DrawingContext dc)
        {
            // Преобразуем в локальную систему координат
            if (cs == null) return;
            // Nothing is drawn without both a coordinate system and a drawing context.
            if (dc == null) return;

            Point pLocFirstPoint = cs.GetLocalPoint(_firstPoint);
            Point pLocSecondPoint = cs.GetLocalPoint(_secondPoint);

            // The pen reflects the selection and hover state through ShapeGeometry._GetBorderPen.
            Pen lpen = _GetBorderPen(selectionParameters);

            dc.DrawLine(lpen, pLocFirstPoint, pLocSecondPoint);
            
            // Прозрачная линия расширяет область наведения мыши на отрезок
            if (selectionParameters != null)
            {
                // The invisible stroke is added only for a positive hover distance. Its width is
                // the border thickness plus that distance, e.g. 2 + 6 gives an 8-unit band along
                // the visible line.
                if (MathUtils.DGT(selectionParameters.MouseHoverDistance, 0))
                {
                    Pen lpen1 = new Pen(new SolidColorBrush(Colors.Transparent), BorderThickness + selectionParameters.MouseHoverDistance);
                    dc.DrawLine(lpen1, pLocFirstPoint, pLocSecondPoint);
                }
            }
        }       

        /// <summary>
        /// Характерные точки геометрии, определяющие геометрию; управляющие точки 
        /// </summary>
        public override Dictionary<Interfaces.IGeometryGripPoint, Point> GetGripPoints()
        {
            // Each key pairs this geometry's GeometryGuid with a GripIndexes value, and
            // SetGripPoint reads both back to route a drag. The middle grip uses the same midpoint
            // formula as CenterPoint. A new dictionary is built on every call.
            Dictionary<Interfaces.IGeometryGripPoint, Point> laDict = new Dictionary<Interfaces.IGeometryGripPoint, Point>
                {
                    {new GeometryGripPoint(GeometryGuid, (int) GripIndexes.FirstPoint), _firstPoint},
                    {new GeometryGripPoint(GeometryGuid, (int) GripIndexes.SecondPoint), _secondPoint},
                    { new GeometryGripPoint(GeometryGuid, (int) GripIndexes.MiddlePoint), _firstPoint + (_secondPoint - _firstPoint)/2}, 
                };
            return laDict;
        }

        /// <summary>
        /// Изменить геометрию в соответствии с установленной точкой
        /// </summary>
        /// <param name="gripPntInfo">ИД точки захвата</param>
        /// <param name="gripGlobalPoint"></param>
        /// <param name="drawingInfo">Параметры чертежа</param>
        /// <param name="geomUnderPnt">Ссылка на геометрию под точкой, на которую ссылается данная геометрия</param>
        /// <returns></returns>
        public override bool SetGripPoint(Interfaces.IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, Interfaces.IDrawingInfo drawingInfo = null, Interfaces.IGeometry geomUnderPnt = null)
        {
            if (gripPntInfo == null)
                return false;

            // Grips produced by another geometry are rejected, so a grip key only edits the line
            // that created it.
            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;

            if (gripPntInfo.GripIndex == (int) GripIndexes.FirstPoint)
            {
                // Dragging an end moves only that end, links it to geomUnderPnt and raises change
                // notifications.
                return SetPropertyValue(PropFirstPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }
            if (gripPntInfo.GripIndex == (int) GripIndexes.SecondPoint)
            {
                return SetPropertyValue(PropSecondPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }
            if (gripPntInfo.GripIndex == (int) GripIndexes.MiddlePoint)
            {
                // Dragging the middle grip shifts the whole segment and keeps its length and
                // direction.
                return SetPropertyValue(PropCenterPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }
            // Any other grip index is ignored.
            return false;
        }

        /// <summary>
        /// These values serve both as grip indexes and as keys in Dependencies, so GetGripPoints,
        /// SetGripPoint, OnDependencyFired and _SetProperty all rely on the same numbers.
        /// </summary>
        internal enum GripIndexes
        {
            FirstPoint = 1,
            SecondPoint = 2,
            MiddlePoint = 3
        }

        /// <summary>
        /// Расположение геометрии относительно заданного прямоугольника
        /// </summary>
        /// <param name="rectangle">Прямоугольник в глобальных координатах</param>
        /// <returns>Состояние</returns>
        public override Enums.PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            // Only the endpoints are tested: both inside gives Inside, neither gives Outside, and
            // exactly one gives PartialOutside. WPF's Rect.Contains counts a point on the edge as
            // inside.
            bool bFirstPtContains = rectangle.Contains(_firstPoint);
            bool bSecondPtContains = rectangle.Contains(_secondPoint);

            if (bFirstPtContains && bSecondPtContains)
                return Enums.PlacementInAreaState.Inside;
            if ((bFirstPtContains == false) && (bSecondPtContains == false))
                return Enums.PlacementInAreaState.Outside;
            return Enums.PlacementInAreaState.PartialOutside;
        }

        /// <summary>
        /// Текущая точка геометрии, ближайшая к заданной
        /// </summary>
        public override Point GetNearestPoint(Point globalPnt)
        {
            // Projects the point onto the segment's direction. A degenerate segment with both ends
            // equal returns the first end, which avoids dividing by a zero length.
            double dLineVecX = _secondPoint.X - _firstPoint.X;
            double dLineVecY = _secondPoint.Y - _firstPoint.Y;
            if (MathUtils.DEQ(dLineVecX, 0) && MathUtils.DEQ(dLineVecY, 0))
                return _firstPoint;

            double dSqLenBase = dLineVecX * dLineVecX + dLineVecY * dLineVecY;
            // dScalar is the projection parameter t along first→second: t = ((P−A)·(B−A)) /
            // |B−A|².
            double dScalar = ((globalPnt.X - _firstPoint.X) * dLineVecX + (globalPnt.Y - _firstPoint.Y) * dLineVecY) / dSqLenBase;

            // A parameter outside 0..1 lies beyond an end, so the result is clamped to that end;
            // e.g. A=(0,0), B=(10,0), P=(−2,5) gives t=−0.2 and returns A.
            if (dScalar < 0)
                return _firstPoint;

            if (dScalar > 1)
                return _secondPoint;

            // Inside the segment, e.g. P=(4,3) with the same A and B gives t=(4·10+3·0)/100=0.4
            // and returns (4,0).
            return new Point(_firstPoint.X + dScalar * dLineVecX, _firstPoint.Y + dScalar * dLineVecY);
        }

        /// <summary>
        /// Сдвиг результата захвата по линии без захвата точек
        /// </summary>
        /// <param name="dragDropGlobalPoint">Точка в глобальных координатах приёма Drag&amp;Drop</param>
        /// <param name="drawingInfo">Параметры чертежа</param>
        public override void DoDragDrop(Point dragDropGlobalPoint, Interfaces.IDrawingInfo drawingInfo)
        {
            // Moves the whole segment through the center property with notifications and no
            // related geometry; the returned success flag is not used.
            SetPropertyValue(PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        /// <summary>
        /// Создание копии геометрии
        /// </summary>
        /// <param name="oldToNewGeometryMap">Словарь со сответствиями для скопированных геометрий</param>
        /// <returns></returns>
        protected override Interfaces.IGeometry _CloneGeometry(ref Dictionary<Interfaces.IGeometry,Interfaces.IGeometry> oldToNewGeometryMap)
        {
            // The public constructor makes the copy initialized, whatever creation stage the
            // source is in.
            Line geom = new Line(FirstPoint, SecondPoint);
            geom._CopyProperties(this);

            // The map lets callers rebuild links between copied geometries; Dictionary.Add throws
            // if this line is already a key.
            if (oldToNewGeometryMap != null)
                oldToNewGeometryMap.Add(this, geom);
            return geom;
        } 

        /// <summary>
        /// Копировать свойства из параметра
        /// </summary>
        /// <param name="geom"></param>
        protected override void _CopyProperties(BaseGeometry geom)
        {
            base._CopyProperties(geom);
        }

        /// <summary>
        /// Пути к доступным для отображения свойствам
        /// </summary>
        public override List<string> GetDisplayProperties()
        {
            // Only the X and Y coordinates are listed; the composite points and the center can be
            // read through GetPropertyValue but are not listed.
            List<string> laDisplayProperties = base.GetDisplayProperties() ??
                                               new List<string>();
            laDisplayProperties.Add(PropFirstPointX);
            laDisplayProperties.Add(PropFirstPointY);
            laDisplayProperties.Add(PropSecondPointX);
            laDisplayProperties.Add(PropSecondPointY);
            return laDisplayProperties;
        }
        /// <summary>
        /// Пути к доступным для отображения свойствам геометрии
        /// </summary>
        public override List<string> GetDisplayGeometryProperties()
        {
            // Unlike GetDisplayProperties, this list holds only the four coordinate names, without
            // inherited ones.
            List<string> laDisplayProperties = new List<string>
                {
                    PropFirstPointX,
                    PropFirstPointY,
                    PropSecondPointX,
                    PropSecondPointY
                };
            return laDisplayProperties;
        }
        /// <summary>
        /// Получить значение свойства геометрии
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства геометрии</param>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            // Names are compared by string value. Points come back boxed as Point and coordinates
            // as double, and the center is computed on the fly. Any other name is passed to the
            // base class.
            if (PropFirstPoint == strPropertySystemName)
                return _firstPoint;
            if (PropFirstPointX == strPropertySystemName)
                return _firstPoint.X;
            if (PropFirstPointY == strPropertySystemName)
                return _firstPoint.Y;
            if (PropSecondPoint == strPropertySystemName)
                return _secondPoint;
            if (PropSecondPointX == strPropertySystemName)
                return _secondPoint.X;
            if (PropSecondPointY == strPropertySystemName)
                return _secondPoint.Y;
            if (PropCenterPoint == strPropertySystemName)
                return _firstPoint + (_secondPoint - _firstPoint) / 2;

            return base.GetPropertyValue(strPropertySystemName);
        }
        /// <summary>
        /// Установить значение свойства геометрии
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства геометрии</param>
        /// <param name="propertyValue">Значение, которое необходимо задать</param>
        /// <param name="bNotifyPropertyChanged">Nотифицировать</param>
        /// <param name="drawingInfo">Параметры чертежа</param>
        /// <param name="relatedGeometry">Ссылка на геометрию, к которой привязан патримайзер, используется для установления зависимостей</param>
        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, Interfaces.IDrawingInfo drawingInfo, Interfaces.IGeometry relatedGeometry)
        {
            // A read-only line rejects every change except one to the read-only flag itself.
            if (IsReadOnly && (BaseGeometry.PropReadonly != strPropertySystemName))
                return false;

            if (PropFirstPoint == strPropertySystemName
                || PropFirstPointX == strPropertySystemName
                || PropFirstPointY == strPropertySystemName
                || PropSecondPoint == strPropertySystemName
                || PropSecondPointX == strPropertySystemName
                || PropSecondPointY == strPropertySystemName
                || PropCenterPoint == strPropertySystemName)
            {
                // The last argument is always true, so edits through this method always update
                // grip relations; Move passes its own flag instead.
                bool bSet = _SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);
                if (bSet && bNotifyPropertyChanged)
                {
                    // Matching is by prefix: "First point X" starts with "First point", so
                    // changing one coordinate raises change events for the point and both of its
                    // coordinates.
                    if (strPropertySystemName.StartsWith(PropFirstPoint))
                    {
                        OnPropertyChanged(PropFirstPoint);
                        OnPropertyChanged(PropFirstPointX);
                        OnPropertyChanged(PropFirstPointY);
                    }
                    else if (strPropertySystemName.StartsWith(PropSecondPoint))
                    {
                        OnPropertyChanged(PropSecondPoint);
                        OnPropertyChanged(PropSecondPointX);
                        OnPropertyChanged(PropSecondPointY);
                    }
                    else if (strPropertySystemName.StartsWith(PropCenterPoint))
                    {
                        // Moving the center changes both ends, so all seven point names are
                        // announced.
                        OnPropertyChanged(PropFirstPoint);
                        OnPropertyChanged(PropFirstPointX);
                        OnPropertyChanged(PropFirstPointY);

                        OnPropertyChanged(PropSecondPoint);
                        OnPropertyChanged(PropSecondPointX);
                        OnPropertyChanged(PropSecondPointY);

                        OnPropertyChanged(PropCenterPoint);
                    }
                    else
                    {
                        OnPropertyChanged(strPropertySystemName);
                    }
                }
                return bSet;
            }
            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        /// <summary>
        /// Сдвигает весь отрезок на заданный вектор.
        /// Если сдвиг выводит концы отрезка за пределы чертежа, вектор сдвига ограничивается.
        /// </summary>
        /// <param name="moveOffset">Градиент перемещения</param>
        /// <param name="drawingInfo">Параметры чертежа</param>
        /// <param name="bRemoveDependencies">Удалить зависимости</param>
        public override bool Move(Vector moveOffset, Interfaces.IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            // A move is expressed as setting a new middle, so it reuses the per-axis limiting in
            // the center branch of _SetProperty; e.g. ends (0,0) and (4,2) with offset (1,1) turn
            // middle (2,1) into (3,2). It calls _SetProperty directly, so no change events are
            // raised.
            Point pMiddle = _firstPoint + (_secondPoint - _firstPoint) / 2;
            Point pNewMiddle = pMiddle + moveOffset;

            // No related geometry is passed, so when the flag is true the middle grip gets a null
            // relation.
            return _SetProperty(PropCenterPoint, pNewMiddle, drawingInfo, null,
                                bRemoveDependencies);
        }

        /// <summary>
        /// Получить такую информацию об отношении геометрии данной геометрии к другим,
        /// чтобы при обновлении другой геометрии можно было перемещать/изменять текущую.
        /// 
        /// Например, для линии отношением может быть точка на линии + внутренняя информация
        /// в данной геометрии, которая позволяет сказать, на какую точку линии указывает
        /// заданная точка. Эта информация может быть использована для последующего построения
        /// касательной окружности к линии через заданную точку на линии, координаты которой
        /// зависят от координат заданной точки, но полностью соответствуют единственной точке линии.
        /// </summary>
        /// <param name="pointOnGeom">Точка на геометрии</param>
        /// <returns>Объект отношения</returns>
        public override Interfaces.IGeometryRelation GetRelation(Point pointOnGeom)
        {
            // Delegates to LineGeomRelation, which records where pointOnGeom lies on this line.
            return Relations.LineGeomRelation.GetLineGeometryRelation(this, pointOnGeom);
        }

        /// <summary>
        /// Получить точку на геометрии из информации об отношении
        /// </summary>
        /// <param name="geomRelation">Геометрия на которую может указывать геометрия данного объекта</param>
        /// <param name="pointOnGeom">Результат только в случае, если геометрии связаны результат - координаты точки на нашей геометрии</param>
        /// <returns></returns>
        public override bool GetPointOnGeometry(Interfaces.IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            // The out value stays (0,0) whenever false is returned before delegating.
            pointOnGeom = new Point(0,0);

            // Only line relations can be resolved here; any other relation type gives false.
            Relations.LineGeomRelation lineGeomRelation = geomRelation as Relations.LineGeomRelation;
            if (lineGeomRelation == null)
                return false;

            return lineGeomRelation.GetPointOnGeometry(this, out pointOnGeom);
        }

        /// <summary>
        /// Срабатывание удалённого события.
        /// </summary>
        /// <param name="geom">Геометрия, создавшая событие</param>
        public override void OnDependencyFired(Interfaces.IGeometry geom)
        {
            // A null source geometry leaves the line unchanged.
            if (geom == null)
                return;

            // Получить список ссылок на патримайзеры из нашей геометрии
            List<int> laEventList = Dependencies.Keys.ToList();

            // The keys are copied into a list first, so the loop does not enumerate the dictionary
            // itself while SetPropertyValue, called inside the loop, updates relations. Each key
            // is a GripIndexes value, and its list holds that grip's relations.
            foreach (int iEvent in laEventList)
            {
                List<Interfaces.IGeometryRelation> gr1 = Dependencies[iEvent];
                if (gr1 == null)
                    continue;

                // Для данного события можно сопоставить геометрию и патримайзер, который её вызвал
                foreach (Interfaces.IGeometryRelation gr in gr1)
                {
                    // Only relations that refer to the geometry that fired the event are used.
                    if (gr.GeometryGuid != geom.GeometryGuid)
                        continue;

                    // Необходимо получить точку на нашей геометрии, 
                    // используя информацию об отношении
                    Point pNew;
                    // The firing geometry converts the stored relation into its current point. If
                    // it cannot, this relation is skipped and the grip keeps its position.
                    if (!geom.GetPointOnGeometry(gr, out pNew))
                        continue;

                    // Определить, что нужно обновить в нашей геометрии
                    string strProp = string.Empty;
                    // Key 1 moves the first end, 2 the second end, and 3 the whole segment through
                    // its center; any other key leaves strProp empty and is skipped.
                    if (iEvent == (int) GripIndexes.FirstPoint)
                        strProp = PropFirstPoint;
                    else if (iEvent == (int)GripIndexes.SecondPoint)
                        strProp = PropSecondPoint;
                    else if (iEvent == (int)GripIndexes.MiddlePoint)
                        strProp = PropCenterPoint;
                        
                    
                    // The update passes geom as the related geometry, so the grip is linked again
                    // to the geometry it follows, at its new position.
                    if (string.IsNullOrEmpty(strProp))
                        continue;
                    
                    // Обновляем. Важно FALSE для ВОЗВРАТА!
                    // В другом случае, будет бесконечный цикл: будут обновляться зависимости,
                    // обновление зависимостей приведёт к обновлению свойств и вызову этого же метода,
                    // но для других геометрий. И 2 вложенный цикл приведёт к обновлению предыдущих геометрий
                    // и опять будет создано событие.
                    SetPropertyValue(strProp, pNew, false, null, geom);

                    // Stops at the first matching relation for this grip. The remaining grip keys
                    // are still processed, so both ends can follow the same geometry.
                    break;
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Установить свойство
        /// </summary>
        /// <param name="strPropertySystemName"></param>
        /// <param name="propertyValue"></param>
        /// <param name="drawingInfo"></param>
        /// <param name="relatedGeometry"></param>
        /// <param name="bUpdateDependencies">Обновить зависимости</param>
        /// <returns></returns>
        private bool _SetProperty(string strPropertySystemName, object propertyValue, Interfaces.IDrawingInfo drawingInfo, Interfaces.IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            // Each branch writes the new value and passes the resulting endpoint through
            // _GetPointInsideDrawing with drawingInfo. When bUpdateDependencies is true, it stores
            // a relation for the matching grip: one obtained from relatedGeometry, or null when
            // there is none. The relation is taken after the point is adjusted, so it describes
            // where the end finally landed.
            if (PropFirstPoint == strPropertySystemName)
            {
                // A full point must be a Point. Any other value skips this branch, runs through
                // the second chain without a match and returns false.
                if (propertyValue is Point)
                {
                    Point pNewPoint = (Point)propertyValue;
                    _firstPoint = pNewPoint;
                    _firstPoint = _GetPointInsideDrawing(_firstPoint, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        Interfaces.IGeometryRelation gr = null;
                        // A line passed as its own related geometry gets a null relation.
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            gr = relatedGeometry.GetRelation(_firstPoint);
                        _SetRelation((int)GripIndexes.FirstPoint, gr, true);
                    }

                    return true;
                }
            }
            else if (PropFirstPointX == strPropertySystemName)
            {
                try
                {
                    Point p = _firstPoint;
                    p.X = Convert.ToDouble(propertyValue);
                    _firstPoint = _GetPointInsideDrawing(p, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        Interfaces.IGeometryRelation gr = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            gr = relatedGeometry.GetRelation(_firstPoint);
                        _SetRelation((int)GripIndexes.FirstPoint, gr, true);
                    }

                    return true;
                }
                catch
                {
                }
            }
            else if (PropFirstPointY == strPropertySystemName)
            {
                // Same rules as the X case, applied to the Y coordinate.
                try
                {
                    Point p = _firstPoint;
                    p.Y = Convert.ToDouble(propertyValue);
                    _firstPoint = _GetPointInsideDrawing(p, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        Interfaces.IGeometryRelation gr = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            gr = relatedGeometry.GetRelation(_firstPoint);
                        _SetRelation((int)GripIndexes.FirstPoint, gr, true);
                    }

                    return true;
                }
                catch
                {
                }
            }
            // This is a separate if rather than else-if, so a first-point name whose branch did
            // not return also reaches this chain, matches nothing and ends at return false.
            if (PropSecondPoint == strPropertySystemName)
            {
                // Mirrors the first-point branch for the end point, under grip index SecondPoint.
                if (propertyValue is Point)
                {
                    Point pNewPoint = (Point)propertyValue;
                    _secondPoint = pNewPoint;
                    _secondPoint = _GetPointInsideDrawing(_secondPoint, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        Interfaces.IGeometryRelation gr = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            gr = relatedGeometry.GetRelation(_secondPoint);
                        _SetRelation((int)GripIndexes.SecondPoint, gr, true);
                    }

                    return true;
                }
            }
            else if (PropSecondPointX == strPropertySystemName)
            {
                // Same conversion rules as the first point's X.
                try
                {
                    Point p = _secondPoint;
                    p.X = Convert.ToDouble(propertyValue);
                    _secondPoint = _GetPointInsideDrawing(p, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        Interfaces.IGeometryRelation gr = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            gr = relatedGeometry.GetRelation(_secondPoint);
                        _SetRelation((int)GripIndexes.SecondPoint, gr, true);
                    }

                    return true;
                }
                catch
                {
                }
            }
            else if (PropSecondPointY == strPropertySystemName)
            {
                try
                {
                    Point p = _secondPoint;
                    p.Y = Convert.ToDouble(propertyValue);
                    _secondPoint = _GetPointInsideDrawing(p, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        Interfaces.IGeometryRelation gr = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            gr = relatedGeometry.GetRelation(_secondPoint);
                        _SetRelation((int)GripIndexes.SecondPoint, gr, true);
                    }

                    return true;
                }
                catch
                {
                }
            }
            else if (PropCenterPoint == strPropertySystemName)
            {
                // The whole segment shifts by the difference between the requested midpoint and
                // the current one, which keeps its length.
                if (propertyValue is Point)
                {
                    Point pNewMiddle = (Point)propertyValue;
                    Point pMiddle = _firstPoint + (_secondPoint - _firstPoint) / 2;

                    Vector vOffset = pNewMiddle - pMiddle;

                    // With a limited drawing, each axis is checked against the bounds that are not
                    // NaN. For each bound both ends are tested, and the offset is reduced so the
                    // offending end lands exactly on it. Example: left bound 0, ends at x=2 and
                    // x=10, offset −5: 2−5=−3 passes 0, so the offset becomes −2 and the ends move
                    // to 0 and 8.
                    if ((drawingInfo != null) && drawingInfo.IsLimited)
                    {
                        if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                        {
                            if (MathUtils.DLT(_firstPoint.X + vOffset.X, drawingInfo.BotLeftDrawingPoint.X))
                                vOffset.X = drawingInfo.BotLeftDrawingPoint.X - _firstPoint.X;

                            if (MathUtils.DLT(_secondPoint.X + vOffset.X, drawingInfo.BotLeftDrawingPoint.X))
                                vOffset.X = drawingInfo.BotLeftDrawingPoint.X - _secondPoint.X;
                        }
                        if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                        {
                            if (MathUtils.DLT(_firstPoint.Y + vOffset.Y, drawingInfo.BotLeftDrawingPoint.Y))
                                vOffset.Y = drawingInfo.BotLeftDrawingPoint.Y - _firstPoint.Y;

                            if (MathUtils.DLT(_secondPoint.Y + vOffset.Y, drawingInfo.BotLeftDrawingPoint.Y))
                                vOffset.Y = drawingInfo.BotLeftDrawingPoint.Y - _secondPoint.Y;
                        }
                        // Upper bounds are applied after lower ones on each axis, so when both
                        // trigger on the same axis, the upper bound sets the final offset.
                        if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                        {
                            if (MathUtils.DGT(_firstPoint.X + vOffset.X, drawingInfo.TopRightDrawingPoint.X))
                                vOffset.X = drawingInfo.TopRightDrawingPoint.X - _firstPoint.X;

                            if (MathUtils.DGT(_secondPoint.X + vOffset.X, drawingInfo.TopRightDrawingPoint.X))
                                vOffset.X = drawingInfo.TopRightDrawingPoint.X - _secondPoint.X;
                        }
                        if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                        {
                            if (MathUtils.DGT(_firstPoint.Y + vOffset.Y, drawingInfo.TopRightDrawingPoint.Y))
                                vOffset.Y = drawingInfo.TopRightDrawingPoint.Y - _firstPoint.Y;

                            if (MathUtils.DGT(_secondPoint.Y + vOffset.Y, drawingInfo.TopRightDrawingPoint.Y))
                                vOffset.Y = drawingInfo.TopRightDrawingPoint.Y - _secondPoint.Y;
                        }
                    }


                    // Both ends move by the same limited vector; this branch does not pass them
                    // through _GetPointInsideDrawing.
                    _firstPoint += vOffset;
                    _secondPoint += vOffset;

                    if (bUpdateDependencies)
                    {
                        Interfaces.IGeometryRelation gr = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            gr = relatedGeometry.GetRelation(CenterPoint);
                        // The middle relation is taken at the midpoint after the move.
                        _SetRelation((int)GripIndexes.MiddlePoint, gr, true);

                        // При перемещении отрезка целиком связи его концов сбрасываются
                        _SetRelation((int) GripIndexes.FirstPoint, null, true);
                        _SetRelation((int) GripIndexes.SecondPoint, null, true);
                    }
                    return true;
                }
            }
            // Reached for unknown names, wrong value types and failed conversions.
            return false;
        } 
        #endregion
    }
}
