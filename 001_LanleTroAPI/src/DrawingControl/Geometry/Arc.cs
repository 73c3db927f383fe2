/*
 * Models a circular arc that is fixed by three points: the first point is where the arc starts,
 * the second is a point it passes through, and the third is where it ends. SetPoint builds the arc
 * click by click. Afterwards, property, grip and drag edits go through SetPropertyValue into
 * _SetProperty, and Move calls _SetProperty directly; _SetProperty then calls the setter for the
 * affected point. Center, radius, sweep, extreme points and bounding box are recomputed from the
 * three stored points on every request by _CalculateRadiusAndCenter and _CalcStartEndPnt, and
 * nothing is cached. Once the arc is initialized and the drawing is limited, the point setters
 * keep the arc inside the drawing borders in one of three ways: by moving an end onto the circle,
 * by refusing a change, or by shifting the center. Collinear or coincident points give no circle,
 * so drawing falls back to a straight line and the derived values read as zero.
 */
namespace LanleTroAPI.DrawingControl.Geometry
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using Enums;
    using Interfaces;
    using Relations;

    /// <summary>
    /// Дуга
    /// </summary>
    public class Arc : ShapeGeometry
    {
        /// <summary>
        /// "First point"
        /// </summary>
        public static string PropFirstPoint = "First point";

        /// <summary>
        /// "First point X"
        /// </summary>
        public static string PropFirstPointX = "First point X";

        /// <summary>
        /// "First point Y"
        /// </summary>
        public static string PropFirstPointY = "First point Y";


        /// <summary>
        /// "Second point"
        /// </summary>
        public static string PropSecondPoint = "Second point";

        /// <summary>
        /// "Second point X"
        /// </summary>
        public static string PropSecondPointX = "Second point X";

        /// <summary>
        /// "Second point Y"
        /// </summary>
        public static string PropSecondPointY = "Second point Y";

      
        /// <summary>
        /// "Third point"
        /// </summary>
        public static string PropThirdPoint = "Third point";

        /// <summary>
        /// "Third point X"
        /// </summary>
        public static string PropThirdPointX = "Third point X";

        /// <summary>
        /// "Third point Y"
        /// </summary>
        public static string PropThirdPointY = "Third point Y";


        /// <summary>
        /// "Center point"
        /// </summary>
        public static string PropCenterPoint = "Center point";

        /// <summary>
        /// Grip numbers used by GetGripPoints and SetGripPoint, and also as the Dependencies keys
        /// that OnDependencyFired reads and _SetProperty writes through _SetRelation. A grip index
        /// or dependency key outside 1 to 4 matches no branch, so it is refused or ignored.
        /// </summary>
        internal enum GripIndexes
        {
            /// <summary>
            /// 1
            /// </summary>
            FirstPoint = 1,

            /// <summary>
            /// 2
            /// </summary>
            SecondPoint = 2,

            /// <summary>
            /// 3
            /// </summary>
            ThirdPoint = 3,

            /// <summary>
            /// 4
            /// </summary>
            CenterPoint = 4
        }

        /// <summary>
        /// Tags for the four drawing borders. _GetCheckBordersList orders them for the clamping
        /// loops in _SetFirstPoint and _SetThirdPoint. The loops compare the tags only for
        /// identity, so their numeric values play no part.
        /// </summary>
        private enum eCheckBorder
        {
            eLeft = 1,

            eTop,

            eRight,

            eBot
        }
        
        /// <summary>
        /// Step of the click-by-click build driven by SetPoint. IsInitialized is true only in the
        /// Initialized step. The point setters check drawing borders only when it is true, and Draw
        /// tries a real arc from SetThirdPoint on.
        /// </summary>
        private ArcInitializeState m_InitializeState = ArcInitializeState.SetFirstPoint;

        /// <summary>
        /// Start of the arc. Draw begins the ArcSegment here, and GetNearestPoint treats it as one
        /// end.
        /// </summary>
        private Point m_FirstPnt = new Point();

        /// <summary>
        /// A point the arc passes through. It decides the circle and the direction the arc turns,
        /// but it is never an end of the drawn arc.
        /// </summary>
        private Point m_SecondPnt = new Point();

        /// <summary>
        /// End of the arc, where the ArcSegment stops and where GetNearestPoint finds the other
        /// end.
        /// </summary>
        private Point m_ThirdPnt = new Point();

        #region Constructors

        /// <summary>
        /// All three points stay at (0,0) here, so CenterPoint, Radius and the four extreme points
        /// return zero until real points are set.
        /// </summary>
        internal Arc()
        {
            // при создании пустого экземпляра с целью последующей десериализации
            Name = "ArcGeometry";
            m_InitializeState = ArcInitializeState.SetFirstPoint;
        }

        /// <summary>
        /// Создание экземпляра дуги по трем точкам
        /// </summary>
        public Arc(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Name = "ArcGeometry";
            m_FirstPnt = firstPnt;
            m_SecondPnt = secondPnt;
            m_ThirdPnt = thirdPnt;
            // Points given up front mark the arc finished at once. SetPoint then refuses further
            // clicks, and later point edits are checked against the drawing borders. Collinear
            // points are accepted here and are simply drawn as a line from first to second.
            m_InitializeState = ArcInitializeState.Initialized;
        }

        #endregion

        /// <summary>
        /// Becomes true after a successful third click with bInit set, or straight from the
        /// three-point constructor.
        /// </summary>
        public override bool IsInitialized
        {
            get
            {
                return (ArcInitializeState.Initialized == m_InitializeState);
            }
        }

        public Point FirstPoint
        {
            get
            {
                return m_FirstPnt;
            }

            // Writes the field directly, bypassing _SetProperty. There is no border check, no
            // relation update and no change notification, and the same holds for SecondPoint and
            // ThirdPoint.
            set
            {
                if (value != m_FirstPnt)
                    m_FirstPnt = value;
            }
        }

        public Point SecondPoint
        {
            get
            {
                return m_SecondPnt;
            }

            // Same direct write as FirstPoint. Changing the middle point moves the whole circle,
            // and with it the center and every extreme point.
            set
            {
                if (value != m_SecondPnt)
                    m_SecondPnt = value;
            }
        }

        public Point ThirdPoint
        {
            get
            {
                return m_ThirdPnt;
            }

            // Same direct write as FirstPoint, for the end of the arc.
            set
            {
                if (value != m_ThirdPnt)
                    m_ThirdPnt = value;
            }
        }

        /// <summary>
        /// Recomputed from the three points on every read. For collinear or coincident points the
        /// result is (0,0). Move adds its offset to that value, but _SetProperty then also fails to
        /// find a circle, so nothing moves.
        /// </summary>
        public Point CenterPoint
        {
            get
            {
                double dRadius;
                Point centerPnt;

                if (_CalculateRadiusAndCenter(m_FirstPnt, m_SecondPnt, m_ThirdPnt, out centerPnt, out dRadius))
                    return centerPnt;

                return new Point(0, 0);
            }
        }

        /// <summary>
        /// Distance from the computed center to the first point, and 0 when there is no circle.
        /// Example: (5,0), (3,4), (0,5) lie on the circle with center (0,0), so the radius is 5.
        /// </summary>
        public double Radius
        {
            get
            {
                double dRadius;
                Point centerPnt;

                if (_CalculateRadiusAndCenter(m_FirstPnt, m_SecondPnt, m_ThirdPnt, out centerPnt, out dRadius))
                    return dRadius;

                return 0;
            }
        }

        /// <summary>
        /// Leftmost point actually on the arc, not on the full circle, and (0,0) when there is no
        /// circle. This property and the next three each recompute the circle from scratch.
        /// </summary>
        public Point LeftPoint
        {
            get
            {
                return _CalculateLeftPoint(FirstPoint, SecondPoint, ThirdPoint);
            }
        }

        public Point RightPoint
        {
            get
            {
                return _CalculateRightPoint(FirstPoint, SecondPoint, ThirdPoint);
            }
        }

        public Point TopPoint
        {
            get
            {
                return _CalculateTopPoint(FirstPoint, SecondPoint, ThirdPoint);
            }
        }

        public Point BotPoint
        {
            get
            {
                return _CalculateBotPoint(FirstPoint, SecondPoint, ThirdPoint);
            }
        }

        /// <summary>
        /// Builds the box from the four arc extremes, treating larger Y as top: the bottom-left
        /// corner takes BotPoint's Y and the top-right corner takes TopPoint's Y. Example: the
        /// quarter arc (5,0), (3,4), (0,5) has extremes Left (0,5), Right (5,0), Top (0,5) and Bot
        /// (5,0), so the box runs from (0,0) to (5,5).
        /// </summary>
        public override void BoundBox(out Point botLeftPnt, out Point topRightPnt)
        {
            botLeftPnt = new Point(LeftPoint.X, BotPoint.Y);
            topRightPnt = new Point(RightPoint.X, TopPoint.Y);
        }

        /// <summary>
        /// The first click puts all three points on the cursor, the second moves the second and
        /// third points together, and the third places only the end. The step advances only when
        /// bInit is true. A call with bInit false therefore updates the current points without
        /// moving on to the next click.
        /// </summary>
        public override bool SetPoint(
            Point globalPoint,
            bool bInit,
            IDrawingInfo drawingInfo = null,
            IGeometry geomUnderPnt = null)
        {
            if (IsInitialized)
                return false;

            // The cursor point goes through _GetPointInsideDrawing here. Because the arc is not
            // yet initialized, each point setter passes it through that method again.
            globalPoint = _GetPointInsideDrawing(globalPoint, drawingInfo);

            // On the first click the step advances when bInit is true even if a setter failed. On
            // the third click it advances only when setting the third point succeeded.
            if (ArcInitializeState.SetFirstPoint == m_InitializeState)
            {
                // Only the first point receives the geometry under the cursor. The second and
                // third points get null, so they hold no relation after the first click.
                bool bRet = SetPropertyValue(
                    PropFirstPoint, globalPoint, true, drawingInfo, geomUnderPnt);

                // The && chain stops at the first failed setter, so a refused first point leaves
                // the second and third points untouched.
                bRet = bRet && SetPropertyValue(
                    PropSecondPoint, globalPoint, true, drawingInfo, null);

                bRet = bRet && SetPropertyValue(
                    PropThirdPoint, globalPoint, true, drawingInfo, null);

                // установка первой точки дуги выполнена
                if (bInit)
                    m_InitializeState = ArcInitializeState.SetSecondPoint;

                return bRet;
            }

            if (ArcInitializeState.SetSecondPoint == m_InitializeState)
            {
                // On the second click the geometry under the cursor is passed to both the second
                // and the third point. The third point keeps that relation until the third click
                // sets it again.
                bool bRet = SetPropertyValue(
                    PropSecondPoint, globalPoint, true, drawingInfo, geomUnderPnt);

                // The third point moves along with the second, so the three points stay collinear
                // and Draw shows a line from first to second until the third click.
                bRet = bRet && SetPropertyValue(
                    PropThirdPoint, globalPoint, true, drawingInfo, geomUnderPnt);

                // установка второй точки дуги выполнена
                if (bInit)
                    m_InitializeState = ArcInitializeState.SetThirdPoint;

                return bRet;
            }

            if (ArcInitializeState.SetThirdPoint == m_InitializeState)
            {
                // After this step IsInitialized is true, and every later point edit goes through
                // the border checks of the point setters.
                bool bRet = SetPropertyValue(
                    PropThirdPoint, globalPoint, true, drawingInfo, geomUnderPnt);

                // установка третьей точки дуги выполнена
                // соответственно дуга проинициализирована
                if (bRet && bInit)
                    m_InitializeState = ArcInitializeState.Initialized;

                return bRet;
            }

            return false;
        }

        /// <summary>
        /// Builds one PathFigure and strokes it with the border pen. It is an ArcSegment from first
        /// to third point when a circle exists, otherwise a line from first to second. Null
        /// coordinate system or drawing context makes the call a no-op.
        /// </summary>
        public override void Draw(
            ICoordinateSystem cs,
            ISelectionDisplayParameters selectionParameters,
            DrawingContext dc)
        {
            if (null == cs)
                return;

            if (null == dc)
                return;

            // Define the path's geometry.
            // 
            // - Create a PathFigure and a PathGeometry 
            //   to store the figure.
            // - Use the figure's Segments property to 
            //   store the figure's segments.
            // - Use the figure's StartPoint property to 
            //   store the figure's start point.
            PathFigure pthFigure = new PathFigure();
            // In the SetThirdPoint step the third point first equals the second, so the circle
            // fails and the line fallback below is used until the cursor moves off the second
            // point.
            if ((ArcInitializeState.SetThirdPoint == m_InitializeState) ||
                (ArcInitializeState.Initialized == m_InitializeState))
            {
                Point startPnt;
                Point endPnt;
                Point centerPnt;
                double dRadius;
                SweepDirection sd;
                bool bIsLargeArc;

                if (_CalcStartEndPnt(
                    out startPnt, out endPnt, out centerPnt, out dRadius, out sd, out bIsLargeArc))
                {
                    // A circle with zero radius would give an empty ArcSegment, so a radius that
                    // does not pass this MathUtils test is drawn as the line instead.
                    if (MathUtils.DGT(dRadius, 0))
                    {
                        pthFigure.StartPoint = cs.GetLocalPoint(startPnt);
                        // The radius is multiplied only by cs.GetScale, so both axes get the same
                        // size and the segment stays circular. Example: radius 5 at scale 2 gives
                        // a segment radius of 10.
                        double dLocRadius = cs.GetScale() * dRadius;
                        // Rotation 0, the large-arc flag and the sweep direction come from
                        // _CalcStartEndPnt. The last argument strokes the segment.
                        pthFigure.Segments.Add(
                            new ArcSegment(
                                cs.GetLocalPoint(endPnt),
                                new Size(dLocRadius, dLocRadius),
                                0,
                                bIsLargeArc,
                                sd,
                                true));
                    }
                    else
                    {
                        // рисуем линию от первой точки до второй (чтобы можно было видеть хоть что-нибудь)
                        pthFigure.StartPoint = cs.GetLocalPoint(m_FirstPnt);
                        pthFigure.Segments.Add(
                            new LineSegment(cs.GetLocalPoint(m_SecondPnt), true));
                    }
                }
                else
                {
                    // рисуем линию от первой точки до второй (чтобы можно было видеть хоть что-нибудь)
                    pthFigure.StartPoint = cs.GetLocalPoint(m_FirstPnt);
                    // Reached when _CalculateRadiusAndCenter finds no circle, that is when the
                    // three points are collinear or two coincide.
                    pthFigure.Segments.Add(
                        new LineSegment(cs.GetLocalPoint(m_SecondPnt), true));
                }
            }
            else
            {
                // рисуем линию от первой точки до второй (чтобы можно было видеть хоть что-нибудь)
                pthFigure.StartPoint = cs.GetLocalPoint(m_FirstPnt);
                pthFigure.Segments.Add(
                    new LineSegment(cs.GetLocalPoint(m_SecondPnt), true));
            }

            // The fill brush is null, so only the outline is drawn, with the pen that
            // _GetBorderPen chooses for the selection parameters.
            Pen pen = _GetBorderPen(selectionParameters);
            var my_geometry = new PathGeometry(new[] { pthFigure });
            dc.DrawGeometry(null, pen, my_geometry);

            // When a hover distance is set, the same geometry is drawn again with a transparent
            // pen that is wider by that distance. This enlarges the stroked area without changing
            // what is seen.
            if ((selectionParameters != null) && (MathUtils.DGT(selectionParameters.MouseHoverDistance, 0)))
            {
                Pen mouseHoverPen = new Pen(
                    new SolidColorBrush(Colors.Transparent),
                    BorderThickness + selectionParameters.MouseHoverDistance);

                dc.DrawGeometry(null, mouseHoverPen, my_geometry);
            }
        }

        /// <summary>
        /// Grips are offered only when a circle exists. Collinear points give an empty dictionary,
        /// so such an arc shows no grips until a point is changed by other means. The center grip
        /// is added first, then the three point grips, all tied to this GeometryGuid.
        /// </summary>
        public override Dictionary<IGeometryGripPoint, Point> GetGripPoints()
        {
            Dictionary<IGeometryGripPoint, Point> dict = new Dictionary<IGeometryGripPoint, Point>();

            double dRadius;
            Point centerPnt;

            if (_CalculateRadiusAndCenter(m_FirstPnt, m_SecondPnt, m_ThirdPnt, out centerPnt, out dRadius))
            {
                dict.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.CenterPoint), centerPnt);
                dict.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.FirstPoint), m_FirstPnt);
                dict.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.SecondPoint), m_SecondPnt);
                dict.Add(new GeometryGripPoint(GeometryGuid, (int)GripIndexes.ThirdPoint), m_ThirdPnt);
            }

            return dict;
        }

        /// <summary>
        /// Routes a grip drag to the property that grip stands for, through SetPropertyValue with
        /// notification. Dragging the center therefore translates all three points. A grip from
        /// another geometry, a null grip or an unknown index returns false without changes.
        /// </summary>
        public override bool SetGripPoint(
            IGeometryGripPoint gripPntInfo,
            Point gripGlobalPoint,
            IDrawingInfo drawingInfo = null,
            IGeometry geomUnderPnt = null)
        {
            if (null == gripPntInfo)
                return false;

            if (gripPntInfo.GeometryGuid != GeometryGuid)
                return false;

            if ((int)GripIndexes.CenterPoint == gripPntInfo.GripIndex)
                return SetPropertyValue(PropCenterPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            if ((int)GripIndexes.FirstPoint == gripPntInfo.GripIndex)
                return SetPropertyValue(PropFirstPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            if ((int)GripIndexes.SecondPoint == gripPntInfo.GripIndex)
                return SetPropertyValue(PropSecondPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            if ((int)GripIndexes.ThirdPoint == gripPntInfo.GripIndex)
                return SetPropertyValue(PropThirdPoint, gripGlobalPoint, true, drawingInfo, geomUnderPnt);

            return false;
        }

        /// <summary>
        /// Judges placement by the four extreme points only. All four inside gives Inside, none
        /// inside gives Outside, and any mix gives PartialOutside. Example: the quarter arc (5,0),
        /// (3,4), (0,5) against the rectangle (0,0,5,5) has every extreme on the rectangle's edge
        /// and counts as Inside.
        /// </summary>
        public override PlacementInAreaState GetPlacementState(Rect rectangle)
        {
            Point zeroLeftPnt = LeftPoint;
            Point zeroRightPnt = RightPoint;
            Point zeroTopPnt = TopPoint;
            // With no circle all four extremes are (0,0), so the result depends only on whether
            // the rectangle contains the origin.
            Point zeroBotPnt = BotPoint;

            bool bleftInside = rectangle.Contains(zeroLeftPnt);
            bool brightInside = rectangle.Contains(zeroRightPnt);
            bool btopInside = rectangle.Contains(zeroTopPnt);
            bool bbotInside = rectangle.Contains(zeroBotPnt);

            if (bleftInside && brightInside && btopInside && bbotInside)
                return PlacementInAreaState.Inside;

            if (!bleftInside && !brightInside && !btopInside && !bbotInside)
                return PlacementInAreaState.Outside;

            return PlacementInAreaState.PartialOutside;
        }

        /// <summary>
        /// Projects the query point onto the circle. The projection is returned if it lies on the
        /// arc; otherwise the end point closer to the projection is returned. With no circle the
        /// first point is returned.
        /// </summary>
        public override Point GetNearestPoint(Point globalPnt)
        {
            Point nearestPnt = m_FirstPnt;

            Point startPnt;
            Point endPnt;
            Point centerPnt;
            double dRadius;
            SweepDirection sd;
            bool bIsLargeArc;
            if (_CalcStartEndPnt(
                m_FirstPnt, m_SecondPnt, m_ThirdPnt, out startPnt, out endPnt, out centerPnt, out dRadius, out sd, out bIsLargeArc))
            {
                // находжим ближайшую точку окружности от globalPoint
                Vector offset = globalPnt - centerPnt;
                // The offset is scaled to unit length, so the projected point lies exactly one
                // radius from the center in the direction of the query. Example: center (0,0),
                // radius 5 and query (0,10) give (0,5).
                offset.Normalize();
                Point pnt = centerPnt + dRadius * offset;

                // расчитываем углы для всех трех точек окружности
                double dStartAngle = Math.Atan2(startPnt.Y - centerPnt.Y, startPnt.X - centerPnt.X);
                // Each angle is mapped from Atan2's (−π, π] into [0, 2π), so that the shifts below
                // only ever wrap by a single 2π.
                if (dStartAngle < 0)
                    dStartAngle = (2 * Math.PI) + dStartAngle;

                double dEndAngle = Math.Atan2(endPnt.Y - centerPnt.Y, endPnt.X - centerPnt.X);
                if (dEndAngle < 0)
                    dEndAngle = (2 * Math.PI) + dEndAngle;

                double dAngle = Math.Atan2(pnt.Y - centerPnt.Y, pnt.X - centerPnt.X);
                if (dAngle < 0)
                    dAngle = (2 * Math.PI) + dAngle;

                // Measures every angle from the start, in the sweep direction. The start becomes
                // 0, the end becomes the span of the arc, and a point lies on the arc when its
                // measured angle is between 0 and the span. Example: start 0, end π/2, projection
                // at π/4 gives end π/2 and angle π/4, which is on the arc.
                if (SweepDirection.Counterclockwise == sd)
                {
                    dEndAngle -= dStartAngle;
                    if (MathUtils.DLT(dEndAngle, 0))
                        dEndAngle += (2 * Math.PI);

                    dAngle -= dStartAngle;
                    if (MathUtils.DLT(dAngle, 0))
                        dAngle += (2 * Math.PI);

                    dStartAngle = 0;
                }
                else
                {
                    // For the reverse direction the subtraction is mirrored, start minus angle, so
                    // angles still grow along the arc. Example: start π/2, end 0, projection at
                    // 3π/2 gives end π/2 and angle π, which is off the arc.
                    dEndAngle = dStartAngle - dEndAngle;
                    if (MathUtils.DLT(dEndAngle, 0))
                        dEndAngle += (2 * Math.PI);

                    dAngle = dStartAngle - dAngle;
                    if (MathUtils.DLT(dAngle, 0))
                        dAngle += (2 * Math.PI);

                    dStartAngle = 0;
                }

                // Both bounds are inclusive, so a projection that lands exactly on an end is
                // returned as the projection itself.
                if (MathUtils.DGE(dAngle, dStartAngle) && MathUtils.DLE(dAngle, dEndAngle))
                {
                    nearestPnt = pnt;
                }
                else
                {
                    // ближайшая точка - концевая для дуги
                    double dFirst = (m_FirstPnt - pnt).Length;
                    // Distances are taken from the projected point, not the original query. A tie
                    // goes to the first point. Example: arc (5,0)→(0,5) with query (0,−10)
                    // projects to (0,−5), which is equally far from both ends, so (5,0) is
                    // returned.
                    double dThird = (m_ThirdPnt - pnt).Length;

                    if (MathUtils.DLE(dFirst, dThird))
                        nearestPnt = m_FirstPnt;
                    else
                        nearestPnt = m_ThirdPnt;
                }
            }

            return nearestPnt;
        }

        /// <summary>
        /// A drop moves the center to the drop point through SetPropertyValue with null related
        /// geometry. The whole arc is translated, the change is announced, and the center and point
        /// relations are reset without a related geometry.
        /// </summary>
        public override void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo)
        {
            SetPropertyValue(
                PropCenterPoint, dragDropGlobalPoint, true, drawingInfo, null);
        }

        protected override IGeometry _CloneGeometry(
            ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            // The three-point constructor marks the copy as initialized, whatever step this arc is
            // in.
            Arc geom = new Arc(FirstPoint, SecondPoint, ThirdPoint);
            geom._CopyProperties(this);

            // Dictionary.Add throws if this arc is already a key, so one map must not see the same
            // source twice.
            if (oldToNewGeometryMap != null)
                oldToNewGeometryMap.Add(this, geom);

            return geom;
        }

        protected override void _CopyProperties(BaseGeometry geom)
        {
            base._CopyProperties(geom);
        }

        public override List<string> GetDisplayProperties()
        {
            // A null base list is replaced by an empty one before the six coordinate names are
            // added. The center is not listed, although GetPropertyValue and SetPropertyValue
            // accept it.
            List<string> retVal = base.GetDisplayProperties() ?? new List<string>();

            retVal.Add(PropFirstPointX);
            retVal.Add(PropFirstPointY);
            retVal.Add(PropSecondPointX);
            retVal.Add(PropSecondPointY);
            retVal.Add(PropThirdPointX);
            retVal.Add(PropThirdPointY);

            return retVal;
        }

        /// <summary>
        /// Only the six coordinate names, without any base properties.
        /// </summary>
        public override List<string> GetDisplayGeometryProperties()
        {
            return new List<string>()
            {
                PropFirstPointX,
                PropFirstPointY,
                PropSecondPointX,
                PropSecondPointY,
                PropThirdPointX,
                PropThirdPointY
            };
        }

        /// <summary>
        /// Whole-point names return a boxed Point and the X and Y names return a boxed double. The
        /// center is computed on demand and is (0,0) when there is no circle. Any other name goes
        /// to the base class.
        /// </summary>
        public override object GetPropertyValue(string strPropertySystemName)
        {
            // общедоступные свойства
            // свойство "первая точка"
            if (PropFirstPoint == strPropertySystemName)
                return m_FirstPnt;

            if (PropFirstPointX == strPropertySystemName)
                return m_FirstPnt.X;

            if (PropFirstPointY == strPropertySystemName)
                return m_FirstPnt.Y;

            // свойство "вторая точка"
            if (PropSecondPoint == strPropertySystemName)
                return m_SecondPnt;

            if (PropSecondPointX == strPropertySystemName)
                return m_SecondPnt.X;

            if (PropSecondPointY == strPropertySystemName)
                return m_SecondPnt.Y;

            // свойство "третья точка"
            if (PropThirdPoint == strPropertySystemName)
                return m_ThirdPnt;

            if (PropThirdPointX == strPropertySystemName)
                return m_ThirdPnt.X;

            if (PropThirdPointY == strPropertySystemName)
                return m_ThirdPnt.Y;

            // свойство "центральная точка"
            if (PropCenterPoint == strPropertySystemName)
                return CenterPoint;
            
            return base.GetPropertyValue(strPropertySystemName);
        }

        public override bool SetPropertyValue(
            string strPropertySystemName,
            object propertyValue,
            bool bNotifyPropertyChanged,
            IDrawingInfo drawingInfo,
            IGeometry relatedGeometry)
        {
            // A read-only arc refuses every property except the read-only flag itself. This also
            // blocks the dependency updates that OnDependencyFired makes.
            if (IsReadOnly && (BaseGeometry.PropReadonly != strPropertySystemName))
                return false;

            // общедоступные свойства
            if ((PropFirstPoint == strPropertySystemName) ||
                (PropFirstPointX == strPropertySystemName) ||
                (PropFirstPointY == strPropertySystemName) ||
                (PropSecondPoint == strPropertySystemName) ||
                (PropSecondPointX == strPropertySystemName) ||
                (PropSecondPointY == strPropertySystemName) ||
                (PropThirdPoint == strPropertySystemName) ||
                (PropThirdPointX == strPropertySystemName) ||
                (PropThirdPointY == strPropertySystemName) ||
                (PropCenterPoint == strPropertySystemName))
            {
                // Arc properties always pass true for bUpdateDependencies, so every edit by name
                // re-derives or drops the relation of the edited point.
                bool bRet = _SetProperty(strPropertySystemName, propertyValue, drawingInfo, relatedGeometry, true);

                // Nothing is announced when _SetProperty fails. The StartsWith tests depend on
                // each X and Y name beginning with its point name: "First point Y" starts with
                // "First point", so the point and both of its coordinates are announced in that
                // order.
                if (bRet && bNotifyPropertyChanged)
                {
                    // Т.к. важен порядок изменения координат, также важно сообщать
                    // об изменении этих значений в определенном порядке.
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
                    else if (strPropertySystemName.StartsWith(PropThirdPoint))
                    {
                        OnPropertyChanged(PropThirdPoint);
                        OnPropertyChanged(PropThirdPointX);
                        OnPropertyChanged(PropThirdPointY);
                    }
                    else if (strPropertySystemName.StartsWith(PropCenterPoint))
                    {
                        // A center change translates all three points, so all nine point names are
                        // announced before the center itself.
                        OnPropertyChanged(PropFirstPoint);
                        OnPropertyChanged(PropFirstPointX);
                        OnPropertyChanged(PropFirstPointY);
                        OnPropertyChanged(PropSecondPoint);
                        OnPropertyChanged(PropSecondPointX);
                        OnPropertyChanged(PropSecondPointY);
                        OnPropertyChanged(PropThirdPoint);
                        OnPropertyChanged(PropThirdPointX);
                        OnPropertyChanged(PropThirdPointY);
                        OnPropertyChanged(PropCenterPoint);
                    }
                    else
                    {
                        OnPropertyChanged(strPropertySystemName);
                    }
                }

                // The return value is _SetProperty's result. A clamped first or third point still
                // returns true, even though the stored value differs from the one requested.
                return bRet;
            }

            return base.SetPropertyValue(
                strPropertySystemName, propertyValue, bNotifyPropertyChanged, drawingInfo, relatedGeometry);
        }

        /// <summary>
        /// Translates the arc by moving its computed center. bRemoveDependencies is passed on as
        /// bUpdateDependencies. Unlike SetPropertyValue, no change notification is raised. Example:
        /// center (0,0) with offset (2,−1) moves every point by (2,−1), unless a drawing border
        /// shifts the center further.
        /// </summary>
        public override bool Move(
            Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies)
        {
            Point newCenterPoint = CenterPoint + moveOffset;

            return _SetProperty(
                PropCenterPoint, newCenterPoint, drawingInfo, null, bRemoveDependencies);
        }

        public override IGeometryRelation GetRelation(Point pointOnGeom)
        {
            return ArcGeomRelation.GetArcGeometryRelation(this, pointOnGeom);
        }

        /// <summary>
        /// The point is (0,0) and the result false for a null relation or one that is not an
        /// ArcGeomRelation. Otherwise ArcGeomRelation computes the point.
        /// </summary>
        public override bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom)
        {
            pointOnGeom = new Point(0, 0);

            if (geomRelation == null)
                return false;

            ArcGeomRelation relation = geomRelation as ArcGeomRelation;
            if (null == relation)
                return false;

            return relation.GetPointOnGeometry(this, out pointOnGeom);
        }

        /// <summary>
        /// Called when a geometry this arc depends on has changed. For each grip key the loop uses
        /// the first relation that points at that geometry and can be turned into a point. That
        /// point goes to the matching property without notification, and the changed geometry is
        /// passed as related geometry so the relation is taken again at the new position.
        /// </summary>
        public override void OnDependencyFired(IGeometry geom)
        {
            if (geom == null)
                return;

            // The keys are copied first so that the loop does not enumerate the live dictionary
            // while the setters below run.
            List<int> keysList = Dependencies.Keys.ToList();
            foreach (int key in keysList)
            {
                List<IGeometryRelation> relationsList = Dependencies[key];
                if (relationsList == null)
                    continue;

                foreach (IGeometryRelation relation in relationsList)
                {
                    // Relations to other geometries are skipped; only those pointing at the
                    // changed geometry are applied.
                    if (relation.GeometryGuid != geom.GeometryGuid)
                        continue;

                    Point pntOnGeom;
                    // If the changed geometry cannot place the point for this relation, the next
                    // relation for the same key is tried.
                    if (!geom.GetPointOnGeometry(relation, out pntOnGeom))
                        continue;

                    string strPropName = string.Empty;
                    if ((int)GripIndexes.CenterPoint == key)
                        strPropName = PropCenterPoint;
                    else if ((int)GripIndexes.FirstPoint == key)
                        strPropName = PropFirstPoint;
                    else if ((int)GripIndexes.SecondPoint == key)
                        strPropName = PropSecondPoint;
                    else if ((int)GripIndexes.ThirdPoint == key)
                        strPropName = PropThirdPoint;

                    if (string.IsNullOrEmpty(strPropName))
                        continue;

                    // The change goes through SetPropertyValue, so the read-only guard, the point
                    // setters and any border clamping all apply.
                    SetPropertyValue(strPropName, pntOnGeom, false, null, geom);
                    // After the first applied relation the inner loop stops, so each grip is moved
                    // at most once per call.
                    break;
                }
            }
        }
        
        /// <summary>
        /// Заполняет параметры стартовой и конечной точек дуги
        /// </summary>
        public bool GetStartEndPnt(out Point startPnt, out Point endPnt, out Point centerPnt, out double radius, out SweepDirection sd, out bool bIsLargeArc)
        {
            // Returns the same values Draw uses. Start is the first point and end is the third.
            // With no circle the result is false, the center is (0,0), the radius 0, the sweep
            // Clockwise and the large-arc flag false.
            return _CalcStartEndPnt(out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc);
        }

        private bool _CalculateRadiusAndCenter(
            Point firstPnt, Point secondPnt, Point thirdPnt, out Point centerPnt, out double radius)
        {
            radius = 0;
            centerPnt = new Point(0, 0);

            double x1 = firstPnt.X;
            double y1 = firstPnt.Y;
            double x2 = secondPnt.X;
            double y2 = secondPnt.Y;
            double x3 = thirdPnt.X;
            double y3 = thirdPnt.Y;

            // Center of the circle through the three points (circumcircle), taken relative to
            // the first point. It works for any non-collinear triple, including chords that are
            // vertical or horizontal. Example: (-1,0), (1,0), (0,1) give center (0,0), radius 1.
            double bx = x2 - x1;
            double by = y2 - y1;
            double cx = x3 - x1;
            double cy = y3 - y1;
            // d is twice the cross product of the two chords from the first point. Only an exact
            // zero is caught, so nearly collinear points pass and give a very distant center with
            // a very large radius.
            double d = 2 * ((bx * cy) - (by * cx));
            // A zero determinant means the three points are collinear (or two coincide), so there
            // is no circle and callers fall back to a straight line or zero values.
            if (d == 0)
            {
                return false;
            }

            double b2 = (bx * bx) + (by * by);
            double c2 = (cx * cx) + (cy * cy);
            // Worked with (5,0), (3,4), (0,5): bx = −2, by = 4, cx = −5, cy = 5, d = 20, b2 = 20
            // and c2 = 50. X = 5 + (100 − 200)/20 = 0 and Y = 0 + (−100 + 100)/20 = 0, so the
            // center is (0,0).
            centerPnt.X = x1 + (((cy * b2) - (by * c2)) / d);
            centerPnt.Y = y1 + (((bx * c2) - (cx * b2)) / d);
            // The radius is measured to the first point only. In exact arithmetic all three points
            // are equally far from the center.
            radius = (firstPnt - centerPnt).Length;

            return true;
        }

        private bool _CalculateCenter(Point firstPnt, Point secondPnt, double radius, out Point centerPnt)
        {
            centerPnt = new Point();

            if (MathUtils.DLT(radius, (secondPnt - firstPnt).Length))
                return false;


            double radiusPow = radius * radius;
            double distance12 =
                Math.Sqrt((secondPnt.X - firstPnt.X) * (secondPnt.X - firstPnt.X) +
                          (secondPnt.Y - firstPnt.Y) * (secondPnt.Y - firstPnt.Y));

            double center12X = (firstPnt.X + secondPnt.X) / 2;
            double center12Y = (firstPnt.Y + secondPnt.Y) / 2;

            // https://informatics.mccme.ru/mod/statements/view3.php?id=444&chapterid=444#1
            centerPnt.X = center12X + (Math.Sqrt(radiusPow - (distance12 / 2) * (distance12 / 2)) * ((firstPnt.Y - secondPnt.Y) / distance12));
            centerPnt.Y = center12Y + (Math.Sqrt(radiusPow - (distance12 / 2) * (distance12 / 2)) * ((secondPnt.X - firstPnt.X) / distance12));

            return true;
        }

        private bool _CalcStartEndPnt(
            out Point startPnt,
            out Point endPnt,
            out Point centerPnt,
            out double radius,
            out SweepDirection sd,
            out bool bIsLargeArc)
        {
            // Works on the currently stored points. The point setters call the overload below with
            // a candidate point instead.
            return _CalcStartEndPnt(
                FirstPoint, SecondPoint, ThirdPoint, out startPnt, out endPnt, out centerPnt, out radius, out sd, out bIsLargeArc);
        }

        /// <summary>
        /// Расчитывает точки стартовой и конечной точек, а также центр и радиус дуги
        /// </summary>
        /// <param name="firstPnt">First point</param>
        /// <param name="secondPnt">Second point</param>
        /// <param name="thirdPnt">Third point</param>
        /// <param name="startPnt">Start point</param>
        /// <param name="endPnt">End point</param>
        /// <param name="centerPnt">Center point</param>
        /// <param name="radius">Arc radius</param>
        /// <param name="sd">Arc sweep direction</param>
        /// <param name="bIsLargeArc">True if the arc should be greater than 180 degrees.</param>
        private bool _CalcStartEndPnt(Point firstPnt, Point secondPnt, Point thirdPnt,
            out Point startPnt, out Point endPnt, out Point centerPnt, out double radius, out SweepDirection sd, out bool bIsLargeArc)
        {
            // These defaults are what callers get when there is no circle. Start and end stay the
            // first and third points, so a caller can still fall back to drawing between them.
            startPnt = firstPnt;
            endPnt = thirdPnt;
            sd = SweepDirection.Clockwise;
            bIsLargeArc = false;

            if (_CalculateRadiusAndCenter(firstPnt, secondPnt, thirdPnt, out centerPnt, out radius))
            {
                // calculating angles for the start point (1st), second point (2nd)
                // and end point (3rd)
                double dFirstAngle = Math.Atan2(firstPnt.Y - centerPnt.Y, firstPnt.X - centerPnt.X);
                // Atan2 returns (−π, π]. Adding 2π to negatives puts all three angles in [0, 2π),
                // where they can be compared directly. Example: (0,−5) about (0,0) gives −π/2,
                // stored as 3π/2.
                if (dFirstAngle < 0)
                    dFirstAngle = (2 * Math.PI) + dFirstAngle;

                double dSecondAngle = Math.Atan2(secondPnt.Y - centerPnt.Y, secondPnt.X - centerPnt.X);
                if (dSecondAngle < 0)
                    dSecondAngle = (2 * Math.PI) + dSecondAngle;

                double dThirdAngle = Math.Atan2(thirdPnt.Y - centerPnt.Y, thirdPnt.X - centerPnt.X);
                if (dThirdAngle < 0)
                    dThirdAngle = (2 * Math.PI) + dThirdAngle;

                // The six possible orderings of the first, second and third angles (a1, a2, a3)
                // decide the sweep. Walking from a1, the arc must reach a2 before a3. Each branch
                // picks the direction in which this holds and measures the span from a1 to a3 in
                // that direction. A span of π or more sets bIsLargeArc, so an exact half circle
                // counts as large.
                if (dFirstAngle > dSecondAngle)
                {
                    // угол от 1-й до 2-й больше угла от 1-й до 3-й:
                    // в этом случае дуга простирается от угла от 1-й до 2-й (т.е. от первой до второй точки -
                    // если рисовать чтобы получилась пикча) идем по часовой до угла от 1-й до 3-й включительно
                    // таким образом от 2-й до 1-й идем по минимальной дуге против часовой
                    if (dFirstAngle > dThirdAngle)
                    {
                        // и угол от 1-й до 2-й больше угла от 1-й до 3-й
                        // в этом случае, если угол от 2-й до 3-й больше чем угол от 1-й до 2-й
                        // то дуга идет по часовой и это меньшая дуга (не дальше угла от 2-й до 3-й)
                        // а иначе, если угол от 2-й до 3-й меньше чем угол от 1-й до 2-й
                        // то дуга идет по против часовой и это меньшая дуга (не дальше угла от 3-й до 2-й) или большая дуга (дальше угла от 3-й до 2-й)
                        if (dSecondAngle > dThirdAngle)
                        {
                            // Case a1 > a2 > a3: the angle falls straight from the first point
                            // through the second to the third. Example: (0,5), (3,4), (5,0) give
                            // π/2, about 0.93 and 0, so the sweep is Clockwise with span π/2, a
                            // small arc.
                            sd = SweepDirection.Clockwise;
                            bIsLargeArc = (dFirstAngle - dThirdAngle) >= Math.PI;
                        }
                        else
                        {
                            // Case a1 > a3 ≥ a2: rising from a1 wraps past 2π, meets a2 and then
                            // a3, so the span is 2π − (a1 − a3). Example: a1 = 3π/2, a2 = 0, a3 =
                            // π gives Counterclockwise with span π, a large arc.
                            sd = SweepDirection.Counterclockwise;
                            bIsLargeArc = ((2 * Math.PI) - (dFirstAngle - dThirdAngle)) >= Math.PI;
                        }
                    }
                    else
                    {
                        // а угол от 1-й до 3-й больше угла от 1-й до 2-й
                        // в этом случае, так как угол от 1-й до 3-й больше
                        // то дуга идет по часовой
                        sd = SweepDirection.Clockwise;
                        // Case a3 ≥ a1 > a2: falling from a1 passes a2, wraps past 0 and reaches
                        // a3, so the span is a1 − a3 + 2π. Example: (0,1), (1,0), (0,−1) give π/2,
                        // 0 and 3π/2, so the sweep is Clockwise with span π, a large arc.
                        double dFirstThird = dFirstAngle - dThirdAngle;
                        dFirstThird += 2 * Math.PI;
                        bIsLargeArc = (dFirstThird) >= Math.PI;
                    }
                }
                else
                {
                    // угол от 1-й до 3-й больше угла от 1-й до 2-й
                    if (dFirstAngle > dThirdAngle)
                    {
                        // в этом случае, так как угол от 1-й до 3-й меньше, чем угол от 1-й до 2-й
                        // то дуга должна простираться в обратном направлении
                        sd = SweepDirection.Counterclockwise;
                        // Case a2 ≥ a1 > a3: rising from a1 meets a2, then wraps to a3, so the
                        // span is 2π − (a1 − a3). Example: a1 = 3π/2, a2 = 7π/4, a3 = π/4 gives
                        // span 3π/4, a small arc.
                        double dFirstThird = dFirstAngle - dThirdAngle;
                        dFirstThird -= 2 * Math.PI;
                        bIsLargeArc = Math.Abs(dFirstThird) >= Math.PI;
                    }
                    else
                    {
                        // угол от 1-й до 3-й больше угла от 1-й до 2-й
                        // тогда если дуга не больше 180 градусов она идет против часовой
                        // если идет больше 180 градусов, то по часовой
                        // всегда угол на который простирается дуга находится между углами
                        // первой и третьей точек
                        if (dSecondAngle > dThirdAngle)
                        {
                            // Case a2 > a3 ≥ a1: rising from a1 would reach a3 before a2, so the
                            // walk falls instead, wrapping to a2 and then a3. The span is a1 − a3
                            // + 2π. Example: (1,0), (0,−1), (0,1) give span 3π/2, a large arc.
                            sd = SweepDirection.Clockwise;
                            double dFirstThird = dFirstAngle - dThirdAngle;
                            dFirstThird += 2 * Math.PI;
                            bIsLargeArc = Math.Abs(dFirstThird) >= Math.PI;
                        }
                        else
                        {
                            // Case a1 ≤ a2 ≤ a3: a plain rise with span a3 − a1. Example: (5,0),
                            // (3,4), (0,5) give 0, about 0.93 and π/2, so the sweep is
                            // Counterclockwise with span π/2.
                            sd = SweepDirection.Counterclockwise;
                            double dFirstThird = dFirstAngle - dThirdAngle;
                            bIsLargeArc = Math.Abs(dFirstThird) >= Math.PI;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        private List<eCheckBorder> _GetCheckBordersList(Point firstPnt, Point centerPnt, SweepDirection sd)
        {
            List<eCheckBorder> lst = new List<eCheckBorder>();

            // Starting from the quadrant of the point relative to the center, the borders are
            // listed in the order the sweep meets the left, top, right and bottom extremes. A
            // point lying on an axis through the center goes with the upper right or the lower
            // left quadrant, whose orders hold for it too.
            if (MathUtils.DGE(firstPnt.X, centerPnt.X) && MathUtils.DGE(firstPnt.Y, centerPnt.Y))
            {
                // Example: a point up and to the right of the center, swept clockwise, reaches the
                // rightmost circle point at angle 0 first, then the bottom, the left and the top,
                // which is the order listed here.
                if (SweepDirection.Clockwise == sd)
                {
                    lst.Add(eCheckBorder.eRight);
                    lst.Add(eCheckBorder.eBot);
                    lst.Add(eCheckBorder.eLeft);
                    lst.Add(eCheckBorder.eTop);
                }
                else
                {
                    lst.Add(eCheckBorder.eTop);
                    lst.Add(eCheckBorder.eLeft);
                    lst.Add(eCheckBorder.eBot);
                    lst.Add(eCheckBorder.eRight);
                }
            }
            else if (MathUtils.DLT(firstPnt.X, centerPnt.X) && MathUtils.DGT(firstPnt.Y, centerPnt.Y))
            {
                if (SweepDirection.Clockwise == sd)
                {
                    lst.Add(eCheckBorder.eTop);
                    lst.Add(eCheckBorder.eLeft);
                    lst.Add(eCheckBorder.eBot);
                    lst.Add(eCheckBorder.eRight);
                }
                else
                {
                    lst.Add(eCheckBorder.eRight);
                    lst.Add(eCheckBorder.eBot);
                    lst.Add(eCheckBorder.eLeft);
                    lst.Add(eCheckBorder.eTop);
                }
            }
            else if (MathUtils.DLE(firstPnt.X, centerPnt.X) && MathUtils.DLE(firstPnt.Y, centerPnt.Y))
            {
                // From the lower left, a clockwise sweep reaches angle π (left), then π/2 (top), 0
                // (right) and 3π/2 (bottom). Counterclockwise it reaches them in the reverse
                // order.
                if (SweepDirection.Clockwise == sd)
                {
                    lst.Add(eCheckBorder.eLeft);
                    lst.Add(eCheckBorder.eTop);
                    lst.Add(eCheckBorder.eRight);
                    lst.Add(eCheckBorder.eBot);
                }
                else
                {
                    lst.Add(eCheckBorder.eBot);
                    lst.Add(eCheckBorder.eRight);
                    lst.Add(eCheckBorder.eTop);
                    lst.Add(eCheckBorder.eLeft);
                }
            }
            else if (MathUtils.DGT(firstPnt.X, centerPnt.X) && MathUtils.DLT(firstPnt.Y, centerPnt.Y))
            {
                // From the lower right, a clockwise sweep reaches the bottom, left, top and right
                // in turn. Counterclockwise it reaches right, top, left and bottom.
                if (SweepDirection.Clockwise == sd)
                {
                    lst.Add(eCheckBorder.eBot);
                    lst.Add(eCheckBorder.eLeft);
                    lst.Add(eCheckBorder.eTop);
                    lst.Add(eCheckBorder.eRight);
                }
                else
                {
                    lst.Add(eCheckBorder.eRight);
                    lst.Add(eCheckBorder.eTop);
                    lst.Add(eCheckBorder.eLeft);
                    lst.Add(eCheckBorder.eBot);
                }
            }

            return lst;
        }

        /// <summary>
        /// Stores a new start point. While the arc is not initialized, the point goes through
        /// _GetPointInsideDrawing. Afterwards, in a limited drawing, the arc is walked from the
        /// fixed third point toward the new first point. At each border the arc oversteps, the
        /// candidate is moved onto the circle where it crosses that border line, so the arc is
        /// shortened at the edge rather than refused.
        /// </summary>
        private bool _SetFirstPoint(Point newFirstPnt, IDrawingInfo drawingInfo)
        {
            // если еще не инициализирован, то проверять точку не надо
            if (!IsInitialized)
            {
                m_FirstPnt = newFirstPnt;
                m_FirstPnt = _GetPointInsideDrawing(m_FirstPnt, drawingInfo);
                return true;
            }

            // если инициализирован и есть цилиндр
            // нужно проверить
            if ((drawingInfo != null) && (drawingInfo.IsLimited))
            {
                Point startPnt;
                Point endPnt;
                Point centerPnt;
                double dRadius;
                SweepDirection sd;
                bool bIsLargeArc;
                // A candidate that makes the three points collinear has no circle and is refused
                // in a limited drawing.
                if (_CalcStartEndPnt(
                    newFirstPnt, m_SecondPnt, m_ThirdPnt, out startPnt, out endPnt, out centerPnt, out dRadius, out sd, out bIsLargeArc))
                {
                    // The walk starts at the third point and heads back toward the first, against
                    // the arc's own sweep, so the direction is flipped.
                    if (SweepDirection.Clockwise == sd)
                        sd = SweepDirection.Counterclockwise;
                    else
                        sd = SweepDirection.Clockwise;

                    // составляем список проверяемых границ
                    List<eCheckBorder> lst = _GetCheckBordersList(m_ThirdPnt, centerPnt, sd);
                    // Walking from the fixed end in this direction, a border line is first met at
                    // the crossing ahead: counterclockwise the upper one on the left border, the
                    // lower one on the right, the right one on the top and the left one at the
                    // bottom; clockwise the other one each time.
                    double dSign = (SweepDirection.Counterclockwise == sd) ? 1 : -1;
                    // Borders are tested in walk order, and each test uses the candidate as
                    // changed by the earlier ones. A clamped point stays on the same circle as the
                    // unchanged second and third points, so the center and radius found above stay
                    // valid.
                    foreach (eCheckBorder checkBorder in lst)
                    {
                        if (eCheckBorder.eLeft == checkBorder)
                        {
                            Point leftPnt = _CalculateLeftPoint(newFirstPnt, m_SecondPnt, m_ThirdPnt);

                            //left
                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X) &&
                                MathUtils.DLT(leftPnt.X, drawingInfo.BotLeftDrawingPoint.X))
                            {
                                // Example: center (0,0), radius 1 and left border x = −0.5 give
                                // the root √(1 − 0.25) ≈ 0.866. Counterclockwise the candidate
                                // becomes (−0.5, 0.866), clockwise (−0.5, −0.866).
                                double cx = drawingInfo.BotLeftDrawingPoint.X;
                                // The clamped point is put on the circle where it crosses the
                                // border line. If the border does not cross the circle (the fixed
                                // end is off the sheet), the root is NaN and the change is refused
                                // below.
                                double cy = dSign * Math.Sqrt(Math.Pow(dRadius, 2) - Math.Pow(cx - centerPnt.X, 2)) + centerPnt.Y;

                                newFirstPnt.X = cx;
                                newFirstPnt.Y = cy;
                            }
                        }
                        else if (eCheckBorder.eRight == checkBorder)
                        {
                            //right
                            Point rightPnt = _CalculateRightPoint(newFirstPnt, m_SecondPnt, m_ThirdPnt);
                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X) &&
                                (MathUtils.DGT(rightPnt.X, drawingInfo.TopRightDrawingPoint.X)))
                            {
                                double cx = drawingInfo.TopRightDrawingPoint.X;
                                // The right border uses the opposite sign. Counterclockwise the
                                // walk meets the lower crossing there, so a right border at 0.5 on
                                // the unit circle gives (0.5, −0.866).
                                double cy = -dSign * Math.Sqrt(Math.Pow(dRadius, 2) - Math.Pow(cx - centerPnt.X, 2)) + centerPnt.Y;

                                newFirstPnt.X = cx;
                                newFirstPnt.Y = cy;
                            }
                        }
                        else if (eCheckBorder.eTop == checkBorder)
                        {
                            //top
                            Point topPnt = _CalculateTopPoint(newFirstPnt, m_SecondPnt, m_ThirdPnt);
                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y) &&
                                MathUtils.DGT(topPnt.Y, drawingInfo.TopRightDrawingPoint.Y))
                            {
                                double cy = drawingInfo.TopRightDrawingPoint.Y;
                                // On the top border the unknown is X. Counterclockwise the right
                                // crossing is taken: with a top at 0.5 on the unit circle that is
                                // (0.866, 0.5).
                                double cx = dSign * Math.Sqrt(Math.Pow(dRadius, 2) - Math.Pow(cy - centerPnt.Y, 2)) + centerPnt.X;

                                newFirstPnt.X = cx;
                                newFirstPnt.Y = cy;
                            }
                        }
                        else if (eCheckBorder.eBot == checkBorder)
                        {
                            //bot
                            Point botPnt = _CalculateBotPoint(newFirstPnt, m_SecondPnt, m_ThirdPnt);
                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y) &&
                                MathUtils.DLT(botPnt.Y, drawingInfo.BotLeftDrawingPoint.Y))
                            {
                                double cy = drawingInfo.BotLeftDrawingPoint.Y;
                                // On the bottom border the left crossing is taken
                                // counterclockwise: with a bottom at −0.5 on the unit circle that
                                // is (−0.866, −0.5).
                                double cx = -dSign * Math.Sqrt(Math.Pow(dRadius, 2) - Math.Pow(cy - centerPnt.Y, 2)) + centerPnt.X;

                                newFirstPnt.X = cx;
                                newFirstPnt.Y = cy;
                            }
                        }
                    }

                    // A refusal leaves m_FirstPnt unchanged.
                    if (double.IsNaN(newFirstPnt.X) || double.IsNaN(newFirstPnt.Y))
                        return false;
                }
                else
                {
                    return false;
                }
            }

            // A null or unlimited drawing accepts the point as given once the arc is initialized.
            m_FirstPnt = newFirstPnt;
            return true;
        }

        /// <summary>
        /// Moving the middle point changes the whole circle, so no end can be clamped onto it. The
        /// new arc is accepted only if none of its four extremes passes a border that is set (not
        /// NaN); otherwise the old point stays.
        /// </summary>
        private bool _SetSecondPoint(Point newSecondPnt, IDrawingInfo drawingInfo)
        {
            // если еще не инициализирован, то проверять точку не надо
            if (!IsInitialized)
            {
                m_SecondPnt = newSecondPnt;
                m_SecondPnt = _GetPointInsideDrawing(m_SecondPnt, drawingInfo);
                return true;
            }

            // если инициализирован и есть цилиндр
            // нужно проверить
            if ((drawingInfo != null) && (drawingInfo.IsLimited))
            {
                // A NaN border coordinate means that side is open, so the check for it is skipped.
                // The same holds for the other three sides.
                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                {
                    if (MathUtils.DLT(_CalculateLeftPoint(FirstPoint, newSecondPnt, ThirdPoint).X, drawingInfo.BotLeftDrawingPoint.X))
                        return false;
                }

                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                {
                    if (MathUtils.DLT(_CalculateBotPoint(FirstPoint, newSecondPnt, ThirdPoint).Y, drawingInfo.BotLeftDrawingPoint.Y))
                        return false;
                }

                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                {
                    if (MathUtils.DGT(_CalculateRightPoint(FirstPoint, newSecondPnt, ThirdPoint).X, drawingInfo.TopRightDrawingPoint.X))
                        return false;
                }

                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                {
                    if (MathUtils.DGT(_CalculateTopPoint(FirstPoint, newSecondPnt, ThirdPoint).Y, drawingInfo.TopRightDrawingPoint.Y))
                        return false;
                }
            }

            m_SecondPnt = newSecondPnt;
            return true;
        }

        /// <summary>
        /// Mirror of _SetFirstPoint: the first point stays fixed and the arc is walked from it in
        /// its own sweep direction toward the new third point. That point is moved onto the circle
        /// at the first border it passes.
        /// </summary>
        private bool _SetThirdPoint(Point newThirdPnt, IDrawingInfo drawingInfo)
        {
            // если еще не инициализирован, то проверять точку не надо
            if (!IsInitialized)
            {
                m_ThirdPnt = newThirdPnt;
                m_ThirdPnt = _GetPointInsideDrawing(m_ThirdPnt, drawingInfo);
                return true;
            }

            // если инициализирован и есть цилиндр
            // нужно проверить
            if ((drawingInfo != null) && (drawingInfo.IsLimited))
            {
                Point startPnt;
                Point endPnt;
                Point centerPnt;
                double dRadius;
                SweepDirection sd;
                bool bIsLargeArc;
                if (_CalcStartEndPnt(
                    m_FirstPnt, m_SecondPnt, newThirdPnt, out startPnt, out endPnt, out centerPnt, out dRadius, out sd, out bIsLargeArc))
                {
                    // составляем список проверяемых границ
                    List<eCheckBorder> lst = _GetCheckBordersList(m_FirstPnt, centerPnt, sd);
                    // Walking from the fixed end in this direction, a border line is first met at
                    // the crossing ahead: counterclockwise the upper one on the left border, the
                    // lower one on the right, the right one on the top and the left one at the
                    // bottom; clockwise the other one each time.
                    double dSign = (SweepDirection.Counterclockwise == sd) ? 1 : -1;
                    // The crossings use the same formulas and signs as in _SetFirstPoint. Only the
                    // unflipped direction and the first point as the walk's start differ.
                    foreach (eCheckBorder checkBorder in lst)
                    {
                        if (eCheckBorder.eLeft == checkBorder)
                        {
                            Point leftPnt = _CalculateLeftPoint(m_FirstPnt, m_SecondPnt, newThirdPnt);

                            //left
                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X) &&
                                MathUtils.DLT(leftPnt.X, drawingInfo.BotLeftDrawingPoint.X))
                            {
                                double cx = drawingInfo.BotLeftDrawingPoint.X;
                                double cy = dSign * Math.Sqrt(Math.Pow(dRadius, 2) - Math.Pow(cx - centerPnt.X, 2)) + centerPnt.Y;

                                newThirdPnt.X = cx;
                                newThirdPnt.Y = cy;
                            }
                        }
                        else if (eCheckBorder.eRight == checkBorder)
                        {
                            //right
                            Point rightPnt = _CalculateRightPoint(m_FirstPnt, m_SecondPnt, newThirdPnt);
                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X) &&
                                (MathUtils.DGT(rightPnt.X, drawingInfo.TopRightDrawingPoint.X)))
                            {
                                double cx = drawingInfo.TopRightDrawingPoint.X;
                                double cy = -dSign * Math.Sqrt(Math.Pow(dRadius, 2) - Math.Pow(cx - centerPnt.X, 2)) + centerPnt.Y;

                                newThirdPnt.X = cx;
                                newThirdPnt.Y = cy;
                            }
                        }
                        else if (eCheckBorder.eTop == checkBorder)
                        {
                            //top
                            Point topPnt = _CalculateTopPoint(m_FirstPnt, m_SecondPnt, newThirdPnt);
                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y) &&
                                MathUtils.DGT(topPnt.Y, drawingInfo.TopRightDrawingPoint.Y))
                            {
                                double cy = drawingInfo.TopRightDrawingPoint.Y;
                                double cx = dSign * Math.Sqrt(Math.Pow(dRadius, 2) - Math.Pow(cy - centerPnt.Y, 2)) + centerPnt.X;

                                newThirdPnt.X = cx;
                                newThirdPnt.Y = cy;
                            }
                        }
                        else if (eCheckBorder.eBot == checkBorder)
                        {
                            //bot
                            Point botPnt = _CalculateBotPoint(m_FirstPnt, m_SecondPnt, newThirdPnt);
                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y) &&
                                MathUtils.DLT(botPnt.Y, drawingInfo.BotLeftDrawingPoint.Y))
                            {
                                double cy = drawingInfo.BotLeftDrawingPoint.Y;
                                double cx = -dSign * Math.Sqrt(Math.Pow(dRadius, 2) - Math.Pow(cy - centerPnt.Y, 2)) + centerPnt.X;

                                newThirdPnt.X = cx;
                                newThirdPnt.Y = cy;
                            }
                        }
                    }

                    // A border that misses the circle gives a NaN root, and the stored third point
                    // is then kept.
                    if (double.IsNaN(newThirdPnt.X) || double.IsNaN(newThirdPnt.Y))
                        return false;
                }
                else
                {
                    return false;
                }
            }

            m_ThirdPnt = newThirdPnt;
            return true;
        }
        
        /// <summary>
        /// Finds the smallest X on the arc. Either the circle's leftmost point (center minus
        /// radius, at angle π) lies on the arc, or the leftmost end does. The branches decide which
        /// from the halves the ends lie in, the large-arc flag and the sweep direction. No circle
        /// gives (0,0).
        /// </summary>
        private Point _CalculateLeftPoint(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Point leftPnt = new Point(0, 0);
            
            Point startPnt;
            Point endPnt;
            Point centerPnt;
            double dRadius;
            SweepDirection sd;
            bool bIsLargeArc;
            if (_CalcStartEndPnt(firstPnt, secondPnt, thirdPnt, out startPnt, out endPnt, out centerPnt, out dRadius, out sd, out bIsLargeArc))
            {
                // Both ends are in the right half. Example: ends at 80° and 280°: the short way
                // runs through 0° and stays right, while the large arc must pass 180°, so only the
                // large arc reaches the circle's leftmost point.
                if (MathUtils.DGE(startPnt.X, centerPnt.X) && MathUtils.DGE(endPnt.X, centerPnt.X))
                {
                    // правая дуга
                    if (bIsLargeArc)
                    {
                        leftPnt = centerPnt;
                        leftPnt.X -= dRadius;
                    }
                    else
                    {
                        // дуга меньше 180 градусов 
                        if (MathUtils.DLT(startPnt.X, endPnt.X))
                            leftPnt = startPnt;
                        else
                            leftPnt = endPnt;
                    }
                }
                else if (MathUtils.DLE(startPnt.X, centerPnt.X) && MathUtils.DLE(endPnt.X, centerPnt.X))
                {
                    // левая дуга
                    if((MathUtils.DLE(startPnt.Y, centerPnt.Y) && MathUtils.DGE(endPnt.Y, centerPnt.Y)) ||
                       (MathUtils.DLE(endPnt.Y, centerPnt.Y) && MathUtils.DGE(startPnt.Y, centerPnt.Y)))
                    {
                        // противоположные концы
                        if (bIsLargeArc)
                        {
                            // правая
                            if (MathUtils.DLT(startPnt.X, endPnt.X))
                                leftPnt = startPnt;
                            else
                                leftPnt = endPnt;
                        }
                        else
                        {
                            // левая
                            leftPnt = centerPnt;
                            // Both ends are in the left half, one above and one below the center.
                            // Example: 100° and 260°: the short arc of 160° runs through 180°, so
                            // the leftmost point is the circle's own.
                            leftPnt.X -= dRadius;
                        }
                    }
                    else
                    {
                        // та же сторона
                        if (bIsLargeArc)
                        {
                            // Both ends are in the left half on the same side of the center.
                            // Example: 100° and 170°: the short arc lies between them, while the
                            // large one goes round through 180°.
                            leftPnt = centerPnt;
                            leftPnt.X -= dRadius;
                        }
                        else
                        {
                            if (MathUtils.DLT(startPnt.X, endPnt.X))
                                leftPnt = startPnt;
                            else
                                leftPnt = endPnt;
                        }
                    }
                }
                else
                {
                    // крайние точки куда бы ни двигать и под каким бы углом дуга не простиралась
                    if ((MathUtils.DGE(startPnt.Y, centerPnt.Y) && MathUtils.DGE(endPnt.Y, centerPnt.Y)) ||
                                             (MathUtils.DLE(startPnt.Y, centerPnt.Y) && MathUtils.DLE(endPnt.Y, centerPnt.Y)))
                    {
                        // одна сторона
                        if (bIsLargeArc)
                        {
                            // The ends are in different halves but on the same side of the
                            // horizontal through the center. Example: 30° and 150°: the short way
                            // runs through 90° and misses 180°, and the large way passes it.
                            leftPnt = centerPnt;
                            leftPnt.X -= dRadius;
                        }
                        else
                        {
                            if (MathUtils.DLT(startPnt.X, endPnt.X))
                                leftPnt = startPnt;
                            else
                                leftPnt = endPnt;
                        }
                    }
                    else
                    {
                        // The ends are in opposite quadrants. From a start above the center, a
                        // counterclockwise sweep must pass 180° to get below, while a clockwise
                        // one passes 0°. From a start below, it is the other way round.
                        if (MathUtils.DGE(startPnt.Y, centerPnt.Y))
                        {
                            // pnt1 выше центра окружности
                            if (SweepDirection.Counterclockwise == sd)
                            {
                                // arc going left
                                leftPnt = centerPnt;
                                leftPnt.X -= dRadius;
                            }
                            else
                            {
                                if (MathUtils.DLT(startPnt.X, endPnt.X))
                                    leftPnt = startPnt;
                                else
                                    leftPnt = endPnt;
                            }
                        }
                        else
                        {
                            // pnt2 выше центра окружности
                            if (SweepDirection.Clockwise == sd)
                            {
                                // arc going left
                                leftPnt = centerPnt;
                                leftPnt.X -= dRadius;
                            }
                            else
                            {
                                if (MathUtils.DLT(startPnt.X, endPnt.X))
                                    leftPnt = startPnt;
                                else
                                    leftPnt = endPnt;
                            }
                        }
                    }
                }
            }

            return leftPnt;
        }

        /// <summary>
        /// Mirror of _CalculateLeftPoint for the largest X. The circle's rightmost point (center
        /// plus radius, at angle 0) replaces the leftmost point, and the larger end X replaces the
        /// smaller. No circle gives (0,0).
        /// </summary>
        private Point _CalculateRightPoint(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Point rightPnt = new Point(0, 0);

            Point startPnt;
            Point endPnt;
            Point centerPnt;
            double dRadius;
            SweepDirection sd;
            bool bIsLargeArc;
            if (_CalcStartEndPnt(
                firstPnt, secondPnt, thirdPnt, out startPnt, out endPnt, out centerPnt, out dRadius, out sd, out bIsLargeArc))
            {
                // Both ends are in the left half. Only a large arc goes round through angle 0.
                // Example: ends at 100° and 260° with the short way through 180° never reach the
                // right side.
                if (MathUtils.DLE(startPnt.X, centerPnt.X) && MathUtils.DLE(endPnt.X, centerPnt.X))
                {
                    // левая дуга
                    if (bIsLargeArc)
                    {
                        rightPnt = centerPnt;
                        rightPnt.X += dRadius;
                    }
                    else
                    {
                        // дуга меньше 180 градусов 
                        if (MathUtils.DGT(startPnt.X, endPnt.X))
                            rightPnt = startPnt;
                        else
                            rightPnt = endPnt;
                    }
                }
                else if (MathUtils.DGE(startPnt.X, centerPnt.X) && MathUtils.DGE(endPnt.X, centerPnt.X))
                {
                    // правая дуга
                    if ((MathUtils.DLE(startPnt.Y, centerPnt.Y) && MathUtils.DGE(endPnt.Y, centerPnt.Y)) ||
                        (MathUtils.DLE(endPnt.Y, centerPnt.Y) && MathUtils.DGE(startPnt.Y, centerPnt.Y)))
                    {
                        // противоположные концы
                        if (bIsLargeArc)
                        {
                            if (MathUtils.DGT(startPnt.X, endPnt.X))
                                rightPnt = startPnt;
                            else
                                rightPnt = endPnt;
                        }
                        else
                        {
                            // Both ends are in the right half, above and below the center. The
                            // short arc runs through 0°, so the circle's rightmost point is on it.
                            rightPnt = centerPnt;
                            rightPnt.X += dRadius;
                        }
                    }
                    else
                    {
                        // та же сторона
                        if (bIsLargeArc)
                        {
                            rightPnt = centerPnt;
                            rightPnt.X += dRadius;
                        }
                        else
                        {
                            if (MathUtils.DGT(startPnt.X, endPnt.X))
                                rightPnt = startPnt;
                            else
                                rightPnt = endPnt;
                        }
                    }
                }
                else
                {
                    // крайние точки куда бы ни двигать и под каким бы углом дуга не простиралась
                    if ((MathUtils.DGE(startPnt.Y, centerPnt.Y) && MathUtils.DGE(endPnt.Y, centerPnt.Y)) ||
                                             (MathUtils.DLE(startPnt.Y, centerPnt.Y) && MathUtils.DLE(endPnt.Y, centerPnt.Y)))
                    {
                        // одна сторона
                        if (bIsLargeArc)
                        {
                            rightPnt = centerPnt;
                            rightPnt.X += dRadius;
                        }
                        else
                        {
                            if (MathUtils.DGT(startPnt.X, endPnt.X))
                                rightPnt = startPnt;
                            else
                                rightPnt = endPnt;
                        }
                    }
                    else
                    {
                        // Ends in opposite quadrants. From a start above the center a clockwise
                        // sweep passes 0° to get below, and from a start below a counterclockwise
                        // sweep does.
                        if (MathUtils.DGE(startPnt.Y, centerPnt.Y))
                        {
                            // pnt1 выше центра окружности
                            if (SweepDirection.Counterclockwise == sd)
                            {
                                if (MathUtils.DGT(startPnt.X, endPnt.X))
                                    rightPnt = startPnt;
                                else
                                    rightPnt = endPnt;
                            }
                            else
                            {
                                // arc going right
                                rightPnt = centerPnt;
                                rightPnt.X += dRadius;
                            }
                        }
                        else
                        {
                            // pnt2 выше центра окружности
                            if (SweepDirection.Clockwise == sd)
                            {
                                if (MathUtils.DGT(startPnt.X, endPnt.X))
                                    rightPnt = startPnt;
                                else
                                    rightPnt = endPnt;
                            }
                            else
                            {
                                // arc going right
                                rightPnt = centerPnt;
                                rightPnt.X += dRadius;
                            }
                        }
                    }
                }
            }

            return rightPnt;
        }

        /// <summary>
        /// Finds the largest Y on the arc, treating larger Y as top. The circle's top (center plus
        /// radius in Y, at angle π/2) is on the arc or the higher end is chosen, with the same case
        /// structure as the left and right searches turned by 90°. No circle gives (0,0).
        /// </summary>
        private Point _CalculateTopPoint(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Point topPnt = new Point(0, 0);

            Point startPnt;
            Point endPnt;
            Point centerPnt;
            double dRadius;
            SweepDirection sd;
            bool bIsLargeArc;
            if (_CalcStartEndPnt(firstPnt, secondPnt, thirdPnt, out startPnt, out endPnt, out centerPnt, out dRadius, out sd, out bIsLargeArc))
            {
                // Both ends are in the lower half. Only a large arc goes round through π/2.
                // Example: ends at 200° and 340°, whose short arc runs through 270°.
                if (MathUtils.DLE(startPnt.Y, centerPnt.Y) && MathUtils.DLE(endPnt.Y, centerPnt.Y))
                {
                    // нижняя дуга
                    if (bIsLargeArc)
                    {
                        topPnt = centerPnt;
                        topPnt.Y += dRadius;
                    }
                    else
                    {
                        // дуга меньше 180 градусов 
                        if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                            topPnt = startPnt;
                        else
                            topPnt = endPnt;
                    }
                }
                else if (MathUtils.DGE(startPnt.Y, centerPnt.Y) && MathUtils.DGE(endPnt.Y, centerPnt.Y))
                {
                    // верхняя дуга
                    if ((MathUtils.DLE(startPnt.X, centerPnt.X) && MathUtils.DGE(endPnt.X, centerPnt.X)) ||
                         (MathUtils.DLE(endPnt.X, centerPnt.X) && MathUtils.DGE(startPnt.X, centerPnt.X)))
                    {
                        // противоположные концы
                        if (bIsLargeArc)
                        {
                            if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                topPnt = startPnt;
                            else
                                topPnt = endPnt;
                        }
                        else
                        {
                            // Both ends are in the upper half, on opposite sides of the vertical
                            // through the center. The short arc runs through 90°.
                            topPnt = centerPnt;
                            topPnt.Y += dRadius;
                        }
                    }
                    else
                    {
                        // та же сторона
                        if (bIsLargeArc)
                        {
                            topPnt = centerPnt;
                            topPnt.Y += dRadius;
                        }
                        else
                        {
                            if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                topPnt = startPnt;
                            else
                                topPnt = endPnt;
                        }
                    }
                }
                else
                {
                    // крайние точки куда бы ни двигать и под каким бы углом дуга не простиралась
                    if ((MathUtils.DGE(startPnt.X, centerPnt.X) && MathUtils.DGE(endPnt.X, centerPnt.X)) ||
                                             (MathUtils.DLE(startPnt.X, centerPnt.X) && MathUtils.DLE(endPnt.X, centerPnt.X)))
                    {
                        // одна сторона
                        if (bIsLargeArc)
                        {
                            topPnt = centerPnt;
                            topPnt.Y += dRadius;
                        }
                        else
                        {
                            if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                topPnt = startPnt;
                            else
                                topPnt = endPnt;
                        }
                    }
                    else
                    {
                        // Ends in opposite quadrants. From a start right of the center a
                        // counterclockwise sweep rises through 90° to reach the left side, and
                        // from a start on the left a clockwise sweep does.
                        if (MathUtils.DGE(startPnt.X, centerPnt.X))
                        {
                            // pnt1 правее центра окружности
                            if (SweepDirection.Counterclockwise == sd)
                            {
                                topPnt = centerPnt;
                                topPnt.Y += dRadius;
                            }
                            else
                            {
                                if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                    topPnt = startPnt;
                                else
                                    topPnt = endPnt;
                            }
                        }
                        else
                        {
                            // pnt2 правее центра окружности
                            if (SweepDirection.Clockwise == sd)
                            {
                                topPnt = centerPnt;
                                topPnt.Y += dRadius;
                            }
                            else
                            {
                                if (MathUtils.DGT(startPnt.Y, endPnt.Y))
                                    topPnt = startPnt;
                                else
                                    topPnt = endPnt;
                            }
                        }
                    }
                }
            }

            return topPnt;
        }

        /// <summary>
        /// Finds the smallest Y on the arc: the circle's bottom (center minus radius in Y, at angle
        /// 3π/2) or the lower end, with the same cases as the top search reflected. No circle gives
        /// (0,0).
        /// </summary>
        private Point _CalculateBotPoint(Point firstPnt, Point secondPnt, Point thirdPnt)
        {
            Point botPnt = new Point(0, 0);

            Point startPnt;
            Point endPnt;
            Point centerPnt;
            double dRadius;
            SweepDirection sd;
            bool bIsLargeArc;
            if (_CalcStartEndPnt(firstPnt, secondPnt, thirdPnt, out startPnt, out endPnt, out centerPnt, out dRadius, out sd, out bIsLargeArc))
            {
                // Both ends are in the upper half. Only a large arc goes round through 270°.
                // Example: the quarter arc (5,0)→(0,5) is small, so its lowest point is the end
                // (5,0).
                if (MathUtils.DGE(startPnt.Y, centerPnt.Y) && MathUtils.DGE(endPnt.Y, centerPnt.Y))
                {
                    // верхняя дуга
                    if (bIsLargeArc)
                    {
                        botPnt = centerPnt;
                        botPnt.Y -= dRadius;
                    }
                    else
                    {
                        // дуга меньше 180 градусов 
                        if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                            botPnt = startPnt;
                        else
                            botPnt = endPnt;
                    }
                }
                else if (MathUtils.DLE(startPnt.Y, centerPnt.Y) && MathUtils.DLE(endPnt.Y, centerPnt.Y))
                {
                    // нижняя дуга
                    if ((MathUtils.DLE(startPnt.X, centerPnt.X) && MathUtils.DGE(endPnt.X, centerPnt.X)) ||
                         (MathUtils.DLE(endPnt.X, centerPnt.X) && MathUtils.DGE(startPnt.X, centerPnt.X)))
                    {
                        // противоположные концы
                        if (bIsLargeArc)
                        {
                            if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                botPnt = startPnt;
                            else
                                botPnt = endPnt;
                        }
                        else
                        {
                            // Both ends are in the lower half, on opposite sides of the vertical
                            // through the center. The short arc runs through 270°.
                            botPnt = centerPnt;
                            botPnt.Y -= dRadius;
                        }
                    }
                    else
                    {
                        // та же сторона
                        if (bIsLargeArc)
                        {
                            botPnt = centerPnt;
                            botPnt.Y -= dRadius;
                        }
                        else
                        {
                            if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                botPnt = startPnt;
                            else
                                botPnt = endPnt;
                        }
                    }
                }
                else
                {
                    // крайние точки куда бы ни двигать и под каким бы углом дуга не простиралась
                    if ((MathUtils.DGE(startPnt.X, centerPnt.X) && MathUtils.DGE(endPnt.X, centerPnt.X)) ||
                                             (MathUtils.DLE(startPnt.X, centerPnt.X) && MathUtils.DLE(endPnt.X, centerPnt.X)))
                    {
                        // одна сторона
                        if (bIsLargeArc)
                        {
                            botPnt = centerPnt;
                            botPnt.Y -= dRadius;
                        }
                        else
                        {
                            if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                botPnt = startPnt;
                            else
                                botPnt = endPnt;
                        }
                    }
                    else
                    {
                        // Ends in opposite quadrants. From a start right of the center a clockwise
                        // sweep falls through 270°, and from a start on the left a
                        // counterclockwise sweep does.
                        if (MathUtils.DGE(startPnt.X, centerPnt.X))
                        {
                            // pnt1 правее центра окружности
                            if (SweepDirection.Counterclockwise == sd)
                            {
                                if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                    botPnt = startPnt;
                                else
                                    botPnt = endPnt;
                            }
                            else
                            {
                                botPnt = centerPnt;
                                botPnt.Y -= dRadius;
                            }
                        }
                        else
                        {
                            // pnt2 правее центра окружности
                            if (SweepDirection.Clockwise == sd)
                            {
                                if (MathUtils.DLT(startPnt.Y, endPnt.Y))
                                    botPnt = startPnt;
                                else
                                    botPnt = endPnt;
                            }
                            else
                            {
                                botPnt = centerPnt;
                                botPnt.Y -= dRadius;
                            }
                        }
                    }
                }
            }

            return botPnt;
        }
        
        /// <summary>
        /// Applies one named value to the arc. A whole point or one coordinate goes to that point's
        /// setter. A center moves all three points by the same offset. When asked, the relation for
        /// the changed grip is taken from the related geometry at the stored result, or dropped.
        /// Wrong value types and unknown names return false.
        /// </summary>
        private bool _SetProperty(
            string strPropertySystemName,
            object propertyValue,
            IDrawingInfo drawingInfo,
            IGeometry relatedGeometry,
            bool bUpdateDependencies)
        {
            // общедоступные свойства
            // свойство "первая точка"
            if (PropFirstPoint == strPropertySystemName)
            {
                // A value that is not a Point skips this block. No later name matches, so the
                // method ends with false.
                if (propertyValue is Point)
                {
                    // получаем присвоенное значение точки
                    Point newFirstPnt = (Point)propertyValue;

                    // пытаемся произвести установку
                    bool bRet = _SetFirstPoint(newFirstPnt, drawingInfo);

                    // This runs whether or not the setter succeeded. The relation is taken at the
                    // stored point, which after clamping may differ from the requested one, and
                    // after a refusal is the old point.
                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        // Without a related geometry, or when it is this arc, the relation stays
                        // null.
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_FirstPnt);

                        _SetRelation(
                            (int)GripIndexes.FirstPoint, relation, true);
                    }

                    return bRet;
                }
            }
            else if (PropFirstPointX == strPropertySystemName)
            {
                try
                {
                    // создаем новую точку с учетом полученного значения
                    Point newFirstPnt = m_FirstPnt;
                    newFirstPnt.X = Convert.ToDouble(propertyValue);

                    // пытаемся произвести установку
                    bool bRet = _SetFirstPoint(newFirstPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_FirstPnt);

                        _SetRelation(
                            (int)GripIndexes.FirstPoint, relation, true);
                    }

                    return bRet;
                }
                catch
                {
                    //travels the catch block if not a double or a decimal.
                }
            }
            else if (PropFirstPointY == strPropertySystemName)
            {
                try
                {
                    // создаем новую точку с учетом полученного значения
                    Point newFirstPnt = m_FirstPnt;
                    // Only Y is replaced; X keeps its stored value before the combined point goes
                    // to the same first-point setter.
                    newFirstPnt.Y = Convert.ToDouble(propertyValue);

                    // пытаемся произвести установку
                    bool bRet = _SetFirstPoint(newFirstPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_FirstPnt);

                        _SetRelation(
                            (int)GripIndexes.FirstPoint, relation, true);
                    }

                    return bRet;
                }
                catch
                {
                    //travels the catch block if not a double or a decimal.
                }
            }

            // свойство "вторая точка"
            if (PropSecondPoint == strPropertySystemName)
            {
                // The whole new second point goes to _SetSecondPoint, which refuses rather than
                // clamps when an extreme would pass a border.
                if (propertyValue is Point)
                {
                    // получаем присвоенное значение точки
                    Point newSecondPnt = (Point)propertyValue;

                    // пытаемся произвести установку
                    bool bRet = _SetSecondPoint(newSecondPnt, drawingInfo);

                    // The relation is taken at m_SecondPnt, which is the old point when the setter
                    // refused.
                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_SecondPnt);

                        _SetRelation(
                            (int)GripIndexes.SecondPoint, relation, true);
                    }

                    return bRet;
                }
            }
            else if (PropSecondPointX == strPropertySystemName)
            {
                try
                {
                    // создаем новую точку с учетом полученного значения
                    Point newSecondPnt = m_SecondPnt;
                    // Same conversion and failure path as for the first point's X, applied to the
                    // middle point.
                    newSecondPnt.X = Convert.ToDouble(propertyValue);

                    // пытаемся произвести установку
                    bool bRet = _SetSecondPoint(newSecondPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_SecondPnt);

                        _SetRelation(
                            (int)GripIndexes.SecondPoint, relation, true);
                    }

                    return bRet;
                }
                catch
                {
                    //travels the catch block if not a double or a decimal.
                }
            }
            else if (PropSecondPointY == strPropertySystemName)
            {
                try
                {
                    // создаем новую точку с учетом полученного значения
                    Point newSecondPnt = m_SecondPnt;
                    newSecondPnt.Y = Convert.ToDouble(propertyValue);

                    // пытаемся произвести установку
                    bool bRet = _SetSecondPoint(newSecondPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_SecondPnt);

                        _SetRelation(
                            (int)GripIndexes.SecondPoint, relation, true);
                    }

                    return bRet;
                }
                catch
                {
                    //travels the catch block if not a double or a decimal.
                }
            }

            // свойство "третья точка"
            if (PropThirdPoint == strPropertySystemName)
            {
                // The whole new third point goes to _SetThirdPoint, which may move it to a border
                // crossing.
                if (propertyValue is Point)
                {
                    // получаем присвоенное значение точки
                    Point newThirdPnt = (Point)propertyValue;

                    // пытаемся произвести установку
                    bool bRet = _SetThirdPoint(newThirdPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_ThirdPnt);

                        _SetRelation(
                            (int)GripIndexes.ThirdPoint, relation, true);
                    }

                    return bRet;
                }
            }
            else if (PropThirdPointX == strPropertySystemName)
            {
                try
                {
                    // создаем новую точку с учетом полученного значения
                    Point newThirdPnt = m_ThirdPnt;
                    // Same conversion and failure path as for the first point's X, applied to the
                    // end point.
                    newThirdPnt.X = Convert.ToDouble(propertyValue);

                    // пытаемся произвести установку
                    bool bRet = _SetThirdPoint(newThirdPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_ThirdPnt);

                        _SetRelation(
                            (int)GripIndexes.ThirdPoint, relation, true);
                    }

                    return bRet;
                }
                catch
                {
                    //travels the catch block if not a double or a decimal.
                }
            }
            else if (PropThirdPointY == strPropertySystemName)
            {
                try
                {
                    // создаем новую точку с учетом полученного значения
                    Point newThirdPnt = m_ThirdPnt;
                    newThirdPnt.Y = Convert.ToDouble(propertyValue);

                    // пытаемся произвести установку
                    bool bRet = _SetThirdPoint(newThirdPnt, drawingInfo);

                    if (bUpdateDependencies)
                    {
                        // если связанная с данным свойством геометрия не определена
                        // либо равна данному объекту геометрии, то принудительно удаляем
                        // связанные с данным свойством геометрии
                        IGeometryRelation relation = null;
                        if ((relatedGeometry != null) && (relatedGeometry != this))
                            relation = relatedGeometry.GetRelation(m_ThirdPnt);

                        _SetRelation(
                            (int)GripIndexes.ThirdPoint, relation, true);
                    }

                    return bRet;
                }
                catch
                {
                    //travels the catch block if not a double or a decimal.
                }
            }

            // свойство "центральная точка"
            if (PropCenterPoint == strPropertySystemName)
            {
                // The requested center is compared with the center computed from the current
                // points. With no circle there is nothing to translate, and the method falls
                // through to false.
                if (propertyValue is Point)
                {
                    // получаем присвоенное значение точки
                    Point newCenterPnt = (Point)propertyValue;

                    // проверяем центр есть ли радиус
                    Point sysCenter;
                    double dRadius;
                    if (_CalculateRadiusAndCenter(
                        m_FirstPnt, m_SecondPnt, m_ThirdPnt, out sysCenter, out dRadius))
                    {
                        Vector newCenterOffset = newCenterPnt - sysCenter;
                        Point newFirstPnt = m_FirstPnt + newCenterOffset;
                        Point newSecondPnt = m_SecondPnt + newCenterOffset;
                        // In a limited drawing, each border is measured on these translated
                        // points, and the center is pushed back by the overshoot. Example: radius
                        // 1 at center (−0.8,0) has left extreme −1.8, so a left border at −1.5
                        // shifts the center by 0.3 to (−0.5,0). All shifts are measured before any
                        // is applied, so shifts from opposite borders add.
                        Point newThirdPnt = m_ThirdPnt + newCenterOffset;

                        #region Обработка цилиндра
                        // если есть цилиндр (информация о рисунке) необходимо проверить,
                        // что вставленная геометрия не вылезает за его границы
                        if ((drawingInfo != null) && (drawingInfo.IsLimited))
                        {
                            // левый
                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X))
                            {
                                // проверяем левый
                                if (MathUtils.DLT(_CalculateLeftPoint(newFirstPnt, newSecondPnt, newThirdPnt).X, drawingInfo.BotLeftDrawingPoint.X))
                                    newCenterPnt.X += drawingInfo.BotLeftDrawingPoint.X - _CalculateLeftPoint(newFirstPnt, newSecondPnt, newThirdPnt).X;
                            }

                            // нижний
                            if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y))
                            {
                                // проверяем нижний
                                if (MathUtils.DLT(_CalculateBotPoint(newFirstPnt, newSecondPnt, newThirdPnt).Y, drawingInfo.BotLeftDrawingPoint.Y))
                                    newCenterPnt.Y += drawingInfo.BotLeftDrawingPoint.Y - _CalculateBotPoint(newFirstPnt, newSecondPnt, newThirdPnt).Y;
                            }

                            // правый
                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X))
                            {
                                // проверяем правый
                                if (MathUtils.DGT(_CalculateRightPoint(newFirstPnt, newSecondPnt, newThirdPnt).X, drawingInfo.TopRightDrawingPoint.X))
                                    newCenterPnt.X += drawingInfo.TopRightDrawingPoint.X - _CalculateRightPoint(newFirstPnt, newSecondPnt, newThirdPnt).X;
                            }

                            // верхний
                            if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y))
                            {
                                // проверяем верхний
                                if (MathUtils.DGT(_CalculateTopPoint(newFirstPnt, newSecondPnt, newThirdPnt).Y, drawingInfo.TopRightDrawingPoint.Y))
                                    newCenterPnt.Y += drawingInfo.TopRightDrawingPoint.Y - _CalculateTopPoint(newFirstPnt, newSecondPnt, newThirdPnt).Y;
                            }
                        }
                        #endregion

                        // присваиваем новые координаты точкам
                        newCenterOffset = newCenterPnt - sysCenter;
                        // The offset is recomputed after any border shifts, and the points are
                        // written directly, without the per-point setters and their clamping.
                        m_FirstPnt += newCenterOffset;
                        m_SecondPnt += newCenterOffset;
                        m_ThirdPnt += newCenterOffset;

                        if (bUpdateDependencies)
                        {
                            // если связанная геометрия не определена
                            // либо равна данному объекту геометрии, то принудительно удаляем
                            // связанные с точкой геометрии
                            IGeometryRelation relation = null;
                            // The center relation is taken at the center recomputed from the moved
                            // points.
                            if ((relatedGeometry != null) && (relatedGeometry != this))
                                relation = relatedGeometry.GetRelation(CenterPoint);

                            _SetRelation(
                                (int)GripIndexes.CenterPoint, relation, true);

                            // и удаляем все зависимости для всех точек
                            _SetRelation((int)GripIndexes.FirstPoint, null, true);
                            // All three points moved together, so their own relations are dropped
                            // in favour of the center's.
                            _SetRelation((int)GripIndexes.SecondPoint, null, true);
                            _SetRelation((int)GripIndexes.ThirdPoint, null, true);
                        }

                        // Returns true whenever a circle existed, even if border shifts moved the
                        // center away from the requested one.
                        return true;
                    }
                }
            }

            // Reached for unknown names, non-Point values for whole points or the center, failed
            // coordinate conversions, and collinear points during a center change.
            return false;
        }
    }
}
