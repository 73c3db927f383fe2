/*
 * Gives drawable geometries an outline: border color, thickness and an optional dash pattern, with
 * access by name for the property panel and a pen builder for derived Draw methods. Edits by name
 * go through SetPropertyValue, which checks the read-only flag and writes through
 * _SetPropertyValue. It raises a change event only when the value was accepted, and other names
 * fall through to BaseGeometry. _GetBorderPen combines the stored style with the selection and
 * hover display parameters.
 */
namespace LanleTroAPI.DrawingControl.Geometry
{
    using System.Collections.Generic;
    using System.Windows.Media;

    /// <summary>
    /// Геометрия фигуры с контуром и залитая
    /// </summary>
    public abstract class ShapeGeometry : BaseGeometry, Interfaces.IShapeGeometry
    {
        /// <summary>
        /// Цвет границы
        /// </summary>
        public static string PropBorderColor { get { return "Border color"; } }
        /// <summary>
        /// Толщина границы
        /// </summary>
        public static string PropBorderThickness { get { return "Border thickness"; } }
        /// <summary>
        /// Массив пунктира
        /// </summary>
        public static string PropStrokeDashArr { get { return "Stroke dash array"; } }
        
        /// <summary>
        /// Defaults: black, thickness 2 and no dash array, which _GetBorderPen draws as a solid
        /// line.
        /// </summary>
        private Color _borderColor = System.Windows.Media.Colors.Black;
        private double _borderThickness = 2;
        private DoubleCollection _strokeDashArray;

        /// <summary>
        /// Затычка
        /// </summary>
        protected ShapeGeometry()
        {
            Name = "ShapeGeometry";
        }
        
        /// <summary>
        /// Цвет границы
        /// </summary>
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                if (!value.Equals(_borderColor))
                    _borderColor = value;
            }
        }
        /// <summary>
        /// Толщина границы
        /// </summary>
        public double BorderThickness
        {
            get
            {
                return _borderThickness;
            }
            set
            {
                // Changes within 1e-05 are ignored, e.g. 2 → 2.000001 keeps 2. Setting through
                // this property raises no change notification, unlike the named-property path.
                if (System.Math.Abs(value - _borderThickness) > 1e-05)
                    _borderThickness = value;
            }
        }

        /// <summary>
        /// Массив пунктира
        /// </summary>
        public DoubleCollection StrokeDashArray
        {
            get
            {
                return _strokeDashArray;
            }
            set
            {
                if (!Equals(value, _strokeDashArray))
                    _strokeDashArray = value;
            }
        }

        /// <summary>
        /// Копировать свойства из параметра
        /// </summary>
        /// <param name="geom"></param>
        protected override void _CopyProperties(BaseGeometry geom)
        {
            // Base properties are copied first; a source that is not a ShapeGeometry contributes
            // only those.
            base._CopyProperties(geom);

            ShapeGeometry shapeGeom = geom as ShapeGeometry;
            if (shapeGeom == null)
                return;

            BorderColor = shapeGeom.BorderColor;
            BorderThickness = shapeGeom.BorderThickness;
            StrokeDashArray = shapeGeom.StrokeDashArray;
        }

        /// <summary>
        /// Пути к доступным для отображения свойствам
        /// </summary>
        public override List<string> GetDisplayProperties()
        {
            // Appends the three outline names after the inherited ones; a null base list is
            // replaced by an empty one.
            List<string> laDisplayProperties = base.GetDisplayProperties();
            if (laDisplayProperties == null)
                laDisplayProperties = new List<string>();
            laDisplayProperties.Add(PropBorderColor);
            laDisplayProperties.Add(PropBorderThickness);
            laDisplayProperties.Add(PropStrokeDashArr);
            return laDisplayProperties;
        }
        /// <summary>
        /// Получить значение свойства геометрии
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства геометрии</param>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            
            // Returns the raw field values, so the dash array may be null; other names go to
            // BaseGeometry.
            if (PropBorderColor == strPropertySystemName)
                return _borderColor;
            if (PropBorderThickness == strPropertySystemName)
                return _borderThickness;
            if (PropStrokeDashArr == strPropertySystemName)
                return _strokeDashArray;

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
            // A read-only geometry accepts only a change to the read-only flag.
            if (IsReadOnly && (BaseGeometry.PropReadonly != strPropertySystemName))
                return false;

            if (PropBorderColor == strPropertySystemName
                || PropBorderThickness == strPropertySystemName
                || PropStrokeDashArr == strPropertySystemName)
            {
                bool bSet = _SetPropertyValue(strPropertySystemName, propertyValue, drawingInfo);
                // Only the changed name is announced, and only when the value was accepted.
                if (bSet && bNotifyPropertyChanged)
                    OnPropertyChanged(strPropertySystemName);
                return bSet;
            }
            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        /// <summary>
        /// Карандаш для граници
        /// </summary>
        /// <param name="sdp"></param>
        /// <returns></returns>
        protected Pen _GetBorderPen(Interfaces.ISelectionDisplayParameters sdp)
        {
            Color borderColor = BorderColor;
            double borderThickness = BorderThickness;

            // Without display parameters the stored style is used. With them, selection takes
            // priority over hover, e.g. a shape that is both selected and hovered gets the
            // selected color and thickness.
            if (sdp != null)
            {
                if (IsSelected)
                {
                    borderColor = sdp.SelectedGeometryBorderColor;
                    borderThickness = sdp.SelectedGeometryBorderThickness;
                }
                else if (IsMouseHover)
                {
                    borderColor = sdp.MouseHoverGeometryBorderColor;

                    borderThickness = sdp.MouseHoverGeometryBorderThickness;
                }
            }
            Pen pen = new Pen(new SolidColorBrush(borderColor), borderThickness);
            // A dash array makes the pen dashed with an offset of 0.
            if (StrokeDashArray != null)
            {
                pen.DashStyle = new DashStyle(StrokeDashArray, 0);
            }
            return pen;
        }

        #region Private methods
        /// <summary>
        /// Установить значение свойства геометрии
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства геометрии</param>
        /// <param name="propertyValue">Значение, которое необходимо задать</param>
        /// <param name="drawingInfo">Параметры чертежа</param>
        private bool _SetPropertyValue(string strPropertySystemName, object propertyValue, Interfaces.IDrawingInfo drawingInfo)
        {
            // Accepts either a Color or a non-empty string that ColorConverter understands, such
            // as a color name or a #AARRGGBB value. A parse error is caught, false is returned and
            // the old color is kept. Null and empty strings also give false.
            if (PropBorderColor == strPropertySystemName)
            {
                if (propertyValue is Color)
                {
                    _borderColor = (Color)propertyValue;
                    return true;
                }

                string str = propertyValue as string;
                if (str != null)
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        try
                        {
                            _borderColor = (Color) ColorConverter.ConvertFromString(str);
                            return true;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            else if (PropBorderThickness == strPropertySystemName)
            {
                try
                {
                    _borderThickness = System.Convert.ToDouble(propertyValue);
                    return true;
                }
                catch
                {
                }
            }
            else if (PropStrokeDashArr == strPropertySystemName)
            {
                // A DoubleCollection is stored as given, a string is split and parsed, and any
                // other type returns false.
                if (propertyValue is DoubleCollection)
                {
                    _strokeDashArray = propertyValue as DoubleCollection;
                    return true;
                }

                if (propertyValue is string)
                {
                    try
                    {
                        // Commas and spaces both split, and empty items are skipped, so "4, 2"
                        // gives 4 and 2.
                        string[] split = propertyValue.ToString().Split(new[] { ',', ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                        // double.Parse follows the current culture. One bad item such as "x"
                        // throws, is caught and keeps the previous pattern. A string of only
                        // separators gives an empty collection and still returns true.
                        double[] vals = System.Array.ConvertAll(split, double.Parse);
                        _strokeDashArray = new DoubleCollection(vals);
                        return true;
                    }
                    catch
                    {
                    }
                }
            }
            // Reached for unmatched names, wrong value types and failed conversions.
            return false;
        }
        #endregion
    }
}
