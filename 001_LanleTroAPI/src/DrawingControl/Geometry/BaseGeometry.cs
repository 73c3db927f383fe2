/*
 * Abstract base for drawable geometries, holding what every subclass shares: a per-instance Guid,
 * selection, hover and read-only flags, and a table of relations to other geometries keyed by grip
 * index. Subclasses supply drawing, hit-testing, grip editing, moving and cloning through the
 * abstract members. The two base properties, Readonly and Can be selected, can also be read and
 * written through their display strings with GetPropertyValue and SetPropertyValue. Only
 * SetPropertyValue raises PropertyChanged; the plain setters just store the value. Relations are
 * matched by the related geometry's Guid, and relations flagged as internal composite ones survive
 * _RemoveRelations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using JetBrains.Annotations;
using LanleTroAPI.DrawingControl.Enums;
using LanleTroAPI.DrawingControl.Interfaces;

namespace LanleTroAPI.DrawingControl.Geometry {

    public abstract class BaseGeometry : IGeometry, INotifyPropertyChanged {
        private PlacementInAreaState _placementInAreaState = PlacementInAreaState.Inside;
        private string _name = "BaseGeometry";
        private bool _canBeSelected = true;
        private bool _isReadOnly;
        private bool _isSelected;
        private bool _isMouseHover;
        private string _note;
        #region Properties
        /// <summary>
        /// Assigned once when the instance is created; relations identify the geometry they point
        /// to by this value.
        /// </summary>
        public Guid GeometryGuid { get; } = Guid.NewGuid();

        public PlacementInAreaState PlacementInAreaState {
            get { return _placementInAreaState; }
            set {
                if (!Equals(value, _placementInAreaState))
                    _placementInAreaState = value;
            }
        }

        public string Name {
            get { return _name; }
            set {
                if (!string.Equals(value, _name))
                    _name = value;
            }
        }

        /// <summary>
        /// Key is a grip index, value is the relations attached to that grip; a key may map to
        /// null, which the methods below either skip or replace with an empty list.
        /// </summary>
        public Dictionary<int, List<IGeometryRelation>> Dependencies { get; } = new Dictionary<int, List<IGeometryRelation>>();

        public bool IsReadOnly {
            get { return _isReadOnly; }
            set {
                if (!value.Equals(_isReadOnly))
                    _isReadOnly = value;
            }
        }

        public bool CanBeSelected {
            get { return _canBeSelected; }
            set {
                if (value != _canBeSelected) {
                    _canBeSelected = value;
                    // Writes the field rather than the virtual IsSelected setter, so a subclass
                    // override of IsSelected does not run when selection is switched off.
                    if (!_canBeSelected) {
                        if (_isSelected)
                            _isSelected = false;
                    }
                }
            }
        }

        public virtual bool IsSelected {
            get { return _isSelected; }
            set {
                if (!value.Equals(_isSelected))
                    _isSelected = value;
            }
        }

        public virtual bool IsMouseHover {
            get { return _isMouseHover; }
            set {
                if (!value.Equals(_isMouseHover))
                    _isMouseHover = value;
            }
        }

        public string Note {
            get { return _note; }
            set {
                if (Equals(value, _note)) return;
                _note = value;
            }
        }

        public virtual ICompositeGeometry CompositeGeometry => null;

        /// <summary>
        /// These strings are both the names shown to the user and the keys that GetPropertyValue
        /// and SetPropertyValue compare against, so changing one changes both.
        /// </summary>
        public static string PropReadonly { get { return "Readonly"; } }
        public static string PropCanBeSelected { get { return "Can be selected"; } }

        public abstract bool IsInitialized { get; }
        #endregion
        public abstract void BoundBox(out Point botLeftPnt, out Point topRightPnt);
        public abstract bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null);
        public abstract void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc);
        public abstract Dictionary<IGeometryGripPoint, Point> GetGripPoints();
        public abstract bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null);
        public abstract PlacementInAreaState GetPlacementState(Rect rectangle);
        public abstract Point GetNearestPoint(Point globalPnt);
        public abstract void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo);
        public IGeometry Clone() {
            var oldToNewGeometryMap = new Dictionary<IGeometry, IGeometry>();
            // A new empty map is made for a single clone; to clone several related geometries
            // together, call the overload with one shared map.
            return Clone(ref oldToNewGeometryMap);
        }
        public IGeometry Clone(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap) {
            return _CloneGeometry(ref oldToNewGeometryMap);
        }
        protected abstract IGeometry _CloneGeometry(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap);
        
        protected virtual void _CopyProperties(BaseGeometry geom) {
            if (geom == null) return;
            // Only IsReadOnly is copied here; subclasses call this and copy their own fields.
            IsReadOnly = geom.IsReadOnly;
        }

        #region Display properties
        public virtual List<string> GetDisplayProperties() {
            var res = new List<string> {
                PropReadonly,
                PropCanBeSelected
            };
            return res;
        }

        public abstract List<string> GetDisplayGeometryProperties();
        #endregion
        #region Move functions
        public abstract bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies);
        #endregion
        #region Relations functions
        public abstract IGeometryRelation GetRelation(Point pointOnGeom);
        public abstract bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom);
        #endregion
        #region Dependencies

        /// <summary>
        /// Returns the boxed flag for the two base names and null for any other name, which
        /// overrides can check before falling back to their own properties.
        /// </summary>
        public virtual object GetPropertyValue(string strPropertySystemName) {
            if (PropReadonly == strPropertySystemName)
                return _isReadOnly;
            if (PropCanBeSelected == strPropertySystemName)
                return _canBeSelected;
            return null;
        }

        public virtual bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, IDrawingInfo drawingInfo, IGeometry relatedGeometry) {
            // While read-only, the only property that can still be set is Readonly itself, so a
            // locked geometry can still be unlocked.
            if (IsReadOnly && PropReadonly != strPropertySystemName) return false;
            bool res = _SetPropertyValue(strPropertySystemName, propertyValue, drawingInfo);
            // The display string is passed as the property name, so listeners see "Readonly" or
            // "Can be selected" rather than the C# property names.
            if (res && bNotifyPropertyChanged) OnPropertyChanged(strPropertySystemName);
            return res;
        }

        private bool _SetPropertyValue(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo) {
            if (PropReadonly == strPropertySystemName) {
                try {
                    // Convert.ToBoolean turns null into false and accepts "true" or "false"
                    // strings; a value such as "yes" throws, and the catch lets the method fall
                    // through and return false.
                    _isReadOnly = Convert.ToBoolean(propertyValue);
                    return true;
                }
                catch {
                    // ignored
                }
            }
            else if (PropCanBeSelected == strPropertySystemName) {
                try {
                    // Goes through the setter, so turning selection off clears the selected flag.
                    CanBeSelected = Convert.ToBoolean(propertyValue);
                    return true;
                }
                catch {
                    // ignored
                }
            }
            return false;
        }

        public void RemoveDependency(IGeometry geom) {
            if (geom == null) return;
            // Only the lists are changed, never the dictionary, so enumerating Keys while removing
            // is allowed.
            foreach (var iDependByGripPnt in Dependencies.Keys) {
                List<IGeometryRelation> relations = Dependencies[iDependByGripPnt];
                if (relations == null) continue;
                // Matches are collected first because removing from a List while enumerating it
                // with foreach would throw.
                var mustRemoveList = new List<IGeometryRelation>();
                foreach (var relation in relations) {
                    if (relation != null && relation.GeometryGuid == geom.GeometryGuid)
                        mustRemoveList.Add(relation);
                }
                foreach (var r in mustRemoveList) {
                    Dependencies[iDependByGripPnt].Remove(r);
                }
            }
        }
        public abstract void OnDependencyFired(IGeometry geom);
        #endregion
        /// <summary> получить точку, ограниченную размерами чертежа </summary>
        protected Point _GetPointInsideDrawing(Point pnt, IDrawingInfo drawingInfo) {
            Point res = pnt;
            // Each side is clamped on its own, and a NaN bound turns that side off. Example:
            // bounds (0,0) to (100,50) and pnt (120,-5) give (100,0); with TopRightDrawingPoint.X
            // NaN the result is (120,0).
            if (drawingInfo != null && drawingInfo.IsLimited) {
                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X) && MathUtils.DLT(res.X, drawingInfo.BotLeftDrawingPoint.X))
                    res.X = drawingInfo.BotLeftDrawingPoint.X;
                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y) && MathUtils.DLT(res.Y, drawingInfo.BotLeftDrawingPoint.Y))
                    res.Y = drawingInfo.BotLeftDrawingPoint.Y;
                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X) && MathUtils.DGT(res.X, drawingInfo.TopRightDrawingPoint.X))
                    res.X = drawingInfo.TopRightDrawingPoint.X;
                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y) && MathUtils.DGT(res.Y, drawingInfo.TopRightDrawingPoint.Y))
                    res.Y = drawingInfo.TopRightDrawingPoint.Y;
            }
            return res;
        }
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void _SetRelation(int iGripIndex, IGeometryRelation relation, bool bClearOldRelation) {
            // A missing or null list is replaced with an empty one first, so the removal and
            // lookup below always have a list to work on.
            if (!Dependencies.ContainsKey(iGripIndex) ||
                Dependencies[iGripIndex] == null)
                Dependencies[iGripIndex] = new List<IGeometryRelation>();
            // Clearing runs before the add, so with bClearOldRelation the grip ends up holding the
            // new relation plus any internal composite relations.
            if (bClearOldRelation) _RemoveRelations(iGripIndex);
            if (relation != null) {
                // At most one relation per target Guid is kept on a grip; if one is already there,
                // the old object stays and the new one is dropped.
                var old = Dependencies[iGripIndex].FirstOrDefault(r => r.GeometryGuid == relation.GeometryGuid);
                if (old == null)
                    Dependencies[iGripIndex].Add(relation);
            }
        }

        protected void _RemoveRelations(int iGripIndex) {
            if (!Dependencies.ContainsKey(iGripIndex) ||
                Dependencies[iGripIndex] == null)
                Dependencies[iGripIndex] = new List<IGeometryRelation>();
            var clearRel = new List<IGeometryRelation>();
            foreach (var rel in Dependencies[iGripIndex]) {
                if (rel == null) continue;
                // Internal composite relations are kept so that clearing a grip's user relations
                // does not break the links within a composite geometry.
                if (rel.IsInternalCompositeRelation)
                    continue;
                clearRel.Add(rel);
            }
            foreach (var clr in clearRel) {
                if (clr == null) continue;
                Dependencies[iGripIndex].Remove(clr);
            }
        }
        #endregion
    }
}
