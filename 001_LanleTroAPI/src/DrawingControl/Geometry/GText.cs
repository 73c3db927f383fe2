namespace LanleTroAPI.DrawingControl.Geometry
{
    using Enums;
    using Interfaces;
    using Relations;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>Геометрия - текст</summary>
    public class GText : BaseGeometry
    {
        /// <summary>
        /// Точка текста
        /// </summary>
        private Point _originPoint;

        // Реквизиты - Text
        /// <summary>Реквизит - Точка текста</summary>
        public static string PropOriginPoint => "Origin point";

        /// <summary>Реквизит - Х точки текста</summary>
        public static string PropOriginPointX => "Origin point X";

        /// <summary>Реквизит - Y точки текста</summary>
        public static string PropOriginPointY => "Origin point Y";

        /// <summary>
        /// Значение текста
        /// </summary>
        private string _text = string.Empty;

        /// <summary>Реквизит - Значение текста</summary>
        public static string PropText => "Text";

        /// <summary>
        /// Вертикальное выравнивание текста
        /// </summary>
        private VerticalTextAlignment _verticalTextAlignment = VerticalTextAlignment.Center;

        /// <summary>Реквизит - Вертикальное выравнивание текста</summary>
        public static string PropVerticalTextAlignment => "Vertical text alignment";
        
        /// <summary>
        /// Горизонтальное выравнивание текста
        /// </summary>
        private HorizontalTextAlignment _horizontalTextAlignment = HorizontalTextAlignment.Center;

        /// <summary>Реквизит - Горизонтальное выравнивание текста</summary>
        public static string PropHorizontalTextAlignment => "Horizontal text alignment";
        
        /// <summary>
        /// Размер шрифта
        /// </summary>
        private double _fontSize = 24;

        /// <summary>Реквизит - Размер шрифта</summary>
        public static string PropFontSize => "Font size";

        /// <summary>
        /// Цвет текста
        /// </summary>
        private Color _textColor = Colors.DarkRed;

        /// <summary>Реквизит - Цвет текста</summary>
        public static string PropTextColor => "Color";

        /// <summary>
        /// Угол поворота текста
        /// </summary>
        private double _rotateAngleDegrees;

        /// <summary>Реквизит - Угол поворота текста</summary>
        public static string PropRotate => "Rotate";
        
        /// <summary>
        /// Смещение по вертикали
        /// </summary>
        private double _verticalOffset;

        /// <summary>Реквизит - Вертикальное смещение</summary>
        public static string PropVerticalOffset => "Vertical offset";
        
        /// <summary>
        /// Смещение по горизонтали
        /// </summary>
        private double _horizontalOffset;

        /// <summary>Реквизит - Горизонтальное смещение</summary>
        public static string PropHorizontalOffset => "Horizontal offset";

        /// <summary>Строковое значение выравнивания - по центру</summary>
        public static string TextAlignmentCenter => "Center";

        /// <summary>Строковое значение выравнивания - слева</summary>
        public static string TextAlignmentLeft => "Left";

        /// <summary>Строковое значение выравнивания - справа</summary>
        public static string TextAlignmentRight => "Right";

        /// <summary>Строковое значение выравнивания - сверху</summary>
        public static string TextAlignmentTop => "Top";

        /// <summary>Строковое значение выравнивания - снизу</summary>
        public static string TextAlignmentBot => "Bot";

        /// <summary>
        /// Стадия инициализации объекта
        /// </summary>
        private TextInitializeState _initializeState = TextInitializeState.SetOriginPoint;

        /// <summary>
        /// Индексы точек захвата для этого объекта.
        /// </summary>
        internal enum GripIndexes : int
        {
            /// <summary>Точка начала</summary> 
            OriginPoint = 1,
        }

        /// <summary>
        /// Конструктор нового объекта.
        /// Ожидается, что пользователь укажет точку текста
        /// </summary>
        internal GText()
        {
            // The parameterless constructor leaves the text uninitialized, so SetPoint must be
            // called with bInit true before IsInitialized turns true.
            _initializeState = TextInitializeState.SetOriginPoint;
        }

        /// <summary>
        /// Дополнительный конструктор нового объекта.
        /// </summary>
        /// <param name="originPoint">Точка текста</param>
        /// <param name="text">Значение текста</param>
        public GText(Point originPoint, string text)
        {
            // This constructor bypasses SetPropertyValue, so the point is not clamped to the
            // drawing, no relation is recorded and no change is raised.
            _originPoint = originPoint;
            _initializeState = TextInitializeState.Initialized;
            _text = text;
        }

        /// <summary>
        /// Индикатор того, объект полностью установлен или нет (например, для линии объект полностью установлен, когда установлены две точки,
        /// а для полилинии - все точки, кроме последней (т.е. когда находится в режиме 'плавающей точки))
        /// </summary>
        public override bool IsInitialized => _initializeState == TextInitializeState.Initialized;
        
        /// <summary>
        /// Возвращает или задает точку начала координат текста
        /// </summary>
        public Point OriginPoint
        {
            get => _originPoint;
            set
            {
                // Assigning an equal point is a no-op; the setter does no clamping and raises no
                // change notification, unlike SetPropertyValue.
                if (value.Equals(_originPoint))
                    return;
                
                _originPoint = value;
            }
        }
        
        /// <summary>
        /// Возвращает или задает значение текста
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(value, _text))
                    return;
                
                _text = value;
            }
        }

        /// <summary>
        /// Возвращает или задает размер шрифта
        /// </summary>
        public double FontSize
        {
            get => _fontSize;
            set
            {
                // Zero or negative sizes are silently ignored and the old size kept, so
                // FormattedText never receives a non-positive size from here.
                if (MathUtils.DEQ(_fontSize, value) || MathUtils.DLE(value, 0))
                {
                    return;
                }

                _fontSize = value;
            }
        }

        /// <summary>
        /// Возвращает или задает значение цвета текста
        /// </summary>
        public Color TextColor
        {
            get => _textColor;
            set
            {
                if (value.Equals(_textColor))
                    return;
                
                _textColor = value;
            }
        }

        /// <summary>
        /// Возвращает или задает угол поворота текста
        /// </summary>
        public double RotateAngleDegrees
        {
            get => _rotateAngleDegrees;
            set
            {
                if (MathUtils.DEQ(value, _rotateAngleDegrees))
                {
                    return;
                }

                // The angle is normalised into [0, 360]; for example -30 becomes 330 and 725
                // becomes 5.
                _rotateAngleDegrees = value;
                _rotateAngleDegrees %= 360;
                // C# % keeps the sign of the dividend, so -30 % 360 is -30 and needs the +360
                // step.
                if (MathUtils.DLT(_rotateAngleDegrees, 0))
                    _rotateAngleDegrees += 360;
                else if (MathUtils.DGT(_rotateAngleDegrees, 360))
                    _rotateAngleDegrees -= 360;
            }
        }

        /// <summary>
        /// Возвращает или задает выравнивание текста по вертикали
        /// </summary>
        public VerticalTextAlignment VerticalTextAlignment
        {
            get => _verticalTextAlignment;
            set
            {
                if (Equals(value, _verticalTextAlignment))
                    return;
                
                _verticalTextAlignment = value;
            }
        }
        
        /// <summary>
        /// Возвращает или задает выравнивание текста по горизонтали
        /// </summary>
        public HorizontalTextAlignment HorizontalTextAlignment
        {
            get => _horizontalTextAlignment;
            set
            {
                if (Equals(value, _horizontalTextAlignment))
                    return;
                
                _horizontalTextAlignment = value;
            }
        }
        
        /// <summary>
        /// Возвращает или задает смещение по вертикали
        /// </summary>
        public double VerticalOffset
        {
            get => _verticalOffset;
            set
            {
                if (MathUtils.DEQ(value, _verticalOffset))
                {
                    return;
                }

                _verticalOffset = value;
            }
        }
        
        /// <summary>
        /// Возвращает или задает смещение по горизонтали
        /// </summary>
        public double HorizontalOffset
        {
            get => _horizontalOffset;
            set
            {
                if (MathUtils.DEQ(value, _horizontalOffset))
                {
                    return;
                }

                _horizontalOffset = value;
            }
        }
        
        /// <summary>
        /// Устанавливает параметры Ограничивающего Прямоугольника (Bounding Box - BB).
        /// </summary>
        /// <param name="botLeftPnt">Положение нижнего левого угла BB</param>
        /// <param name="topRightPnt">Положение верхнего правого угла BB</param>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // The box collapses to the origin point because the rendered text size is only known
            // in Draw, so selection by area is decided by the origin alone.
            botLeftPnt = _originPoint;
            topRightPnt = _originPoint;
        }

        /// <summary>
        /// Устанавливает положение объекта в рисовании.
        /// </summary>
        /// <param name="globalPoint">Положение объекта в мировых координатах</param>
        /// <param name="bInit">True - начальная установка объекта, False - модификация положения существующего объекта в рисовании</param>
        /// <param name="drawingInfo">Информация о рисовании (необходим для проверки на привязку к границам рисунка)</param>
        /// <param name="geomUnderPnt">Объект, на котором указан первый фрагмент объекта (для динамической установки зависимостей)</param>
        /// <returns>False - если объект нельзя было установить в указанное положение (например, pntGlobal == 0 для линии)</returns>
        public override bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            // Once initialized, SetPoint always refuses; later moves go through SetGripPoint,
            // DoDragDrop or Move.
            if (IsInitialized)
                return false;
            // A relation to the geometry under the cursor is only set on the committing click;
            // preview calls with bInit false pass null, which clears any relation.
            IGeometry thisGeom = bInit ? geomUnderPnt : null;
            if (TextInitializeState.SetOriginPoint == _initializeState)
            {
                bool bPropChanged = SetPropertyValue(PropOriginPoint, globalPoint, true, drawingInfo, thisGeom);
                // With bInit false the point only follows the cursor and the state stays
                // SetOriginPoint, so the next call can still place it.
                if (bInit)
                {
                    _initializeState = TextInitializeState.Initialized;
                }
                return bPropChanged;
            }

            return false;
        }

        /// <summary>
        /// Рисует объект.
        /// </summary>
        /// <param name="cs">Текущие координаты рисования (используется для преобразования мировых координат в локальные).</param>
        /// <param name="selectionParameters">Параметры выделения</param>
        /// <param name="dc">Контекст рисования.</param>
        public override void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc)
        {
            if (cs == null) return;
            if (dc == null) return;
            Point localPoint = cs.GetLocalPoint(_originPoint);
            string textValue = _text;
            // An empty text is drawn as a single bar so the element stays visible and has a
            // measurable height for alignment.
            if (string.IsNullOrEmpty(textValue)) textValue = "|";
            Brush br = new SolidColorBrush(_textColor);
            var font = new FontFamily("Arial");
            var typeface = new Typeface(font, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);               
            var formattedTxt = new FormattedText(
                textValue,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                FontSize,
                br);

            Point pt = localPoint;
            // Bottom and Left alignments leave the point unchanged, so the origin then sits at the
            // top-left of the text box as DrawText expects.
            if (VerticalTextAlignment.Center == VerticalTextAlignment)
                pt.Y -= formattedTxt.Height / 2;
            else if (VerticalTextAlignment.Top == VerticalTextAlignment)
                pt.Y -= formattedTxt.Height;
            if (HorizontalTextAlignment.Center == HorizontalTextAlignment)
                pt.X -= formattedTxt.Width / 2;
            else if (HorizontalTextAlignment.Right == HorizontalTextAlignment)
                pt.X -= formattedTxt.Width;

            pt.X += HorizontalOffset;
            // The vertical offset is negated so a positive value moves the text up on screen,
            // where Y grows downward.
            pt.Y += (-1)*VerticalOffset;
            
            // Rotation is about the unaligned local origin, not the shifted draw point, so
            // alignment and offsets turn together with the text around the anchor.
            dc.PushTransform(new RotateTransform(_rotateAngleDegrees, localPoint.X, localPoint.Y));
            dc.DrawText(formattedTxt, pt);
            dc.Pop();
        }
        
        /// <summary>
        /// Получить сведения о точках захвата для текущего объекта.
        /// </summary>
        /// <returns>Словарь, ключ - информация о точке захвата, значение - глобальные координаты точки геометрии</returns>
        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            Dictionary<IGeometryGripPoint, Point> dict = new Dictionary<IGeometryGripPoint, Point>();
            dict.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.OriginPoint), _originPoint);
            return dict;
        }
     
        /// <summary>
        /// Устанавливает положение точки захвата на объекте
        /// </summary>
        /// <param name="gripPntInfo">Сведения о положении на объекте</param>
        /// <param name="gripGlobalPoint">Положение указанной точки</param>
        /// <param name="drawingInfo">Информация о рисовании (необходим для проверки на привязку к границам рисунка)</param>
        /// <param name="geomUnderPnt">Объект, на котором указан первый фрагмент объекта
        ///     (для динамической установки зависимостей)</param>
        /// <returns>True, если реквизиты объекта были настоящими изменены, иначе - False</returns>
        public override bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            if (gripPntInfo == null)
                return false;
            
            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;
            
            if ((int)GripIndexes.OriginPoint == gripPntInfo.GripIndex)
                return SetPropertyValue(PropOriginPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            return false;
        }

        /// <summary>
        /// Определяет положение объекта относительно указанной прямоугольной области (попадает ли он в прямоугольную область или нет).
        /// </summary>
        /// <param name="rectangle">Прямоугольная область в мировых координатах</param>
        /// <returns>Положение объекта</returns>
        public override PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            // Contains is true or false, so only Inside or Outside can be returned here.
            bool bOrgPntInside = rectangle.Contains(_originPoint);
            if (bOrgPntInside) return PlacementInAreaState.Inside;
            else if (!bOrgPntInside) return PlacementInAreaState.Outside;
            else return PlacementInAreaState.PartialOutside;
        }

        /// <summary>
        /// Получить точку на объекте, ближайшую к указанной точке пространства модели в мировых координатах.
        /// </summary>
        /// <param name="globalPnt">Глобальные координаты точки</param>
        /// <returns>Точка на объекте, ближайшая к указанной точке</returns>
        public override Point GetNearestPoint(Point globalPnt)
        {
            return _originPoint;
        }

        /// <summary>
        /// Выполняет drag-and-drop объекта.
        /// </summary>
        /// <param name="dragDropGlobalPoint">Новые глобальные координаты объекта</param>
        /// <param name="drawingInfo">Информация о рисовании (необходим для проверки на привязку к границам рисунка)</param>
        public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo)
        {
            SetPropertyValue(PropOriginPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        /// <summary>
        /// Создает копию текущего объекта
        /// </summary>
        /// <param name="oldToNewGeometryMap">При создании копии объекта заполняет словарь, ключ - исходный объект, значение - копия исходного объекта</param>
        /// <returns>Копия текущего объекта со значениями реквизитов, скопированными из текущего объекта</returns>
        protected override IGeometry _CloneGeometry(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // The constructor copies origin and text; _CopyProperties supplies the rest through
            // the public setters.
            GText geom = new GText(OriginPoint, Text);
            geom._CopyProperties(this);
            // The null-conditional skips recording when no map is given; a second clone of the
            // same source into one map throws on duplicate key.
            oldToNewGeometryMap?.Add(this, geom);
            return geom;
        }
        
        /// <summary>
        /// Копирование реквизитов текущего объекта из указанного объекта
        /// </summary>
        /// <param name="geom">Объект, свойства которого надо скопировать</param>
        protected override void _CopyProperties(BaseGeometry geom)
        {
            base._CopyProperties(geom);
            GText text = geom as GText;
            if (text == null)
                return;

            FontSize = text.FontSize;
            TextColor = text.TextColor;
            RotateAngleDegrees = text.RotateAngleDegrees;
            VerticalTextAlignment = text.VerticalTextAlignment;
            HorizontalTextAlignment = text.HorizontalTextAlignment;
            VerticalOffset = text.VerticalOffset;
            HorizontalOffset = text.HorizontalOffset;
        }

        /// <summary>
        /// Получить список названий реквизитов для отображения данной геометрии в интерфейсе пользователя
        /// </summary>
        /// <returns>Системные названия реквизитов</returns>
        public override List<string> GetDisplayProperties()
        {
            List<string> html = base.GetDisplayProperties();
            if (html == null) html = new List<string>();
            html.Add(PropText);
            html.Add(PropOriginPointX);
            html.Add(PropOriginPointY);
            html.Add(PropFontSize);
            html.Add(PropTextColor);
            html.Add(PropRotate);
            html.Add(PropVerticalTextAlignment);
            html.Add(PropHorizontalTextAlignment);
            html.Add(PropVerticalOffset);
            html.Add(PropHorizontalOffset);

            return html;
        }

        /// <summary>
        /// Список реквизитов для отображения данной геометрии на экране
        /// </summary>
        /// <returns>Системные названия реквизитов</returns>
        public override List<string> GetDisplayGeometryProperties()
        {
            return new List<string>()
            {
                PropOriginPointX,
                PropOriginPointY,
                PropRotate,
            };
        }

        /// <summary>
        /// Значение реквизита заданного имени.
        /// </summary>
        /// <param name="strPropertySystemName">Системное название реквизита</param>
        /// <returns>Значение реквизита объекта (или null/-1/пустая строка, если данного свойства не существует)</returns>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            if (PropOriginPoint == strPropertySystemName)
                return _originPoint;
            if (PropOriginPointX == strPropertySystemName)
                return _originPoint.X;
            if (PropOriginPointY == strPropertySystemName)
                return _originPoint.Y;
            if (PropText == strPropertySystemName)
                return _text;
            if (PropFontSize == strPropertySystemName)
                return _fontSize;
            if (PropTextColor == strPropertySystemName)
                return _textColor;
            if (PropRotate == strPropertySystemName)
                return _rotateAngleDegrees;
            if (PropVerticalTextAlignment == strPropertySystemName)
                return _verticalTextAlignment;
            if (PropHorizontalTextAlignment == strPropertySystemName)
                return _horizontalTextAlignment;
            if (PropVerticalOffset == strPropertySystemName)
                return _verticalOffset;
            if (PropHorizontalOffset == strPropertySystemName)
                return _horizontalOffset;
            return base.GetPropertyValue(strPropertySystemName);
        }

        /// <summary>
        /// Устанавливает значение атрибутивной информации объекта.
        /// </summary>
        /// <param name="strPropertySystemName">Системное название реквизита</param>
        /// <param name="propertyValue">Значение реквизита</param>
        /// <param name="bNotifyPropertyChanged">True - в случае изменения свойства объекта необходимо вызвать 
        /// соответствующую функцию базового класса BaseGeometry.OnPropertyChanged(). False - в противном случае.</param>
        /// <param name="drawingInfo">Информация о рисовании (необходим для проверки на привязку к границам рисунка)</param>
        /// <param name="relatedGeometry">Объект, к которому надо установить (проверить) привязку</param>
        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, IDrawingInfo drawingInfo, IGeometry relatedGeometry)
        {
            // A read-only text only accepts a change to the read-only flag itself.
            if (IsReadOnly && PropReadonly != strPropertySystemName)
                return false;

            if (PropOriginPoint == strPropertySystemName || 
                PropOriginPointX == strPropertySystemName || 
                PropOriginPointY == strPropertySystemName ||
                PropText == strPropertySystemName || 
                PropFontSize == strPropertySystemName || 
                PropTextColor == strPropertySystemName || 
                PropRotate == strPropertySystemName || 
                PropVerticalTextAlignment == strPropertySystemName || 
                PropHorizontalTextAlignment == strPropertySystemName || 
                PropVerticalOffset == strPropertySystemName ||
                PropHorizontalOffset == strPropertySystemName)
            {
                // This always passes true for bUpdateDependencies, so any origin edit through this
                // path replaces the stored relation, clearing it when relatedGeometry is null.
                bool bPropertyChanged = _SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);
                if (bPropertyChanged && bNotifyPropertyChanged)
                {
                    // Для Origin может измениться значение реквизита X и Y
                    if (strPropertySystemName.StartsWith(PropOriginPoint))
                    {
                        // X and Y are derived from the origin point, so a change to any of the
                        // three notifies all three and bound views stay consistent.
                        OnPropertyChanged(PropOriginPoint);
                        OnPropertyChanged(PropOriginPointX);
                        OnPropertyChanged(PropOriginPointY);
                    }
                    else
                    {
                        OnPropertyChanged(strPropertySystemName);
                    }
                }

                return bPropertyChanged;
            }

            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        /// <summary>
        /// Смещение объекта без установки "цепи" зависимостей
        /// </summary>
        /// <param name="moveOffset">Смещение объекта</param>
        /// <param name="drawingInfo">Информация о рисовании (необходим для проверки на привязку к границам рисунка)</param>
        /// <param name="bRemoveDependencies">True - "рубить" цепь зависимостей при смещении объекта (как текущего, так и зависимых от него)</param>
        /// <returns>Значение реквизита было настоящими изменено (то есть объект сместился)</returns>
        public override bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            Point newPoint = OriginPoint + moveOffset;
            // Move sets the field directly and never raises a property-changed notification.
            return _SetProperty(PropOriginPoint, newPoint, drawingInfo, null, bRemoveDependencies);
        }

        /// <summary>
        /// Получить описание, как текущая геометрия относится к указанной точке (принадлежит ли текущей геометрии эта точка).
        /// </summary>
        /// <param name="pointOnGeom">Точка в мировых координатах</param>
        /// <returns>Описание, как текущая геометрия относится к указанной точке</returns>
        public override IGeometryRelation GetRelation(Point pointOnGeom)
        {
            return TextGeomRelation.GetTextGeometryRelation(this, pointOnGeom);
        }

        /// <summary>
        /// Получить точку на текущей геометрии, выбранную на основе анализа полученной информации о зависимости
        /// </summary>
        /// <param name="geomRelation">Описание, как текущая геометрия относится к искомой точке</param>
        /// <param name="pointOnGeom">Точка на текущей геометрии</param>
        /// <returns>Результат выполнения операции</returns>
        public override bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);
            TextGeomRelation grRel = geomRelation as TextGeomRelation;
            if (grRel == null)
                return false;

            return grRel.GetPointOnGeometry(this, out pointOnGeom);
        }

        /// <summary>
        /// Событие устанавливается в действие только если событие происходит на объекте, от которого зависит текущий объект
        /// (например, параметры треугольника связаны с его вершинами и на вершины установлены зависимости).
        /// Корректирует координаты текущего объекта при срабатывании зависимости объекта.
        /// </summary>
        /// <param name="geom">Объект, на котором произошло событие</param>
        public override void OnDependencyFired(IGeometry geom)
        {
            if (geom == null)
                return;

            // Keys are copied to a list because setting the origin below calls _SetRelation, which
            // may change Dependencies during the loop.
            List<int> gripIndexes = Dependencies.Keys.ToList();
            foreach (int nGripIndex in gripIndexes)
            {
                List<IGeometryRelation> listOfGeomRelations = Dependencies[nGripIndex];
                if (listOfGeomRelations == null)
                    continue;
                foreach (IGeometryRelation geomRelation in listOfGeomRelations)
                {
                    if (geomRelation.GeometryGuid != geom.GeometryGuid)
                        continue;

                    Point pnt;
                    if (!geom.GetPointOnGeometry(geomRelation, out pnt))
                    {
                        continue;
                    }

                    string strPropName = string.Empty;
                    if ((int)GripIndexes.OriginPoint == nGripIndex)
                        strPropName = PropOriginPoint;
                    if (string.IsNullOrEmpty(strPropName))
                    {
                        continue;
                    }

                    // The notify flag is false and the related geometry is passed, so the text
                    // stays bound to the shape that fired without raising change events.
                    SetPropertyValue(strPropName, pnt, false, null, geom);
                    
                    // Если привязка реализована, то корректируем угол текста
                    Line line = geom as Line;
                    if (line != null)
                    {
                        Vector lineVector = line.SecondPoint - line.FirstPoint;
                        // Atan2 gives (-π, π]; shifting negatives by 2π yields [0, 2π) before
                        // converting to degrees.
                        double lineAngle = Math.Atan2(lineVector.Y, lineVector.X);
                        if (lineAngle < 0)
                            lineAngle += Math.PI * 2;
                        // The angle is negated because screen Y grows downward; a line going right
                        // and up by 1 unit each gives Atan2 of -45° here and a rotation of 45°.
                        RotateAngleDegrees = -1d * lineAngle * (180d / Math.PI);
                    }
                    Circle circle = geom as Circle;
                    if (circle != null)
                    {
                        Vector pntVector = pnt - circle.CenterPoint;
                        double angle = Math.Atan2(pntVector.Y, pntVector.X);
                        // Subtracting π/2 turns the radius direction into the tangent, so the text
                        // lies along the circle instead of pointing out from its centre.
                        angle -= Math.PI / 2;
                        if (angle < 0)
                            angle += Math.PI * 2;
                        RotateAngleDegrees = -1d * angle * (180d / Math.PI);
                    }
                    Arc arc = geom as Arc;
                    if (arc != null)
                    {
                        Vector pntVector = pnt - arc.CenterPoint;
                        double angle = Math.Atan2(pntVector.Y, pntVector.X);
                        angle -= Math.PI / 2;
                        if (angle < 0)
                            angle += Math.PI * 2;
                        RotateAngleDegrees = -1d * angle * (180d / Math.PI);
                    }
                    Ellipse ell = geom as Ellipse;
                    if (ell != null)
                    {
                        Point focusPnt1, focusPnt2;
                        ell.GetFociPoints(out focusPnt1, out focusPnt2);
                        // With equal radii the foci coincide at the centre, so the circle formula
                        // is used; the bisector below would not define a direction there.
                        if (MathUtils.DEQ(ell.RadiusX, ell.RadiusY))
                        {
                            Vector pntVector = pnt - ell.CenterPoint;
                            double angle = Math.Atan2(pntVector.Y, pntVector.X);
                            angle -= Math.PI / 2;
                            if (angle < 0)
                                angle += Math.PI * 2;
                            RotateAngleDegrees = -1d * angle * (180d / Math.PI);
                        }
                        else
                        {
                            // Биссектриса направлений от фокусов к точке
                            Vector v1 = pnt - focusPnt1;
                            v1.Normalize();
                            Vector v2 = pnt - focusPnt2;
                            v2.Normalize();
                            // The sum of unit vectors from both foci bisects the focal angle,
                            // which is the ellipse normal at that point; subtracting π/2 below
                            // gives the tangent.
                            Vector bisector = v1 + v2;
                            bisector.Normalize();
                            double angle = Math.Atan2(bisector.Y, bisector.X);
                            angle -= Math.PI / 2;
                            if (angle < 0)
                                angle += Math.PI * 2;
                            RotateAngleDegrees = -1d * angle * (180d / Math.PI);
                        }
                    }
                    
                    // Only the first relation matching the fired geometry is applied for each
                    // grip.
                    break;
                }
            }
        }

        /// <summary>
        /// Приватное установка значения реквизита.
        /// </summary>
        /// <param name="strPropertySystemName">Системное название реквизита</param>
        /// <param name="propertyValue">Значение реквизита</param>
        /// <param name="drawingInfo">Информация о рисовании (необходим для проверки на привязку к границам рисунка)</param>
        /// <param name="relatedGeometry">Объект, к которому надо установить (проверить) привязку</param>
        /// <param name="bUpdateDependencies">Корректировать ли зависимости</param>
        private bool _SetProperty(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo, IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            // Origin
            if (PropOriginPoint == strPropertySystemName)
            {
                if (propertyValue is Point)
                {
                    Point pnt = (Point)propertyValue;
                    _originPoint = pnt;
                    // The stored point is clamped to the drawing, so the value read back can
                    // differ from the one given.
                    _originPoint = _GetPointInsideDrawing(_originPoint, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation geomRelation = null;
                        if (relatedGeometry != null && !ReferenceEquals(relatedGeometry, this))
                            geomRelation = relatedGeometry.GetRelation(_originPoint);
                        _SetRelation((int)GripIndexes.OriginPoint, geomRelation, true);
                    }
                    return true;
                }
            }
            // Origin X
            else if (PropOriginPointX == strPropertySystemName)
            {
                try
                {
                    Point pnt = _originPoint;
                    pnt.X = Convert.ToDouble(propertyValue);
                    _originPoint = _GetPointInsideDrawing(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation geomRelation = null;
                        if (relatedGeometry != null && !ReferenceEquals(relatedGeometry, this))
                            geomRelation = relatedGeometry.GetRelation(_originPoint);
                        _SetRelation((int)GripIndexes.OriginPoint, geomRelation, true);
                    }
                    return true;
                }
                catch
                {
                }
            }
            // Origin Y
            else if (PropOriginPointY == strPropertySystemName)
            {
                try
                {
                    Point pnt = _originPoint;
                    pnt.Y = Convert.ToDouble(propertyValue);
                    _originPoint = _GetPointInsideDrawing(pnt, drawingInfo);
                    
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation geomRelation = null;
                        if (relatedGeometry != null && !ReferenceEquals(relatedGeometry, this))
                            geomRelation = relatedGeometry.GetRelation(_originPoint);
                        _SetRelation((int)GripIndexes.OriginPoint, geomRelation, true);
                    }
                    return true;
                }
                catch
                {
                }
            }
            // Text
            else if (PropText == strPropertySystemName)
            {
                string stringValue = string.Empty;
                if (propertyValue != null)
                    stringValue = propertyValue.ToString();

                // Null is stored as an empty string, so Text never returns null when set through
                // this path.
                _text = stringValue;
                return true;
            }
            // Font Size
            else if (PropFontSize == strPropertySystemName)
            {
                try
                {
                    // This returns true even when the setter ignored a non-positive size, so the
                    // caller sees a change that did not happen.
                    FontSize = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                }
            }
            // Text Color
            else if (PropTextColor == strPropertySystemName)
            {
                if (propertyValue is Color)
                {
                    _textColor = (Color)propertyValue;
                    return true;
                }
                if (propertyValue is string)
                {
                    string strText = (string)propertyValue;
                    if (!string.IsNullOrEmpty(strText))
                    {
                        try
                        {
                            // ConvertFromString accepts WPF colour names and hex forms; unparsable
                            // strings throw and fall through to return false.
                            _textColor = (Color)ColorConverter.ConvertFromString(strText);
                            return true;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Rotate
            else if (PropRotate == strPropertySystemName)
            {
                try
                {
                    RotateAngleDegrees = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                }
            }
            // Vertical text alignment
            else if (PropVerticalTextAlignment == strPropertySystemName)
            {
                try
                {
                    if (propertyValue is VerticalTextAlignment)
                    {
                        _verticalTextAlignment = (VerticalTextAlignment)propertyValue;
                        return true;
                    }
                    if (propertyValue is string)
                    {
                        string strText = (string)propertyValue;
                        if (string.IsNullOrEmpty(strText))
                        {
                            return false;
                        }
                        // Strings must match exactly, including case; "Bot" is the only accepted
                        // spelling for bottom.
                        if (TextAlignmentCenter == strText)
                        {
                            _verticalTextAlignment = VerticalTextAlignment.Center;
                            return true;
                        }
                        if (TextAlignmentTop == strText)
                        {
                            _verticalTextAlignment = VerticalTextAlignment.Top;
                            return true;
                        }
                        if (TextAlignmentBot == strText)
                        {
                            _verticalTextAlignment = VerticalTextAlignment.Bottom;
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            // Horizontal text alignment
            else if (PropHorizontalTextAlignment == strPropertySystemName)
            {
                try
                {
                    if (propertyValue is HorizontalTextAlignment)
                    {
                        _horizontalTextAlignment = (HorizontalTextAlignment)propertyValue;
                        return true;
                    }
                    if (propertyValue is string)
                    {
                        string strText = (string)propertyValue;
                        if (string.IsNullOrEmpty(strText))
                        {
                            return false;
                        }
                        if (TextAlignmentCenter == strText)
                        {
                            _horizontalTextAlignment = HorizontalTextAlignment.Center;
                            return true;
                        }
                        if (TextAlignmentLeft == strText)
                        {
                            _horizontalTextAlignment = HorizontalTextAlignment.Left;
                            return true;
                        }
                        if (TextAlignmentRight == strText)
                        {
                            _horizontalTextAlignment = HorizontalTextAlignment.Right;
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            // Vertical offset
            else if (PropVerticalOffset == strPropertySystemName)
            {
                try
                {
                    VerticalOffset = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                }
            }
            // Horizontal offset
            else if (PropHorizontalOffset == strPropertySystemName)
            {
                try
                {
                    HorizontalOffset = Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }
    }
}
