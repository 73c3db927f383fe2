/*
 * Models a circle in a CAD-style drawing whose Y axis points up, holding a centre point, radius
 * and fill colour. It is placed interactively in two committing SetPoint calls: the first sets the
 * centre, and the second gives a point whose distance from the centre becomes the radius. Clicks,
 * grip drags, drag-drop, Move and the string-keyed SetPropertyValue all go through _SetProperty.
 * _SetProperty clamps the circle to the drawing limits through _SetCenterPoint and _SetRadius and
 * passes relations to other geometries under GripIndexes keys. When a related geometry changes,
 * OnDependencyFired re-reads the related point and replays it through SetPropertyValue.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LanleTroAPI.DrawingControl.Enums;
using LanleTroAPI.DrawingControl.Interfaces;
using LanleTroAPI.DrawingControl.Relations;
using System.Windows;
using System.Windows.Media;

namespace LanleTroAPI.DrawingControl.Geometry
{
    public class Circle : ShapeGeometry
    {
        #region Private members

        /// <summary>
        /// Drives the two-click placement in SetPoint, moving from SetCenterPoint to SetRadius to
        /// Initialized. The public constructor jumps straight to Initialized.
        /// </summary>
        private CircleInitializeState m_InitializeState = CircleInitializeState.SetCenterPoint;
        private Point m_CenterPnt = new Point();
        /// <summary>
        /// Starts at 1 so the circle has a usable radius between the first and second placement
        /// clicks.
        /// </summary>
        private double m_Radius = 1;
        /// <summary>
        /// Transparent by default, so Draw fills with an invisible brush until a colour is set.
        /// </summary>
        private Color m_FillColor = Colors.Transparent;

        #endregion

        #region Constructors and initializers

        /// <summary>
        /// Creates an unplaced circle; SetPoint must make two committing calls before IsInitialized
        /// is true.
        /// </summary>
        internal Circle()
        {
            this.Name = "CircleGeometry";
            m_InitializeState = CircleInitializeState.SetCenterPoint;
        }

        public Circle(Point centerPnt, double radius)
        {
            this.Name = "CircleGeometry";
            m_CenterPnt = centerPnt;
            // Goes through _SetRadius with no drawing info, so nothing is clamped. A value that
            // equals the current 1 or fails the MathUtils.DGT check against zero leaves the
            // default radius in place.
            this.Radius = radius;
            m_InitializeState = CircleInitializeState.Initialized;
        }

        #endregion

        #region Public properties (system names)

        /// <summary>
        /// These strings are the keys for GetPropertyValue, SetPropertyValue and change
        /// notifications. PropCenterPoint is also the prefix of the X and Y names, and
        /// SetPropertyValue relies on that with StartsWith.
        /// </summary>
        public static string PropCenterPoint => @"Center point";
        public static string PropCenterPointX => @"Center point X";
        public static string PropCenterPointY => @"Center point Y";
        public static string PropRadius => @"Radius";
        /// <summary>
        /// A key that only writes: _SetProperty accepts a Point and takes its distance from the
        /// centre as the radius. GetPropertyValue does not answer this name and hands it to the
        /// base class.
        /// </summary>
        public static string PropRadiusPoint => @"Radius point";
        public static string PropFillColor => @"Fill color";

        #endregion

        #region Public properties

        public override bool IsInitialized => CircleInitializeState.Initialized == m_InitializeState;

        public Point CenterPoint
        {
            get { return m_CenterPnt; }
            // Assigns directly, without the drawing-limit clamping, relation updates and change
            // notification that SetPropertyValue performs.
            set
            {
                if (value == m_CenterPnt)
                    return;
                m_CenterPnt = value;
            }
        }

        public double Radius
        {
            get { return m_Radius; }
            // Passes null drawing info, so this setter never clamps to the drawing limits and
            // raises no change notification.
            set
            {
                _SetRadius(value, null);
            }
        }

        public double Diameter
        {
            get { return 2d * Radius; }
            set
            {
                _SetRadius(value / 2d, null);
            }
        }

        public double Circumference
        {
            get { return 2d * Math.PI * Radius; }
            set
            {
                // Example: setting 10π gives radius 10π / 2π = 5, subject to the same checks in
                // _SetRadius.
                _SetRadius(value / (2d * Math.PI), null);
            }
        }

        public Color FillColor
        {
            get { return m_FillColor; }
            set { m_FillColor = value; }
        }

        /// <summary>
        /// The edge points follow the Y-up convention, so TopPoint adds the radius to Y and
        /// BotPoint subtracts it. They feed the grips, the bounding box and the placement test.
        /// </summary>
        public Point LeftPoint => new Point(m_CenterPnt.X - m_Radius, m_CenterPnt.Y);

        public Point RightPoint => new Point(m_CenterPnt.X + m_Radius, m_CenterPnt.Y);

        public Point TopPoint => new Point(m_CenterPnt.X, m_CenterPnt.Y + m_Radius);

        public Point BotPoint => new Point(m_CenterPnt.X, m_CenterPnt.Y - m_Radius);

        #endregion

        #region Public methods

        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            // Example: centre (2, 3) and radius 1 give bottom-left (1, 2) and top-right (3, 4).
            botLeftPnt = new Point(LeftPoint.X, BotPoint.Y);
            topRightPnt = new Point(RightPoint.X, TopPoint.Y);
        }

        public override bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            if (IsInitialized)
                //can't set in initialized state
                return false;

            // Only a committing call binds the point to the geometry under it. Non-committing
            // calls pass null, so they set a value without forming a relation.
            IGeometry referenceGeometry = null;
            if (bInit)
                referenceGeometry = geomUnderPnt;

            globalPoint = _GetPointInsideDrawing(globalPoint, drawingInfo);

            if (CircleInitializeState.SetCenterPoint == m_InitializeState)
            {
                bool bRes = SetPropertyValue(PropCenterPoint, globalPoint, true, drawingInfo, referenceGeometry);
                // The state advances only on a committing call, so repeated non-committing calls
                // keep moving the centre. The state advances even when bRes is false.
                if (bInit)
                    m_InitializeState = CircleInitializeState.SetRadius;
                return bRes;
            }
            else if (CircleInitializeState.SetRadius == m_InitializeState)
            {
                // In the second placement step the clicked point gives the radius as its distance
                // from the centre, and keeps the relation to the geometry under it.
                bool bRes = SetPropertyValue(PropRadiusPoint, globalPoint, true, drawingInfo, referenceGeometry);
                if (bInit)
                    m_InitializeState = CircleInitializeState.Initialized;
                return bRes;
            }
            else
                return false;
        }

        /// <summary>
        /// Draw circle
        /// </summary>
        /// <param name="cs">Coordinates: Microsoft coordinate system is used, where OY is directed downwards, while CAD uses OY upwards, so we need to switch it back.</param>
        /// <param name="selectionParameters">The selection and mouse hovering parameters.</param>
        /// <param name="dc">Drawing context.</param>
        public override void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc)
        {
            if (null == cs) return;
            if (null == dc) return;

            //drawing region coordinate system is inversed relatively to the real CAD coordinate system, so we need to inverse coordinates back
            Point locCenterPnt = cs.GetLocalPoint(m_CenterPnt);
            // Only the centre is mapped through GetLocalPoint. The radius is just multiplied by
            // the scale, so flipping the Y axis does not affect it.
            double locR = cs.GetScale() * m_Radius;

            Pen outPen = _GetBorderPen(selectionParameters);

            //get brush
            Brush brush = new SolidColorBrush(m_FillColor);

            //Draw circle
            dc.DrawEllipse(brush, outPen, locCenterPnt, locR, locR);

            //draw hovering
            if (null != selectionParameters &&
                MathUtils.DGT(selectionParameters.MouseHoverDistance, 0))
            {
                // The hover ring is stroked with a transparent pen whose width is the border
                // thickness plus MouseHoverDistance. It shows nothing but covers a wider band
                // around the outline.
                Pen hoverPen = new Pen(new SolidColorBrush(Colors.Transparent), (BorderThickness + selectionParameters.MouseHoverDistance));
                dc.DrawEllipse(null, hoverPen, locCenterPnt, locR, locR);
            }
        }

        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            Dictionary<IGeometryGripPoint, Point> dict = new Dictionary<IGeometryGripPoint, Point>();
            // Each grip pairs a GripIndexes value with this geometry's GUID, and SetGripPoint
            // checks both. RadiusPoint is not offered as a grip.
            dict.Add(new GeometryGripPoint(this.GeometryGuid, (int)GripIndexes.CenterPoint), m_CenterPnt);

            dict.Add(new GeometryGripPoint(this.GeometryGuid, (int)GripIndexes.LeftPoint), this.LeftPoint);
            dict.Add(new GeometryGripPoint(this.GeometryGuid, (int)GripIndexes.RightPoint), this.RightPoint);
            dict.Add(new GeometryGripPoint(this.GeometryGuid, (int)GripIndexes.TopPoint), this.TopPoint);
            dict.Add(new GeometryGripPoint(this.GeometryGuid, (int)GripIndexes.BottomPoint), this.BotPoint);

            return dict;
        }

        public override bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null)
        {
            if (null == gripPntInfo)
                return false;
            if (gripPntInfo.GeometryGuid != this.GeometryGuid)
                return false;

            if ((int)GripIndexes.CenterPoint == gripPntInfo.GripIndex)
            {
                return SetPropertyValue(PropCenterPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }
            else if ((int)GripIndexes.LeftPoint == gripPntInfo.GripIndex ||
                (int)GripIndexes.RightPoint == gripPntInfo.GripIndex ||
                (int)GripIndexes.TopPoint == gripPntInfo.GripIndex ||
                (int)GripIndexes.BottomPoint == gripPntInfo.GripIndex)
            {
                return SetPropertyValue(PropRadiusPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);
            }

            return false;
        }

        /// <summary>
        /// Only the centre and the four edge points are tested, not the whole outline. Example:
        /// centre (0, 0), radius 2 and a rectangle from (-1, -1) to (3, 3) contain the centre,
        /// Right and Top but not Left or Bot, giving PartialOutside.
        /// </summary>
        public override PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            bool isCenterInside = rectangle.Contains(m_CenterPnt);
            bool isLeftInside = rectangle.Contains(this.LeftPoint);
            bool isRightInside = rectangle.Contains(this.RightPoint);
            bool isTopInside = rectangle.Contains(this.TopPoint);
            bool isBottomInside = rectangle.Contains(this.BotPoint);

            if (isCenterInside && isLeftInside && isRightInside && isTopInside && isBottomInside)
                return PlacementInAreaState.Inside;
            else if (!isCenterInside && !isLeftInside && !isRightInside && !isTopInside && !isBottomInside)
                return PlacementInAreaState.Outside;
            else
                return PlacementInAreaState.PartialOutside;
        }

        public override Point GetNearestPoint(Point globalPnt)
        {
            // Projects the query point along the ray from the centre onto the outline. Example:
            // centre (0, 0), radius 2 and query (3, 4) give an offset normalised to (0.6, 0.8), so
            // the result is (1.2, 1.6).
            Vector offset = globalPnt - m_CenterPnt;
            offset.Normalize();
            return m_CenterPnt + m_Radius * offset;
        }

        public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo)
        {
            // The related geometry is null while dependencies are updated, so a null relation is
            // passed for the centre key. The centre is still clamped to the drawing limits.
            this.SetPropertyValue(Circle.PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        #endregion

        #region Public methods from ICloneable

        protected override IGeometry _CloneGeometry(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // The constructor marks the clone Initialized and sets its radius through _SetRadius.
            // The other shared properties and the fill colour come from _CopyProperties.
            Circle geometry = new Circle(this.CenterPoint, this.Radius);
            geometry._CopyProperties(this);

            // Records the original-to-clone pair when a map is given. Dictionary.Add throws if
            // this circle is already a key.
            if (null != oldToNewGeometryMap)
                oldToNewGeometryMap.Add(this, geometry);

            return geometry;
        }

        protected override void _CopyProperties(BaseGeometry geom)
        {
            // Base properties are copied first. A source that is not a Circle stops there, leaving
            // the fill colour unchanged.
            base._CopyProperties(geom);
            Circle circleGeometry = geom as Circle;
            if (null == circleGeometry)
                return;

            this.FillColor = circleGeometry.FillColor;
        }

        #endregion
        #region Public methods from IReadablePropertySource

        public override List<string> GetDisplayProperties()
        {
            // Circle entries are appended after the base list, and a null base list is replaced by
            // an empty one.
            List<string> supProps = base.GetDisplayProperties();
            if (null == supProps)
                supProps = new List<string>();

            supProps.Add(PropCenterPointX);
            supProps.Add(PropCenterPointY);
            supProps.Add(PropRadius);
            supProps.Add(PropFillColor);
            return supProps;
        }

        public override List<string> GetDisplayGeometryProperties()
        {
            // Lists only the geometric values, without the base-class entries or the fill colour.
            return new List<string>() { PropCenterPointX, PropCenterPointY, PropRadius };
        }

        public override object GetPropertyValue(string strPropertySystemName)
        {
            if (PropCenterPoint == strPropertySystemName)
                return m_CenterPnt;
            else if (PropCenterPointX == strPropertySystemName)
                return m_CenterPnt.X;
            else if (PropCenterPointY == strPropertySystemName)
                return m_CenterPnt.Y;
            else if (PropRadius == strPropertySystemName)
                return m_Radius;
            else if (PropFillColor == strPropertySystemName)
                return m_FillColor;
            else
                return base.GetPropertyValue(strPropertySystemName);
        }

        #endregion

        #region Public methods from IUserWritablePropertySource

        public override bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, IDrawingInfo drawingInfo, IGeometry relatedGeometry)
        {
            // A read-only circle refuses every name except the read-only flag itself, which falls
            // through to the base class.
            if (this.IsReadOnly && BaseGeometry.PropReadonly != strPropertySystemName)
                return false;

            if (PropCenterPoint == strPropertySystemName ||
                PropCenterPointX == strPropertySystemName ||
                PropCenterPointY == strPropertySystemName ||
                PropRadius == strPropertySystemName ||
                PropFillColor == strPropertySystemName ||
                PropRadiusPoint == strPropertySystemName)
            {
                bool bRes = _SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);
                if (bRes && bNotifyPropertyChanged)
                {
                    // Example: setting "Center point X" matches the prefix "Center point", so
                    // notifications are raised for the point and for both coordinates.
                    if (strPropertySystemName.StartsWith(PropCenterPoint))
                    {
                        this.OnPropertyChanged(PropCenterPoint);
                        this.OnPropertyChanged(PropCenterPointX);
                        this.OnPropertyChanged(PropCenterPointY);
                    }
                    else
                    {
                        // Radius-point changes are notified under PropRadiusPoint itself, not
                        // under PropRadius.
                        this.OnPropertyChanged(strPropertySystemName);
                    }
                }
                return bRes;
            }

            // Names not handled here, including PropReadonly, are passed to the base class.
            return base.SetPropertyValue(strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        #endregion

        #region Public methods from IMovable

        public override bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            // bRemoveDependencies is passed as bUpdateDependencies with no related geometry. When
            // true, a null centre relation is passed; when false, relations are not touched.
            Point newCenterPnt = this.CenterPoint + moveOffset;
            return _SetProperty(Circle.PropCenterPoint, newCenterPnt, drawingInfo, null, bRemoveDependencies);
        }

        #endregion

        #region Public methods from IJoinable

        public override IGeometryRelation GetRelation(Point pointOnGeom)
        {
            return CircleGeomRelation.GetCircleGeometryRelation(this, pointOnGeom);
        }

        public override bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            // The out value is set to (0, 0) first so it is defined on every false return.
            pointOnGeom = new Point(0, 0);
            if (null == geomRelation)
                return false;
            CircleGeomRelation circleGeomRelation = geomRelation as CircleGeomRelation;
            if (null == circleGeomRelation)
                return false;

            return circleGeomRelation.GetPointOnGeometry(this, out pointOnGeom);
        }

        public override void OnDependencyFired(IGeometry geom)
        {
            if (null == geom)
                return;

            // Keys are copied into a list first because the SetPropertyValue call below reaches
            // _SetRelation. This way the loop does not enumerate the live key collection while
            // relations are being set.
            List<int> keys = Dependencies.Keys.ToList();
            foreach (int key in keys)
            {
                List<IGeometryRelation> relations = Dependencies[key];
                if (null == relations)
                    continue;

                foreach (IGeometryRelation relation in relations)
                {
                    if (null == relation)
                        continue;
                    // Only relations to the geometry that fired are replayed.
                    if (relation.GeometryGuid != geom.GeometryGuid)
                        continue;

                    Point pointOnGeom;
                    if (!geom.GetPointOnGeometry(relation, out pointOnGeom))
                        continue;

                    string propName = string.Empty;
                    if ((int)GripIndexes.CenterPoint == key)
                        propName = PropCenterPoint;
                    else if ((int)GripIndexes.RadiusPoint == key)
                        propName = PropRadiusPoint;

                    if (string.IsNullOrEmpty(propName))
                        continue;

                    // Notification is off, and geom is passed as the related geometry so the
                    // relation is taken again at the new point. break stops after the first
                    // matching relation for this key.
                    this.SetPropertyValue(propName, pointOnGeom, false, null, geom);
                    break;
                }
            }
        }

        #endregion

        #region Getter/setter helpers

        /// <summary> Helper method used to avoid repeating code. </summary>
        private void _SetRadius(double radius, IDrawingInfo drawingInfo)
        {
            // A value is applied only if it differs from the current radius and passes the check
            // against zero. Otherwise nothing changes, yet callers such as _SetProperty still
            // report success.
            if (MathUtils.DNE(radius, m_Radius) &&
                MathUtils.DGT(radius, 0))
            {
                double vradius = radius;

                // With limited drawing info, each edge that fails its check against a non-NaN
                // bound shrinks the radius so that edge lands on the bound; the centre never moves
                // here. Example: centre X 5, left bound X 0 and a requested radius of 8 give
                // vradius 5 − 0 = 5. Later checks start from the value already reduced.
                if (null != drawingInfo && drawingInfo.IsLimited)
                {
                    if (!Double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                        if (MathUtils.DLT((m_CenterPnt.X - vradius), drawingInfo.BotLeftDrawingPoint.X))
                            vradius = m_CenterPnt.X - drawingInfo.BotLeftDrawingPoint.X;
                    if (!Double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                        if (MathUtils.DLT((m_CenterPnt.Y - vradius), drawingInfo.BotLeftDrawingPoint.Y))
                            vradius = m_CenterPnt.Y - drawingInfo.BotLeftDrawingPoint.Y;

                    if (!Double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                        if (MathUtils.DGT((m_CenterPnt.X + vradius), drawingInfo.TopRightDrawingPoint.X))
                            vradius = drawingInfo.TopRightDrawingPoint.X - m_CenterPnt.X;
                    if (!Double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                        if (MathUtils.DGT((m_CenterPnt.Y + vradius), drawingInfo.TopRightDrawingPoint.Y))
                            vradius = drawingInfo.TopRightDrawingPoint.Y - m_CenterPnt.Y;
                }

                // A centre on or beyond a bound makes vradius zero or negative, and in that case
                // the old radius is kept.
                if (MathUtils.DGT(vradius, 0))
                    m_Radius = vradius;
            }
        }

        /// <summary> Helper method used to avoid repeating code. Requires valid coordinates. </summary>
        private void _SetCenterPoint(Point newCenterPnt, IDrawingInfo drawingInfo)
        {
            // Unlike _SetRadius, this keeps the radius and shifts the centre so the circle sits
            // inside the non-NaN bounds. Example: radius 2, left bound X 0 and a requested centre
            // X of 1 give X = 0 + 2 = 2. Point is a struct, so only the local copy changes.
            if (null != drawingInfo && drawingInfo.IsLimited)
            {
                if (!Double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                    if (MathUtils.DLT(newCenterPnt.X - this.Radius, drawingInfo.BotLeftDrawingPoint.X))
                        newCenterPnt.X = drawingInfo.BotLeftDrawingPoint.X + this.Radius;
                if (!Double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                    if (MathUtils.DLT(newCenterPnt.Y - this.Radius, drawingInfo.BotLeftDrawingPoint.Y))
                        newCenterPnt.Y = drawingInfo.BotLeftDrawingPoint.Y + this.Radius;

                // The top-right checks run after the bottom-left ones. If the drawing is narrower
                // than the diameter, the top-right bound decides the final centre.
                if (!Double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                    if (MathUtils.DGT(newCenterPnt.X + this.Radius, drawingInfo.TopRightDrawingPoint.X))
                        newCenterPnt.X = drawingInfo.TopRightDrawingPoint.X - this.Radius;
                if (!Double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                    if (MathUtils.DGT(newCenterPnt.Y + this.Radius, drawingInfo.TopRightDrawingPoint.Y))
                        newCenterPnt.Y = drawingInfo.TopRightDrawingPoint.Y - this.Radius;
            }

            m_CenterPnt = newCenterPnt;
        }

        #endregion

        #region Protected members

        /// <summary>
        /// These values are both grip indexes and keys into Dependencies. RadiusPoint appears only
        /// as a dependency key, since no grip carries it.
        /// </summary>
        internal enum GripIndexes
        {
            CenterPoint = 1,
            LeftPoint = 2,
            RightPoint = 3,
            TopPoint = 4,
            BottomPoint = 5,
            RadiusPoint = 6
        }

        #endregion

        #region Private methods

        /// <summary>
        /// This is opposite to GetPropertyValue and makes every needed check.
        /// </summary>
        /// <returns>true - job done, false - otherwise</returns>
        /// <param name="strPropertySystemName">The system name of property (see GetPropertyValue).</param>
        /// <param name="propertyValue">New property value.</param>
        /// <param name="drawingInfo">Contains information of drawing, in which geometry is used. Can be null.</param>
        /// <param name="relatedGeometry">Geometry, in which this property shall be placed with dependency. Can be null.</param>
        /// <param name="bUpdateDependencies">Update geometry dependencies.</param>
        /// <seealso cref="GetPropertyValue"/>
        private bool _SetProperty(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo, IGeometry relatedGeometry, bool bUpdateDependencies)
        {
            // A value that is not a Point falls through to the final false.
            if (PropCenterPoint == strPropertySystemName)
            {
                if (propertyValue is Point)
                {
                    Point val = (Point)propertyValue;
                    _SetCenterPoint(val, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation relation = null;
                        // The relation is taken at the centre after clamping, not at the requested
                        // point. If relatedGeometry is this circle itself, it is treated as no
                        // geometry and a null relation is passed.
                        if (null != relatedGeometry && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(this.CenterPoint);
                        _SetRelation((int)GripIndexes.CenterPoint, relation, true);
                    }
                    return true;
                }
            }
            else if (PropCenterPointX == strPropertySystemName)
            {
                try
                {
                    Point pnt = m_CenterPnt;
                    pnt.X = Convert.ToDouble(propertyValue);
                    _SetCenterPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation relation = null;
                        if (null != relatedGeometry && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(this.CenterPoint);
                        _SetRelation((int)GripIndexes.CenterPoint, relation, true);
                        _SetRelation((int)GripIndexes.RadiusPoint, null, true);
                    }
                    return true;
                }
                catch
                {
                }
            }
            else if (PropCenterPointY == strPropertySystemName)
            {
                // Same as the X branch, applied to the Y coordinate.
                try
                {
                    Point pnt = m_CenterPnt;
                    pnt.Y = Convert.ToDouble(propertyValue);
                    _SetCenterPoint(pnt, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        IGeometryRelation relation = null;
                        if (null != relatedGeometry && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(this.CenterPoint);
                        _SetRelation((int)GripIndexes.CenterPoint, relation, true);
                        _SetRelation((int)GripIndexes.RadiusPoint, null, true);
                    }
                    return true;
                }
                catch
                {
                }
            }
            else if (PropRadius == strPropertySystemName)
            {
                try
                {
                    // A typed radius is not tied to any point, so the radius-point key receives a
                    // null relation.
                    double radius = Convert.ToDouble(propertyValue);
                    _SetRadius(radius, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        _SetRelation((int)GripIndexes.RadiusPoint, null, true);
                    }
                    return true;
                }
                catch
                {
                }
            }
            else if (PropRadiusPoint == strPropertySystemName)
            {
                if (propertyValue is Point)
                {
                    Point val = (Point)propertyValue;
                    // Example: centre (0, 0) and point (3, 4) give radius 5.
                    double radius = (val - m_CenterPnt).Length;
                    _SetRadius(radius, drawingInfo);
                    if (bUpdateDependencies)
                    {
                        // If clamping shortened the radius, the grip point is pulled back onto the
                        // circle so that the relation is taken at a point that really lies on the
                        // geometry. A point at the centre has no direction and is taken as it is.
                        if (MathUtils.DNE(this.Radius, radius) && MathUtils.DGT(radius, 0))
                        {
                            Vector dirVec = val - m_CenterPnt;
                            dirVec.Normalize();

                            // Example: a requested point (3, 4) with the radius clamped to 4
                            // becomes (2.4, 3.2).
                            val = m_CenterPnt + this.Radius * dirVec;
                        }

                        IGeometryRelation relation = null;
                        if (null != relatedGeometry && relatedGeometry != this)
                            relation = relatedGeometry.GetRelation(val);
                        _SetRelation((int)GripIndexes.RadiusPoint, relation, true);
                    }

                    return true;
                }
            }
            else if (PropFillColor == strPropertySystemName)
            {
                if (propertyValue is Color)
                {
                    m_FillColor = (Color)propertyValue;
                    return true;
                }
                // A string is parsed by ColorConverter, which accepts named colours and hex forms.
                // An empty or unparseable string keeps the old colour and ends in false.
                if (propertyValue is string strClr)
                {
                    if (!string.IsNullOrEmpty(strClr))
                    {
                        try
                        {
                            m_FillColor = (Color)ColorConverter.ConvertFromString(strClr);
                            return true;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Reached for a wrong value type, a failed conversion or a name this method does not
            // handle.
            return false;
        }
        #endregion
    }
}
