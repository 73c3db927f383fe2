/*
 * Hosts an interactive 2D drawing canvas in WPF. It turns mouse, wheel, keyboard and drag-and-drop
 * input on a DrawingDocument into shape creation, selection, grip editing, moving, panning and
 * zooming, and it renders the document through child visuals. Screen points and model points are
 * converted by _GetGlobalPoint and GetLocalPoint, using Scale and an offset made of a committed
 * part plus an in-progress pan part, with model Y pointing up. Each pointer path runs
 * _GetSnapPoint when any snap flag is on, so clicks and previews use the snapped point. The create
 * and move commands arm a mode that the following left clicks complete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using LanleTroAPI.DrawingControl.Interfaces;
using LanleTroAPI.DrawingControl.Commands;
using LanleTroAPI.DrawingControl.Geometry;

namespace LanleTroAPI.DrawingControl.Controls
{
    public class DrawingControl : FrameworkElement, ICoordinateSystem, ISelectionDisplayParameters
    {
        #region fields
        /// <summary>
        /// Committed pan offset in scaled pixels. It is added to the Y-flipped screen point before
        /// dividing by Scale. Loaded, the wheel handler, mouse-up and centring write it.
        /// </summary>
        private Vector _offsetVector = new Vector(0, 0);
        /// <summary>
        /// Offset of a middle-button pan still in progress. GetOffset adds it to _offsetVector, and
        /// releasing the middle button folds it into _offsetVector and zeroes it.
        /// </summary>
        private Vector _tempOffsetVector = new Vector(0, 0);
        /// <summary>
        /// Screen point where the middle button went down. Each move measures the whole pan from
        /// here, not from the previous move.
        /// </summary>
        private Point _middleBtnPressedPoint;

        // Визуализация зарисованных примитивов
        private readonly List<GeometryVisualWrapper> _geometryWrappers = new List<GeometryVisualWrapper>();

        // Рисование выбранных ручек
        private readonly List<GripVisualWrapper> _selectedGeometryGripWrappers = new List<GripVisualWrapper>();

        /// <summary>
        /// Grip picked by one left click and placed by the next. While it is set, mouse moves drag
        /// it and hover detection is off. Rebuilding the grips, switching to read-only and a
        /// document turning limited all reset it.
        /// </summary>
        private GripVisualWrapper _selectedGripPoint;

        // Рисование перетаскиваемого примитива
        private readonly DraggedGeometryVisualWrapper _draggedGeometryWrapper;
        /// <summary>
        /// Geometry being dragged in from outside. OnDragOver sets it for the preview, and OnDrop
        /// and OnDragLeave clear it. While it is set, hover detection is off and the snap marker
        /// may show.
        /// </summary>
        private IGeometry _draggedGeometry;

        // Геометрия под мышью
        private IGeometry _mouseHoverGeometry;

        // Точка захвата
        private Point _snapPoint;
        /// <summary>
        /// True only when the latest input event snapped. OnRender shows the marker at _snapPoint
        /// only if this is set and a shape, a grip or a drag is in progress.
        /// </summary>
        private bool _snapIsSet;
        // Рисование точки захвата
        private readonly SnapPointVisual _snapPointVisual;

        // Move selection without grip points, which mean COPY
        private bool _inSelectionMove;
        /// <summary>
        /// Move mode takes two left clicks. The first stores _prevMovePoint and sets this flag, and
        /// the second applies the last step and ends the mode. Mouse moves in between shift the
        /// selection step by step.
        /// </summary>
        private bool _isPrevMovePointSet;
        private Point _prevMovePoint;

        #endregion

        #region construction

        /// <summary>
        /// Builds the two permanent child visuals, the commands and the load and resize hooks.
        /// Geometry and grip visuals are added later, as the document and selection change.
        /// </summary>
        public DrawingControl()
        {
            // Without focus the control gets no key events, so Escape could not cancel.
            // _AddNewGeometry also calls Focus for the same reason.
            this.Focusable = true;

            // SnapPointVisual
            _snapPointVisual = new SnapPointVisual(this);
            // Each child is added both as a logical and as a visual child and must be removed the
            // same way. VisualChildrenCount always counts these two permanent children.
            AddLogicalChild(_snapPointVisual);
            AddVisualChild(_snapPointVisual);

            // DragDrop
            this.AllowDrop = true;

            // DraggedGeometry
            _draggedGeometryWrapper = new DraggedGeometryVisualWrapper(this);
            AddLogicalChild(_draggedGeometryWrapper);
            AddVisualChild(_draggedGeometryWrapper);

            #region command

            // All five create commands share one CanExecute, which refuses while read-only or when
            // there is no Document.
            CreateLineCommand = new BaseCommand(_CreateLine, _CanExecuteCommand);
            CreateCircleCommand = new BaseCommand(_CreateCircle, _CanExecuteCommand);
            CreateArcCommand = new BaseCommand(_CreateArc, _CanExecuteCommand);
            CreateEllipseCommand = new BaseCommand(_CreateEllipse, _CanExecuteCommand);
            CreateTextCommand = new BaseCommand(_CreateText, _CanExecuteCommand);

            // Delete and move also need a non-empty selection to be enabled.
            DeleteSelectedGeometryCommand = new BaseCommand(_DeleteSelectedGeometry, _CanExecute_DeleteSelectedGeometry);

            // Only arms move mode. The selection changes later, on mouse moves and on the second
            // left click.
            MoveSelectionCommand = new BaseCommand(_MoveSelection, _CanExecute_Move);

            #endregion
            // Loaded sets the initial offset from ActualHeight. SizeChanged keeps a limited sheet
            // centred when the control is resized.
            Loaded += DrawingControl_Loaded;
            SizeChanged += DrawingControl_SizeChanged;
        } // constructor

        #endregion

        #region DependencyProperties
        // Масштаб
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            "Scale",
            typeof(double), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                1.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (OnScaleChanged), CoerceScale));
        public double Scale {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Keeps Scale positive, because the coordinate transforms divide by it. NaN becomes 1, and
        /// any value at or below 0.1 by MathUtils.DLE becomes 0.1, so halving 0.1 with the wheel
        /// stays at 0.1. There is no upper bound.
        /// </summary>
        private static object CoerceScale(DependencyObject d, object value)
        {
            double k = (double)value;
            if (double.IsNaN(k)) 
                return 1.0;
            if (MathUtils.DLE(k, 0.1)) 
                return 0.1;
            return k;
        }

        // Цвет фона
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
            "Background", 
            typeof(Brush), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                null, 
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));
        /// <summary>
        /// Painted over the whole RenderSize at the start of every render. With the default null,
        /// no fill is drawn.
        /// </summary>
        public Brush Background {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        // Режим "только для чтения"
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", 
            typeof(bool), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                false,
                OnIsReadOnlyPropertyChanged));
        public bool IsReadOnly {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        /// <summary>
        /// Static change hook that passes the old and new flags to the instance handler of the
        /// control that changed.
        /// </summary>
        private static void OnIsReadOnlyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DrawingControl grip = sender as DrawingControl;
            if (grip != null) grip.OnIsReadOnlyPropetyChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        // Отображение сетки
        public static readonly DependencyProperty GridOnProperty = DependencyProperty.Register(
            "GridOn", 
            typeof(bool), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Besides drawing the grid, this flag also gates grid snapping: GridSnapOn has no effect
        /// while it is false.
        /// </summary>
        public bool GridOn {
            get { return (bool)GetValue(GridOnProperty); }
            set { SetValue(GridOnProperty, value); }
        }

        // Размер ячейки сетки
        public static readonly DependencyProperty GridCellSizeProperty = DependencyProperty.Register(
            "GridCellSize", 
            typeof(uint), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                (uint)20,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (OnGridCellSizeChanged), CoerceGridCellSize));
        public uint GridCellSize {
            get { return (uint)GetValue(GridCellSizeProperty); }
            set { SetValue(GridCellSizeProperty, value); }
        }
        private static void OnGridCellSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// A zero cell would make the grid loops and grid snapping divide by zero, so 0 is raised
        /// to 1. Any other value is kept.
        /// </summary>
        private static object CoerceGridCellSize(DependencyObject d, object value)
        {
            uint k = (uint)value;

            if (k == 0)
                k = 1;
            return k;
        }

        // Цвет сетки
        public static readonly DependencyProperty GridColorProperty = DependencyProperty.Register(
            "GridColor", 
            typeof(Color), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                Colors.LightGray,
                FrameworkPropertyMetadataOptions.AffectsRender));
        public Color GridColor {
            get { return (Color)GetValue(GridColorProperty); }
            set { SetValue(GridColorProperty, value); }
        }

        // Положение курсора мыши в глобальных координатах
        public static readonly DependencyPropertyKey MousePointPropertyKey = DependencyProperty.RegisterReadOnly(
            "MousePoint",
            typeof(Point), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                new Point(0, 0),
                FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty MousePointProperty = MousePointPropertyKey.DependencyProperty;
        /// <summary>
        /// Model point under the cursor, before snapping, updated on mouse move, drag-over and
        /// drop. The setter is protected and writes through the read-only property key.
        /// </summary>
        public Point MousePoint {
            get { return (Point)GetValue(MousePointProperty); }
            protected set { SetValue(MousePointPropertyKey, value); }
        }

        // Рисунок
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
            "Document", 
            typeof(DrawingDocument), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnDocumentPropertyChanged));
        public DrawingDocument Document {
            get { return (DrawingDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// Forwards to OnDocumentChanged, which moves the PropertyChanged subscription from the old
        /// document to the new one.
        /// </summary>
        private static void OnDocumentPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DrawingControl grip = sender as DrawingControl;
            if (grip != null) grip.OnDocumentChanged(e.OldValue as DrawingDocument, e.NewValue as DrawingDocument);
        }

        // Параметры отображения (для ISelectionDisplayParameters)

        // Цвет обводки выбранной геометрии
        public static readonly DependencyProperty SelectedGeometryBorderColorProperty = DependencyProperty.Register(
            "SelectedGeometryBorderColor", 
            typeof(Color), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                Colors.Green,
                FrameworkPropertyMetadataOptions.AffectsRender));
        public Color SelectedGeometryBorderColor {
            get { return (Color)GetValue(SelectedGeometryBorderColorProperty); }
            set { SetValue(SelectedGeometryBorderColorProperty, value); }
        }

        // Цвет заливки выбранной геометрии
        public static readonly DependencyProperty SelectedGeometryFillColorProperty = DependencyProperty.Register(
            "SelectedGeometryFillColor", 
            typeof(Color), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                Colors.LightGreen,
                FrameworkPropertyMetadataOptions.AffectsRender));
        public Color SelectedGeometryFillColor {
            get { return (Color)GetValue(SelectedGeometryFillColorProperty); }
            set { SetValue(SelectedGeometryFillColorProperty, value); }
        }

        // Толщина пера при заливке выбранной геометрии
        public static readonly DependencyProperty SelectedGeometryBorderThicknessProperty = DependencyProperty.Register(
            "SelectedGeometryBorderThickness", 
            typeof(double), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                4.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (OnSelectedGeometryBorderThicknessChanged), CoerceSelectedGeometryBorderThickness));
        public double SelectedGeometryBorderThickness {
            get { return (double)GetValue(SelectedGeometryBorderThicknessProperty); }
            set { SetValue(SelectedGeometryBorderThicknessProperty, value); }
        }
        private static void OnSelectedGeometryBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// NaN becomes 1.0, and anything at or below 0.01 becomes 0.01, so the pen width is never
        /// zero or negative. The hover and grip border thickness coercions use the same limits.
        /// </summary>
        private static object CoerceSelectedGeometryBorderThickness(DependencyObject d, object value)
        {
            double k = (double)value;
            if (double.IsNaN(k)) return 1.0;
            double min = 0.01;
            if (MathUtils.DLE(k, min)) return min;
            return k;
        }

        // Цвет обводки под мышью
        public static readonly DependencyProperty MouseHoverGeometryBorderColorProperty = DependencyProperty.Register(
            "MouseHoverGeometryBorderColor", 
            typeof(Color), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                Colors.BlueViolet,
                FrameworkPropertyMetadataOptions.AffectsRender));
        public Color MouseHoverGeometryBorderColor {
            get { return (Color)GetValue(MouseHoverGeometryBorderColorProperty); }
            set { SetValue(MouseHoverGeometryBorderColorProperty, value); }
        }

        // Толщина пера под мышью
        public static readonly DependencyProperty MouseHoverGeometryBorderThicknessProperty = DependencyProperty.Register(
            "MouseHoverGeometryBorderThickness", 
            typeof(double), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                8.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (OnMouseHoverGeometryBorderThicknessChanged), CoerceMouseHoverGeometryBorderThickness));
        public double MouseHoverGeometryBorderThickness {
            get { return (double)GetValue(MouseHoverGeometryBorderThicknessProperty); }
            set { SetValue(MouseHoverGeometryBorderThicknessProperty, value); }
        }
        private static void OnMouseHoverGeometryBorderThicknessChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceMouseHoverGeometryBorderThickness(DependencyObject d, object value)
        {
            double k = (double)value;
            if (double.IsNaN(k)) return 1.0;
            double min = 0.01;
            if (MathUtils.DLE(k, min)) return min;
            return k;
        }

        // Дистанция аппроксимации под мышью
        public static readonly DependencyProperty MouseHoverDistanceProperty = DependencyProperty.Register(
            "MouseHoverDistance", 
            typeof(double), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                5.0,
                OnMouseHoverDistanceChanged, CoerceMouseHoverDistance));
        public double MouseHoverDistance {
            get { return (double)GetValue(MouseHoverDistanceProperty); }
            set { SetValue(MouseHoverDistanceProperty, value); }
        }
        private static void OnMouseHoverDistanceChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Unlike the other numeric coercions, negative values become 0 rather than a positive
        /// minimum. NaN becomes 1.0.
        /// </summary>
        private static object CoerceMouseHoverDistance(DependencyObject d, object value)
        {
            double k = (double)value;
            if (double.IsNaN(k)) return 1.0;
            if (MathUtils.DLE(k, 0)) k = 0;
            return k;
        }

        // Размер маркера ручек
        public static readonly DependencyProperty GripSizeProperty = DependencyProperty.Register(
            "GripSize", 
            typeof(double), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                8.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (OnGripSizeChanged), CoerceGripSize));
        public double GripSize {
            get { return (double)GetValue(GripSizeProperty); }
            set { SetValue(GripSizeProperty, value); }
        }
        private static void OnGripSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Grip markers are kept at a size of at least 1.0. NaN also becomes 1.0.
        /// </summary>
        private static object CoerceGripSize(DependencyObject d, object value)
        {
            double k = (double)value;
            if (double.IsNaN(k)) return 1.0;
            double min = 1.0;
            if (MathUtils.DLE(k, min)) return min;
            return k;
        }

        // Цвет обводки маркера ручек
        public static readonly DependencyProperty GripBorderColorProperty = DependencyProperty.Register(
            "GripBorderColor", 
            typeof(Color), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                Colors.Blue,
                FrameworkPropertyMetadataOptions.AffectsRender));
        public Color GripBorderColor {
            get { return (Color)GetValue(GripBorderColorProperty); }
            set { SetValue(GripBorderColorProperty, value); }
        }

        // Цвет заливки маркера ручек
        public static readonly DependencyProperty GripFillColorProperty = DependencyProperty.Register(
            "GripFillColor", 
            typeof(Color), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                Colors.LightBlue,
                FrameworkPropertyMetadataOptions.AffectsRender));
        public Color GripFillColor {
            get { return (Color)GetValue(GripFillColorProperty); }
            set { SetValue(GripFillColorProperty, value); }
        }

        // Толщина обводки маркера ручек
        public static readonly DependencyProperty GripBorderThicknessProperty = DependencyProperty.Register(
            "GripBorderThickness", 
            typeof(double), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                4.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (OnGripBorderThicknessChanged), CoerceGripBorderThickness));
        public double GripBorderThickness {
            get { return (double)GetValue(GripBorderThicknessProperty); }
            set { SetValue(GripBorderThicknessProperty, value); }
        }
        private static void OnGripBorderThicknessChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceGripBorderThickness(DependencyObject d, object value)
        {
            double k = (double)value;
            if (double.IsNaN(k)) return 1.0;
            double min = 0.01;
            if (MathUtils.DLE(k, min)) return min;
            return k;
        }

        // Захват на решетку
        public static readonly DependencyProperty GridSnapOnProperty = DependencyProperty.Register(
            "GridSnapOn", 
            typeof(bool), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                false));
        /// <summary>
        /// Checked together with GridOn in _GetSnapPoint. The four corner nodes of the grid cell
        /// around the cursor become snap candidates.
        /// </summary>
        public bool GridSnapOn {
            get { return (bool)GetValue(GridSnapOnProperty); }
            set { SetValue(GridSnapOnProperty, value); }
        }

        // Цепляться за ручки
        public static readonly DependencyProperty GripsSnapOnProperty = DependencyProperty.Register(
            "GripsSnapOn", 
            typeof(bool), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                false));
        /// <summary>
        /// Adds the grip points of each unselected, initialized geometry as snap candidates.
        /// Geometry tied to the selection is left out.
        /// </summary>
        public bool GripsSnapOn {
            get { return (bool)GetValue(GripsSnapOnProperty); }
            set { SetValue(GripsSnapOnProperty, value); }
        }

        // За геометрию
        public static readonly DependencyProperty NearestGeometrySnapOnProperty = DependencyProperty.Register(
            "NearestGeometrySnapOn", 
            typeof(bool), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                false));
        /// <summary>
        /// For each unselected, initialized geometry, adds the point its GetNearestPoint returns
        /// for the cursor as a snap candidate.
        /// </summary>
        public bool NearestGeometrySnapOn {
            get { return (bool)GetValue(NearestGeometrySnapOnProperty); }
            set { SetValue(NearestGeometrySnapOnProperty, value); }
        }

        // Радиус захвата
        public static readonly DependencyProperty SnapRadiusProperty = DependencyProperty.Register(
            "SnapRadius", 
            typeof(uint), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                (uint)10, 
                FrameworkPropertyMetadataOptions.None,
                OnSnapRadiusChanged, CoerceSnapRadius));
        /// <summary>
        /// Measured in screen pixels. _GetSnapPoint divides it by Scale before comparing it with
        /// model distances.
        /// </summary>
        public uint SnapRadius {
            get { return (uint)GetValue(SnapRadiusProperty); }
            set { SetValue(SnapRadiusProperty, value); }
        }
        private static void OnSnapRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Raised from 0 to 1 so that snapping always has a non-zero reach.
        /// </summary>
        private static object CoerceSnapRadius(DependencyObject d, object value)
        {
            uint k = (uint)value;

            if (k == 0)
                k = 1;
            return k;
        }

        // Цвет точки захвата
        public static readonly DependencyProperty SnapDisplayColorProperty = DependencyProperty.Register(
            "SnapDisplayColor", 
            typeof(Color), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                Colors.Red,
                FrameworkPropertyMetadataOptions.AffectsRender));
        public Color SnapDisplayColor {
            get { return (Color)GetValue(SnapDisplayColorProperty); }
            set { SetValue(SnapDisplayColorProperty, value); }
        }

        // Толщина концевых штрихов точки захвата
        public static readonly DependencyProperty SnapDisplayThicknessProperty = DependencyProperty.Register(
            "SnapDisplayThickness", 
            typeof(double), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                3.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (OnSnapDisplayThicknessChanged), CoerceSnapDisplayThickness));
        public double SnapDisplayThickness
        {
            get { return (double)GetValue(SnapDisplayThicknessProperty); }
            set { SetValue(SnapDisplayThicknessProperty, value); }
        }
        private static void OnSnapDisplayThicknessChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// NaN becomes 1.0, and values at or below 0.1 become 0.1. SnapDisplaySize is coerced to
        /// the same limits.
        /// </summary>
        private static object CoerceSnapDisplayThickness(DependencyObject d, object value)
        {
            double k = (double)value;
            if (double.IsNaN(k)) return 1.0;
            double min = 0.1;
            if (MathUtils.DLE(k, min)) return min;
            return k;
        }

        // Размер концевых штрихов точки захвата
        public static readonly DependencyProperty SnapDisplaySizeProperty = DependencyProperty.Register(
            "SnapDisplaySize", 
            typeof(double), typeof(DrawingControl),
            new FrameworkPropertyMetadata(
                10.0,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnSnapDisplaySizeChanged, CoerceSnapDisplaySize));
        public double SnapDisplaySize {
            get { return (double)GetValue(SnapDisplaySizeProperty); }
            set { SetValue(SnapDisplaySizeProperty, value); }
        }
        private static void OnSnapDisplaySizeChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceSnapDisplaySize(DependencyObject d, object value)
        {
            double k = (double)value;
            if (double.IsNaN(k)) return 1.0;
            double min = 0.1;
            if (MathUtils.DLE(k, min)) return min;
            return k;
        }
        #endregion

        #region public properties


        // Команды

        public System.Windows.Input.ICommand CreateLineCommand { get; private set; }
        public System.Windows.Input.ICommand CreateCircleCommand { get; private set; }
        public System.Windows.Input.ICommand CreateArcCommand { get; private set; }
        public System.Windows.Input.ICommand CreateEllipseCommand { get; private set; }
        public System.Windows.Input.ICommand CreateTextCommand { get; private set; }
        public System.Windows.Input.ICommand DeleteSelectedGeometryCommand { get; private set; }
        public System.Windows.Input.ICommand MoveSelectionCommand { get; private set; }

        // Другие свойства

        private bool IsSnapEnabled
        {
            // True when any of the three snap flags is on. Grid snapping also needs GridOn, so
            // this can be true while _GetSnapPoint finds no grid nodes.
            get
            {
                return (GridSnapOn || GripsSnapOn || NearestGeometrySnapOn);
            }
        } // IsSnapEnabled

        #endregion

        #region overrides
        /// <summary>
        /// Must match GetVisualChild exactly: all geometry wrappers, then all grip wrappers, then
        /// the two permanent visuals.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                int k = 0;
                k += _geometryWrappers.Count;
                k += _selectedGeometryGripWrappers.Count;
                k++; // _draggedGeometryWrapper
                k++; // _snapPointVisual

                return k;
            } // get
        } // VisualChildrenCount

        /// <summary>
        /// Maps a flat index onto the child lists in order. With 3 geometry wrappers and 2 grips,
        /// indexes 0 to 2 are geometry, 3 and 4 are grips, 5 is the dragged preview and 6 is the
        /// snap marker. Later children draw on top, so a hit test finds a grip before the geometry
        /// under it.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            int innerIndex = 0;

            // _geometryWrappers
            if (innerIndex <= index && index - innerIndex < _geometryWrappers.Count)
                return _geometryWrappers[index - innerIndex];

            // _selectedGeometryGripWrappers
            innerIndex += _geometryWrappers.Count;
            if (innerIndex <= index && index - innerIndex < _selectedGeometryGripWrappers.Count)
                return _selectedGeometryGripWrappers[index - innerIndex];

            // _draggedGeometryWrapper
            innerIndex += _selectedGeometryGripWrappers.Count;
            if (innerIndex == index) return _draggedGeometryWrapper;

            // _snapPointVisual
            innerIndex++;
            if (innerIndex == index) return _snapPointVisual;

            // An index past the last child gives null.
            return null;
        } // GetVisualChild

        /// <summary>
        /// Places a dropped geometry at the snapped or raw model point and adds it to the document
        /// without selecting it.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            // пытаемся извлечь переносимый примитив
            IGeometry newGeom = e.Data.GetData(typeof(IGeometry)) as IGeometry;
            // A drop carrying anything other than an IGeometry is ignored.
            if (newGeom == null) return;

            Point pnt = e.GetPosition(this);
            Point dropPnt = _GetGlobalPoint(pnt);

            MousePoint = dropPnt;

            // Захват точки

            _snapIsSet = false; // Если временно что-то появилось при захвате

            Point snapPoint;
            IGeometry dummyOutGeom;

            // A snap only moves the drop point. _snapIsSet stays false, so no marker is shown
            // after the drop.
            if (IsSnapEnabled && _GetSnapPoint(dropPnt, out snapPoint, out dummyOutGeom))
            {
                _snapPoint = snapPoint;
                dropPnt = snapPoint;
            } // Захватываем точку

            // логическое добавление

            newGeom.DoDragDrop(dropPnt, Document);

            // добавляем как новый примитив 
            _AddNewGeometry(newGeom, false);

            // Ends the drag preview state. The added geometry gets its own geometry wrapper on the
            // next render.
            _draggedGeometry = null;
            InvalidateVisual();
        } // OnDrop

        /// <summary>
        /// Runs repeatedly while a drag hovers over the control. Each call moves the carried
        /// geometry to the snapped or raw point through DoDragDrop and keeps it as _draggedGeometry
        /// for the preview, without adding it to the document.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            // пытаемся извлечь переносимый примитив
            IGeometry newGeom = e.Data.GetData(typeof(IGeometry)) as IGeometry;
            if (newGeom == null) return;

            Point pnt = e.GetPosition(this);
            Point dragOverPnt = _GetGlobalPoint(pnt);

            MousePoint = dragOverPnt;

            // Захват точки

            _snapIsSet = false; // Если временно что-то появилось при захвате

            Point snapPoint;
            IGeometry dummyOutGeom;

            if (IsSnapEnabled && _GetSnapPoint(dragOverPnt, out snapPoint, out dummyOutGeom))
            {
                // Unlike the drop, this sets _snapIsSet. Because _draggedGeometry is also set,
                // OnRender shows the marker.
                _snapIsSet = true;
                _snapPoint = snapPoint;
                dragOverPnt = snapPoint;
            } // Захватываем точку

            // логическое добавление

            newGeom.DoDragDrop(dragOverPnt, Document);

            _draggedGeometry = newGeom;
            InvalidateVisual();
        } // OnDragOver

        /// <summary>
        /// Leaving the control ends the preview. The carried geometry was never added to the
        /// document.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            _draggedGeometry = null;
            InvalidateVisual();
        } // OnDragLeave

        /// <summary>
        /// A drag arriving cancels any shape still being drawn and empties the selection, so the
        /// drop is not mixed with an edit in progress.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            dDoc.DeleteNonInitializedGeometry();

            dDoc.Selection.Clear();

            InvalidateVisual();
        } // OnDragEnter

        #endregion

        #region ICoordinateSystem methods

        /// <summary>
        /// Gives ICoordinateSystem the current zoom factor, which is already coerced to at least
        /// 0.1.
        /// </summary>
        public double GetScale()
        {
            return Scale;
        } // GetScale(...)

        #endregion

        #region public methods


        /// <summary>
        /// Each move clears the previous hover mark and snaps, then takes one path. The path is
        /// either a selection move, a middle-button pan, or, when editable, the unfinished-shape
        /// preview, the grip drag and hover detection when nothing else is in progress.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            Point pnt = _GetGlobalPoint(e);
            MousePoint = pnt;

            bool needRedraw = false;

            // Точка под мышью

            if (_mouseHoverGeometry != null)
            {
                // Hover is worked out again on every move, so a geometry keeps the flag only while
                // hit testing still finds it.
                _mouseHoverGeometry.IsMouseHover = false;
                _mouseHoverGeometry = null;

                needRedraw = true;
            } // Сбрасываем

            // Захват точки

            _snapIsSet = false; // Если временно что-то появилось при захвате

            Point snapPoint;
            IGeometry dummyOutGeom;
            // From here on, pnt is the snapped point, so previews and moves follow the marker
            // rather than the raw cursor.
            if (IsSnapEnabled && _GetSnapPoint(pnt, out snapPoint, out dummyOutGeom))
            {
                _snapIsSet = true;
                _snapPoint = snapPoint;
                pnt = snapPoint;
                needRedraw = true;
            }

            // This branch runs before the middle-button and read-only checks. Before the first
            // click it only redraws.
            if (_inSelectionMove)
            {
                if (_isPrevMovePointSet)
                {
                    // Applies the step since the previous move, so the selection follows the
                    // cursor. Example: base point (10, 10) and cursor now at (14, 7) give delta
                    // (4, -3), and (14, 7) becomes the new base.
                    Vector delta = pnt - _prevMovePoint;
                    dDoc.MoveSelection(delta);

                    _prevMovePoint = pnt;
                } // _isPrevMovePointSet = true

                InvalidateVisual();
            } // _inSelectionMove
            else
            {

                // Panning works on screen points, not model points, so it is independent of Scale
                // and of snapping.
                if (e.MiddleButton == MouseButtonState.Pressed)
                {
                    // drag-drop над ограниченным холстом запрещено
                    if (dDoc.IsLimited)
                    {
                        if (needRedraw) InvalidateVisual();
                        return;
                    }

                    Point middleBtnPnt = _GetLocalPoint(e);

                    // The pan is the screen distance back to the press point. Pressing at (100,
                    // 200) and moving to (130, 180) gives (-30, 20), which becomes (-30, -20)
                    // after the Y negation. The model then appears 30 pixels further right and 20
                    // pixels higher.
                    _tempOffsetVector = _middleBtnPressedPoint - middleBtnPnt;
                    // Screen Y grows downward, while the offset is applied after the Y flip, so
                    // the vertical part changes sign.
                    _tempOffsetVector.Y *= -1;

                    needRedraw = true;
                }
                else
                {
                    if (IsReadOnly)
                    {
                        // The hover flag cleared above still needs a redraw.
                        if (needRedraw) InvalidateVisual();
                        return;
                    }

                    // Процесс рисования примитива

                    IGeometry curInitNotFinished = null;
                    // Only the first unfinished geometry in the document's list receives the
                    // cursor point.
                    if (dDoc.NonIntializedSelectionGeom.Count > 0)
                        curInitNotFinished = dDoc.NonIntializedSelectionGeom[0];

                    if (curInitNotFinished != null)
                    {
                        if (!curInitNotFinished.IsInitialized)
                        {
                            // Called with false and no target geometry. The left click, by
                            // contrast, passes true and the geometry under the mouse.
                            curInitNotFinished.SetPoint(pnt, false, dDoc, null);
                            needRedraw = true;
                        } // !IsInitialized
                    }

                    // Грипы геометрии - драггинг грипа
                    if (_selectedGripPoint != null)
                    {
                        // The picked grip follows the snapped cursor with no target geometry. The
                        // next left click places it.
                        _selectedGripPoint.SetGripPoint(pnt, null);
                        needRedraw = true;
                    } // _selectedGripPoint != null

                    // Получаем геометрию под мышью (просто проверка _draggedGeometryWrapper == null не позволяет))
                    if (dDoc.NonIntializedSelectionGeom.Count == 0 && _selectedGripPoint == null
                             && _draggedGeometry == null)
                    {
                        // Работа с возможной геометрией под мышью
                        Point mousePoint = e.GetPosition(this);

                        // Hit testing uses the raw screen position, so hover ignores snapping.
                        // Only selectable geometry wrappers get the hover flag; grips and other
                        // visuals are passed over.
                        HitTestResult hitTestRes = VisualTreeHelper.HitTest(this, mousePoint);

                        if (hitTestRes != null)
                        {
                            var gw = hitTestRes.VisualHit as GeometryVisualWrapper;
                            if (gw != null)
                                if (gw.Geometry != null && gw.Geometry.CanBeSelected)
                                {
                                    // Предупреждаем, что под мышью есть примитив
                                    _mouseHoverGeometry = gw.Geometry;
                                    _mouseHoverGeometry.IsMouseHover = true;
                                    needRedraw = true;
                                } // gw.Geometry != null
                        } // hitTestRes != null
                    } // тащим примитив

                } // не средняя кнопка мыши

                if (needRedraw) 
                    InvalidateVisual();
            }
        } // OnMouseMove(...)

        /// <summary>
        /// Releasing the middle button commits the pan. The temporary offset is added to
        /// _offsetVector and cleared, so the next pan starts from the new view.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Released)
            {
                // === drag-drop ===
                _offsetVector += _tempOffsetVector;
                _tempOffsetVector.X = 0;
                _tempOffsetVector.Y = 0;
            } // средняя кнопка мыши
        }

        /// <summary>
        /// Records where a middle-button pan starts. On a limited document no start point is
        /// recorded, and OnMouseMove refuses the pan.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
            {
                // === drag-drop ===

                DrawingDocument dDoc = Document;
                if (dDoc == null) return;

                // drag-drop над ограниченным холстом запрещено
                if (dDoc.IsLimited) return;

                _middleBtnPressedPoint = _GetLocalPoint(e);
            } // средняя кнопка мыши
        } // OnMouseDown(...)
        /// <summary>
        /// Left clicks drive every editing step, checked in this order: finish a move, add a point
        /// to an unfinished shape, place a dragged grip, or pick a grip and change the selection.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            #region === Определяем текущую точку (обязательно с захватом) ===
            
            // Every path below uses the snapped point. snapGeom names the geometry the snap came
            // from, or null for a grid node.
            Point pnt = _GetGlobalPoint(e);

            _snapIsSet = false; // Если временно что-то появилось при захвате

            Point snapPoint;
            IGeometry snapGeom = null;
            
            if (IsSnapEnabled && _GetSnapPoint(pnt, out snapPoint, out snapGeom))
            {
                _snapIsSet = true;
                _snapPoint = snapPoint;
                pnt = snapPoint;
            } // Захватываем точку

            #endregion

            if (_inSelectionMove)
            {
                if (_isPrevMovePointSet)
                {
                    // Second click of a move. The step left since the last mouse move is applied,
                    // and the mode ends.
                    Vector delta = pnt - _prevMovePoint;
                    dDoc.MoveSelection(delta);

                    _inSelectionMove = false;
                    _isPrevMovePointSet = false;
                } // _isPrevMovePointSet = true
                else
                {
                    // First click of a move. Only the base point is stored; the selection stays
                    // put until the cursor moves.
                    _prevMovePoint = pnt;
                    _isPrevMovePointSet = true;
                } // _isPrevMovePointSet = false

                InvalidateVisual();
            } // _inSelectionMove
            else
            {
                #region Определяем обьект под мышью, если не произошло захвата для формирования snapGeom

                // Target passed to SetPoint or SetGripPoint. It is the snapped geometry when a
                // snap happened, otherwise the geometry wrapper under the raw cursor. A grid snap
                // gives null here, with no hit test.
                IGeometry geomUnderMouse = snapGeom;
                if (_snapIsSet == false)
                {
                    // Работа с возможной геометрией под мышью
                    Point mousePoint = e.GetPosition(this);

                    HitTestResult hitTestRes = VisualTreeHelper.HitTest(this, mousePoint);

                    if (hitTestRes != null)
                    {
                        var gw = hitTestRes.VisualHit as GeometryVisualWrapper;
                        if (gw != null) geomUnderMouse = gw.Geometry;
                    }
                }

                #endregion

                #region Выбран примитив для рисования/редактирования

                // An unfinished shape takes priority over grip dragging and selection.
                IGeometry curInitNotFinished = null;
                if (dDoc.NonIntializedSelectionGeom.Count > 0)
                    curInitNotFinished = dDoc.NonIntializedSelectionGeom[0];

                if (curInitNotFinished != null && !curInitNotFinished.IsInitialized)
                {
                    // Passes true for a click. Once the shape reports itself initialized, it is
                    // removed from the selection, which ends its creation.
                    curInitNotFinished.SetPoint(pnt, true, dDoc, geomUnderMouse);

                    if (curInitNotFinished.IsInitialized)
                        dDoc.Selection.Remove(curInitNotFinished);

                    InvalidateVisual();
                }

                #endregion

                #region Драггинг грипа

                else if (_selectedGripPoint != null)
                {
                    // устанавливаем точку, если есть грип-поинт
                    _selectedGripPoint.SetGripPoint(pnt, geomUnderMouse);
                    // Clearing the grip ends the drag. The grips stay displayed until they are
                    // rebuilt.
                    _selectedGripPoint = null;
                    InvalidateVisual();
                }

                #endregion

                #region Процесс выбора/редактирования

                else
                {
                    // Nothing is being drawn or dragged, so the click selects. If the hit test
                    // finds nothing at all, the method returns and the selection is left
                    // untouched.
                    Point mousePoint = e.GetPosition(this);

                    HitTestResult hitTestRes = VisualTreeHelper.HitTest(this, mousePoint);

                    if (hitTestRes == null) return;

                    var gripWrapper = hitTestRes.VisualHit as GripVisualWrapper;
                    if (gripWrapper != null)
                    {
                        // Read-only still allows selecting geometry; only grip picking is refused.
                        if (IsReadOnly)
                        {
                            return;
                        }

                        // выбран грип-поинт
                        _selectedGripPoint = gripWrapper;
                        InvalidateVisual();
                    }
                    else
                    {
                        IGeometry selectedGeom = null;

                        // A hit that is neither a grip nor a geometry wrapper, such as the drag
                        // preview or the snap marker, counts as empty space and clears the
                        // selection.
                        var geomWrapper = hitTestRes.VisualHit as GeometryVisualWrapper;
                        if (geomWrapper != null) selectedGeom = geomWrapper.Geometry;

                        // A non-selectable geometry leaves the selection as it was, instead of
                        // clearing it.
                        if (selectedGeom != null && !selectedGeom.CanBeSelected)
                            return;

                        ObservableCollection<IGeometry> selection = dDoc.Selection;

                        if (selectedGeom != null)
                        {
                            // выбран примитив
                            if (Keyboard.IsKeyDown(Key.LeftCtrl))
                            {
                                // Only the left Ctrl key toggles. Right Ctrl behaves like a plain
                                // click.
                                if (selection.Contains(selectedGeom))
                                    selection.Remove(selectedGeom);
                                else
                                    selection.Add(selectedGeom);
                            }
                            else
                            {
                                // A plain click replaces the whole selection with the clicked
                                // geometry.
                                selection.Clear();
                                selection.Add(selectedGeom);
                            }
                        }
                        else
                        {
                            selection.Clear();
                        }

                    }
                } // Процесс выбора/редактирования

                #endregion

            }
        } // OnMouseLeftButtonDown(...)

        /// <summary>
        /// A right click abandons any shape still being drawn. Move mode and a grip drag stay as
        /// they are.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            dDoc.DeleteNonInitializedGeometry();

            InvalidateVisual();
        }

        /// <summary>
        /// Zooms by a factor of 2 around the cursor, so the model point under the cursor stays
        /// under it after the scale change. Limited documents keep the fitted scale from centring.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            // масштабирование над ограниченным холстом запрещено
            if (dDoc.IsLimited) return;

            // Both positions are taken before Scale changes, so the global one uses the old scale.
            Point oldGlobMousePos = _GetGlobalPoint(e);

            Point oldLocMousePos = _GetLocalPoint(e);

            // Any positive delta doubles the scale. Zero or a negative delta halves it, subject to
            // the 0.1 floor in CoerceScale.
            if (e.Delta > 0)
            {
                Scale *= 2;
            }
            else // e.Delta < 0
            {
                Scale *= 0.5;
            }

            // Solves the offset from local = global·Scale − offset with Y flipped, using the new,
            // coerced Scale. Example: model (50, 50) under screen (100, 300) with new Scale 4
            // gives offset X = 200 − 100 = 100 and offset Y = 200 + 300 = 500. GetLocalPoint then
            // maps (50, 50) back to (100, 300).
            oldGlobMousePos.X *= Scale;
            oldGlobMousePos.Y *= Scale;
            oldGlobMousePos.Y *= -1;
            _offsetVector = oldGlobMousePos - oldLocMousePos;
            _offsetVector.Y *= -1;

            // Any pan part still in progress is dropped, because the new offset already fixes the
            // view.
            _tempOffsetVector.X = 0;
            _tempOffsetVector.Y = 0;

            InvalidateVisual();
        }

        /// <summary>
        /// Escape cancels the unfinished shape and move mode and is marked handled. Other keys go
        /// to the base class. A grip being dragged is not released here.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;

                DrawingDocument dDoc = Document;
                if (dDoc == null) return;
                dDoc.DeleteNonInitializedGeometry();

                // Если был Move
                _inSelectionMove = false;
                _isPrevMovePointSet = false;

                InvalidateVisual();
            }
            else
                base.OnKeyDown(e);
        } //OnKeyDown

        /// <summary>
        /// The geometry wrappers are synced with the document on every render, so adding or
        /// removing geometry only needs an invalidation. The grip wrappers are only redrawn here,
        /// never rebuilt.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // Рисование рамки
            Size size = RenderSize;
            // Filling the full RenderSize first clears whatever the previous frame showed under
            // the child visuals.
            dc.DrawRectangle(Background, null, new Rect(0.0, 0.0, size.Width, size.Height));

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            // Рамка чертежа
            if (dDoc.IsLimited)
            {
                // Sheet corners in model units, converted through GetLocalPoint, so the frame
                // moves and scales with the view.
                var lt = new Point(0, 0);
                var rt = new Point(dDoc.Width, 0);
                var lb = new Point(0, dDoc.Height);
                var rb = new Point(dDoc.Width, dDoc.Height);

                var pen = new Pen(new SolidColorBrush(GridColor), 1.0);
                dc.DrawLine(pen, GetLocalPoint(lt), GetLocalPoint(lb));
                dc.DrawLine(pen, GetLocalPoint(lb), GetLocalPoint(rb));
                dc.DrawLine(pen, GetLocalPoint(rb), GetLocalPoint(rt));
                dc.DrawLine(pen, GetLocalPoint(rt), GetLocalPoint(lt));
            } // Рамка чертежа

            // Рисование сетки
            if (GridOn) _DrawGrid(dc);

            // Рисование обьектов
            _UpdateGeometryVisualWrappers(true);

            // Рисование грипов - обязательно после рисования обьектов
            _UpdateGripPoints(false, true);

            // Draw dragged Geometry from Library window
            if (_draggedGeometryWrapper != null) _draggedGeometryWrapper.Draw(_draggedGeometry);

            // Отображение точки захвата
            bool snapIsVisible = _snapIsSet &&
                                 (dDoc.NonIntializedSelectionGeom.Count > 0 || _selectedGripPoint != null
                                  || _draggedGeometry != null);
            // The marker shows only while a shape is being drawn, a grip dragged or a geometry
            // dragged in. Plain hovering may snap, but the marker stays hidden.
            if (_snapPointVisual != null) _snapPointVisual.Draw(_snapPoint, snapIsVisible);
        }

        /// <summary>
        /// Requests a new OnRender pass, which also resyncs the geometry wrappers with the
        /// document.
        /// </summary>
        public void Refresh()
        {
            InvalidateVisual();
        }

        #endregion

        #region eventsHandlers
        /// <summary>
        /// Puts the model origin at the bottom-left corner of the control. With ActualHeight 400
        /// the offset becomes (0, 400), so screen (0, 400) maps to model (0, 0) and screen (0, 0)
        /// maps to model (0, 400/Scale).
        /// </summary>
        private void DrawingControl_Loaded(object sender, RoutedEventArgs e)
        {
            double offsetX = 0;
            double offsetY = (ActualHeight);

            _offsetVector.X = -offsetX;
            _offsetVector.Y = -offsetY;
            // This negation cancels the one above, leaving Y equal to +ActualHeight.
            _offsetVector.Y *= -1;
            // A limited sheet is centred again, as SizeChanged did before Loaded; the call returns
            // at once for an unlimited document.
            _PlaceLimitedDrawingInTheCenter();

            InvalidateVisual();
        }

        /// <summary>
        /// Unlimited documents keep their offset on resize, so the origin no longer sits at the
        /// bottom edge once the height changes.
        /// </summary>
        private void DrawingControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            if (dDoc.IsLimited) _PlaceLimitedDrawingInTheCenter();
        }
        #endregion

        #region private methods
        // Рисование сетки
        private void _DrawGrid(DrawingContext dc)
        {
            if (dc == null) return;

            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            double width = ActualWidth;
            double height = ActualHeight;

            if (MathUtils.DEQ(width, 0) || MathUtils.DEQ(height, 0)) return;

            // Visible screen corners in model units: bottom-left from screen (0, ActualHeight) and
            // top-right from screen (ActualWidth, 0).
            var globLeftBottom = _GetGlobalPoint(new Point(0, ActualHeight));
            var globRightTop = _GetGlobalPoint(new Point(width, 0));

            // On a limited sheet, the grid covers the sheet from (0, 0) to (Width, Height) instead
            // of the visible area.
            if (dDoc.IsLimited)
            {
                width = dDoc.Width;
                height = dDoc.Height;

                globLeftBottom = new Point(0, 0);
                globRightTop = new Point(width, height);
            } // dDoc.IsLimited

            var pen = new Pen(new SolidColorBrush(GridColor), 1.0);

            // Line indexes are the multiples of GridCellSize inside the range. With cell 20 and a
            // visible X range from −35 to 90, indexes run from ceil(−1.75) = −1 to floor(4.5) = 4.
            // That gives vertical lines at −20, 0, 20, 40, 60 and 80.
            int osiXStartIndex = (int)Math.Ceiling(globLeftBottom.X / GridCellSize);
            int osiXEndIndex = (int)Math.Floor(globRightTop.X / GridCellSize);
            for (int idX = osiXStartIndex; idX <= osiXEndIndex; idX++)
            {
                // The index times the cell size is computed as long, so negative indexes give
                // negative model coordinates.
                var startPointGlob = new Point(idX * (long)GridCellSize, globLeftBottom.Y);
                var endPointGlob = startPointGlob;
                endPointGlob.Y = globRightTop.Y;
                dc.DrawLine(pen, this.GetLocalPoint(startPointGlob), this.GetLocalPoint(endPointGlob));
            } // for idX


            int osiYStartIndex = (int)Math.Ceiling(globLeftBottom.Y / GridCellSize);
            int osiYEndIndex = (int)Math.Floor(globRightTop.Y / GridCellSize);
            for (int idY = osiYStartIndex; idY <= osiYEndIndex; idY++)
            {
                var startPointGlob = new Point(globLeftBottom.X, idY * (long)GridCellSize);
                var endPointGlob = startPointGlob;
                endPointGlob.X = globRightTop.X; 
                dc.DrawLine(pen, this.GetLocalPoint(startPointGlob), this.GetLocalPoint(endPointGlob));
            } // for idY
        } // _DrawGrid(...)

        /// <summary>
        /// Only the event subscription changes here. The AffectsRender flag on Document triggers a
        /// render, which resyncs the wrappers with the new document.
        /// </summary>
        private void OnDocumentChanged(DrawingDocument oldValue, DrawingDocument newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= this.Document_PropertyChanged;
            }

            if (newValue != null)
            {
                newValue.PropertyChanged += this.Document_PropertyChanged;
            }
        } // OnDocumentChanged

        /// <summary>
        /// Reacts to document changes by property name, then always invalidates. Names not listed
        /// only cause the redraw.
        /// </summary>
        private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dDoc = sender as DrawingDocument;
            if (dDoc == null) return;

            switch (e.PropertyName)
            {
                // A document turning limited drops any grip drag and fits the sheet to the
                // control. A document turning unlimited keeps the current view.
                case "IsLimited":
                    {
                        if (dDoc.IsLimited)
                        {
                            // При переводе документа че-то
                            _selectedGripPoint = null;
                            _PlaceLimitedDrawingInTheCenter();
                        } // if (dDoc.IsLimited)
                      }
                    break; // IsLimited

                // Width and Height changes refit the sheet. For an unlimited document the call
                // returns at once.
                case "Width":
                    _PlaceLimitedDrawingInTheCenter();
                    break; // Width

                case "Height":
                    _PlaceLimitedDrawingInTheCenter();
                    break; // Height

                case "Selection":
                    // При изменении элемента выбора необходимо перерисовать грипы
                    _UpdateGripPoints(true, false);
                    break; // Selection

            } // switch (e.PropertyName)
            InvalidateVisual();
        } // Document_PropertyChanged

        private void OnIsReadOnlyPropetyChanged(bool oldValue, bool newValue)
        {
            // Switching to read-only cancels an unfinished shape, any grip drag and an armed move.
            // The create, delete and move commands are then refused by their CanExecute checks.
            if (newValue == true)
            {
                DrawingDocument dDoc = Document;
                if (dDoc == null) return;

                dDoc.DeleteNonInitializedGeometry();
                _selectedGripPoint = null;
                _inSelectionMove = false;
                _isPrevMovePointSet = false;
            } // newValue == true
        } // OnIsReadOnlyPropetyChanged

        // Центрирование ограниченного чертежа в холсте
        private void _PlaceLimitedDrawingInTheCenter()
        {
            // Fits a limited sheet into the control, centred, and writes Scale and the committed
            // offset; a pan in progress is discarded. It returns with no change when there is no
            // document, the document is unlimited, or any size is zero or negative.
            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            if (!dDoc.IsLimited) return;

            double canvasWidth = ActualWidth;
            double canvasHeight = ActualHeight;
            double docWidth = dDoc.Width;
            double docHeight = dDoc.Height;

            if (MathUtils.DLE(canvasWidth, 0) ||
                MathUtils.DLE(canvasHeight, 0) ||
                MathUtils.DLE(docWidth, 0) ||
                MathUtils.DLE(docHeight, 0)) return;

            // Предпочитаем увеличивать масштаб, чтобы вывести весь чертеж на холст
            double kX = canvasWidth / docWidth;
            // The smaller of the two ratios is taken so the whole sheet fits. The other axis gets
            // equal margins on both sides.
            double kY = canvasHeight / docHeight;
            double k = kY;
            if (MathUtils.DLT(kX, kY)) k = kX;

            var off = new Vector(0, 0);
            // Example: canvas 800×400 and sheet 200×200 give kX = 4, kY = 2 and k = 2. Then offset
            // X = −(800 − 400)/2 = −200 and offset Y = 400 − (400 − 400)/2 = 400. Sheet corner (0,
            // 0) lands at screen (200, 400) and (200, 200) at (600, 0), centred horizontally.
            off.X = -(canvasWidth - docWidth * k) / 2;
            off.Y = canvasHeight - (canvasHeight - docHeight * k) / 2;

            _tempOffsetVector.X = 0;
            _tempOffsetVector.Y = 0;
            _offsetVector = off;
            // Scale is set last. Because it is AffectsRender, this also schedules a redraw.
            Scale = k;
        } // _PlaceLimitedDrawingInTheCenter

        // Добавление в рисунок нового примитива
        private void _AddNewGeometry(IGeometry newGeom, bool bSelectNewGeom)
        {
            // Adds the geometry to the document, selected or not as asked. It then takes keyboard
            // focus, so Escape works right after a command or a drop.
            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            // Добавляем новый обьект в Document
            dDoc.AddNewGeometry(newGeom, bSelectNewGeom);

            // Перемещаем фокус, чтобы можно было работать с помощью клавитуры
            Focus();

        } // _AddNewGeometry


        // Обновление управляющей коллекции _geometryWrappers
        private void _UpdateGeometryVisualWrappers(bool bDraw)
        {
            // Keeps one wrapper per non-null geometry in the document, matched by reference.
            // Unmatched wrappers are removed, missing ones are created, and with bDraw every
            // wrapper redraws. With no document, all wrappers are removed.
            ObservableCollection<IGeometry> coll = null;

            DrawingDocument dDoc = Document;

            if (dDoc != null) coll = dDoc.GeometryCollection;

            // Удаляем из рисования то, чего нет в коллекции

            var toDel = new List<GeometryVisualWrapper>();
            // Every wrapper starts out marked for removal. Each one found for a geometry is struck
            // off the list.
            toDel.AddRange(_geometryWrappers);

            var toAdd = new List<IGeometry>();

            if (coll != null)
            {
                foreach (IGeometry curGeom in coll)
                {
                    if (curGeom == null) continue;

                    GeometryVisualWrapper gw = null;
                    // Linear search per geometry, so one sync costs geometries × wrappers
                    // comparisons.
                    foreach (GeometryVisualWrapper gwTest in _geometryWrappers)
                    {
                        if (gwTest == null) continue;
                        if (gwTest.Geometry == curGeom)
                        {
                            gw = gwTest;
                            break;
                        } // Нашли
                    }

                    if (gw != null)
                        toDel.Remove(gw); // Не будем удалять, так как есть в коллекции
                    else
                        toAdd.Add(curGeom);
                } // foreach (IGeometry curGeom in coll)
            } // coll != null

            foreach (GeometryVisualWrapper gw in toDel)
            {
                if (gw == null) continue;

                // Both parent links are undone before the wrapper leaves the list, matching the
                // pair of adds.
                RemoveLogicalChild(gw);
                RemoveVisualChild(gw);
                _geometryWrappers.Remove(gw);
            } // Удаляем

            foreach (IGeometry geom in toAdd)
            {
                if (geom == null) continue;

                // New wrappers are appended. They therefore come after existing ones in the child
                // order and draw on top of them, whatever their place in GeometryCollection.
                var gw = new GeometryVisualWrapper(this, geom);
                AddLogicalChild(gw);
                AddVisualChild(gw);
                _geometryWrappers.Add(gw);
            } // Добавляем новые

            if (bDraw)
            {
                foreach (GeometryVisualWrapper gw in _geometryWrappers)
                {
                    if (gw == null) continue;
                    gw.Draw();
                } // foreach

            } // bDraw

        } // _UpdateGeometryVisualWrappers(...)

        // Обновление управляющей коллекции _selectedGeometryGripWrappers
        private void _UpdateGripPoints(bool bRefreshCollection, bool bDraw)
        {
            #region === Обновляем коллекцию грипов ===
            // With bRefreshCollection, the grip visuals are rebuilt from the current selection;
            // with bDraw, the existing ones are redrawn. OnRender only redraws, and the rebuild
            // happens when the document reports a Selection change.
            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            if (bRefreshCollection)
            {
                // Удаление визуального контроля
                foreach (GripVisualWrapper gw in _selectedGeometryGripWrappers)
                {
                    if (gw == null) continue;
                    RemoveLogicalChild(gw);
                    RemoveVisualChild(gw);
                }
                _selectedGeometryGripWrappers.Clear();

                // Any grip being dragged belongs to the old set, so that drag is dropped.
                _selectedGripPoint = null;

                foreach (IGeometry curGeom in dDoc.Selection)
                {
                    if (curGeom == null) continue;
                    // Geometry that is still being created shows no grips.
                    if (curGeom == null || !curGeom.IsInitialized) continue;

                    // Creates one wrapper per grip key. The point value in the dictionary is not
                    // used here.
                    foreach (KeyValuePair<IGeometryGripPoint, Point> keyVal in curGeom.GetGripPoints())
                    {
                        var gw = new GripVisualWrapper(this, dDoc, curGeom, keyVal.Key); 
                        AddLogicalChild(gw);
                        AddVisualChild(gw);
                        _selectedGeometryGripWrappers.Add(gw);
                    } // foreach(...)
                } // foreach(IGeometry curGeom in dDoc.SelectedGeometry(...)

            } // bRefreshCollection
                #endregion

            #region === Рисуем коллекцию грипов ===
            if (bDraw)
            {
                foreach (GripVisualWrapper gw in _selectedGeometryGripWrappers)
                {
                    if (gw == null) continue;
                    gw.Draw();
                } // foreach
            } // bDraw
            #endregion
        } // _UpdateGripPoints(...)

        /// <summary>
        /// Collects candidate points from grid nodes, grips and nearest points, keyed by point. It
        /// returns the candidate closest to the cursor within SnapRadius pixels, or false when none
        /// is in reach. snapGeom is the geometry that supplied the point, or null for a grid node.
        /// </summary>
        private bool _GetSnapPoint(Point globalMousePnt, out Point snapPnt, out IGeometry snapGeom)
        {
            bool snapIsSet = false;
            double minDist = 0;
            snapPnt = new Point();
            snapGeom = null;

            DrawingDocument dDoc = Document;
            if (dDoc == null) return false;

            // Keyed by point, so each location appears once. The value is the geometry that
            // supplied the point, or null for a grid node.
            var snapPnts = new Dictionary<Point, IGeometry>();

            #region === Захват сетки ===

            if (GridOn && GridSnapOn)
            {
                // Ближайший узел сетки по X
                double idXMin = (int)Math.Floor(globalMousePnt.X / GridCellSize) * (long)GridCellSize;
                // Floor and ceiling give the corners of the grid cell that contains the point.
                // Example: cell 20 and point (33, 47) give X nodes 20 and 40 and Y nodes 40 and
                // 60, so (20, 40), (40, 40), (20, 60) and (40, 60) are candidates. On an exact
                // node, floor and ceiling match, and ContainsKey skips the duplicates.
                double idXMax = (int)Math.Ceiling(globalMousePnt.X / GridCellSize) * (long)GridCellSize;

                // Ближайший узел сетки по Y
                double idYMin = (int)Math.Floor(globalMousePnt.Y / GridCellSize) * (long)GridCellSize;
                double idYMax = (int)Math.Ceiling(globalMousePnt.Y / GridCellSize) * (long)GridCellSize;

                // Nodes outside the drawing, as IsPointInsideDrawing judges them, are never
                // candidates.
                var p1 = new Point(idXMin, idYMin);
                if (dDoc.IsPointInsideDrawing(p1) && !snapPnts.ContainsKey(p1))
                    snapPnts.Add(p1, null);

                var p2 = new Point(idXMax, idYMin);
                if (dDoc.IsPointInsideDrawing(p2) && !snapPnts.ContainsKey(p2))
                    snapPnts.Add(p2, null);

                var p3 = new Point(idXMin, idYMax);
                if (dDoc.IsPointInsideDrawing(p3) && !snapPnts.ContainsKey(p3))
                    snapPnts.Add(p3, null);

                var p4 = new Point(idXMax, idYMax);
                if (dDoc.IsPointInsideDrawing(p4) && !snapPnts.ContainsKey(p4))
                    snapPnts.Add(p4, null);
            } // Захват ближайших узлов сетки

            #endregion

            #region === Захват грипов и нечетной геометрии ===
            if (GripsSnapOn || NearestGeometrySnapOn)
            {
                // Geometry in the set that GetDependendGeometry returns for the selection is
                // skipped below, together with selected geometry. Points of the shapes being
                // edited are therefore not offered.
                var selectedGeometry = dDoc.GetDependendGeometry(dDoc.Selection);

                foreach (IGeometry curGeometry in dDoc.GeometryCollection)
                {
                    if (curGeometry == null) continue;
                    if (!curGeometry.IsInitialized) continue;
                    if (curGeometry.IsSelected) continue;
                    if (selectedGeometry.Contains(curGeometry)) continue;

                    #region Захват грипов
                    if (GripsSnapOn)
                    {
                        Dictionary<IGeometryGripPoint, Point> griSnapdPnts = curGeometry.GetGripPoints();
                        if (griSnapdPnts == null) continue;

                        foreach (IGeometryGripPoint key in griSnapdPnts.Keys)
                        {
                            if (key == null) continue;

                            Point gripPoint = griSnapdPnts[key];
                            // A geometry point may replace a grid node at the same spot, but not a
                            // point already claimed by another geometry. The first geometry in
                            // collection order keeps it; nearest points follow the same rule.
                            if (dDoc.IsPointInsideDrawing(gripPoint) &&
                                (!snapPnts.ContainsKey(gripPoint) || snapPnts[gripPoint] == null))
                                snapPnts[gripPoint] = curGeometry;
                        } // foreach(IGeometryGripPoint key in griSnapdPnts.Keys)
                    } // if (GripsSnapOn)

                    #endregion

                    #region == Захват ближайшей точки на примитиве

                    if (NearestGeometrySnapOn)
                    {
                        // Ближайшая точка на примитиве соответствует концам аппроксимирующих штрихов
                        Point nearestPnt = curGeometry.GetNearestPoint(globalMousePnt);

                        if (dDoc.IsPointInsideDrawing(nearestPnt) &&
                            (!snapPnts.ContainsKey(nearestPnt) || snapPnts[nearestPnt] == null))
                            snapPnts[nearestPnt] = curGeometry;
                    } // Захват ближайшей точки на примитиве
                      #endregion
                } // foreach(IGeometry curGeometry in dDoc.GeometryCollection)
            } // if захват грипов и нечетной геометрии
            #endregion

            // Ищем самую близкую точку
            foreach (Point curPnt in snapPnts.Keys)
            {
                // т.к. SnapRadius - в пикселах, а dist - в глобальных единицах, то радиус
                // переводится в глобальные единицы делением на масштаб.
                double dist = (curPnt - globalMousePnt).Length;

                // At any Scale a SnapRadius of 10 reaches 10 pixels on screen.
                if (MathUtils.DGT(dist, SnapRadius / Scale))
                {
                    // точка вне радиуса захвата
                }
                else
                {
                    // The first point in reach wins ties; later candidates replace it only when
                    // strictly closer by MathUtils.DLT. Example: SnapRadius 10 at Scale 2 reaches
                    // 5 model units, so a node 9.9 units away is skipped.
                    if (!snapIsSet)
                    {
                        snapPnt = curPnt;
                        snapIsSet = true;
                        minDist = dist;
                        snapGeom = snapPnts[curPnt];
                    } // Первый установ snapPoint
                    else
                    {
                        // Только меньше (если равно, то предпоситительней более старая точка)
                        if (MathUtils.DLT(dist, minDist))
                        {
                            snapPnt = curPnt;
                            snapIsSet = true;
                            minDist = dist;
                            snapGeom = snapPnts[curPnt];
                        } // Установка точки захвата - более близкопомер
                    } // 
                } // установка дистанции среди старых значений
            } // runing through _snapPnts

            return snapIsSet;
        }

        /// <summary>
        /// Run by the create and move commands before they start. It cancels an unfinished shape
        /// and any move mode, so only one operation is active at a time.
        /// </summary>
        private void _BeforeCommandStart()
        {
            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            dDoc.DeleteNonInitializedGeometry();
            _inSelectionMove = false;
            _isPrevMovePointSet = false;
        } // _BeforeCommandStart

        #region Coordinates
        // текущее смещение по координатам
        private Vector GetOffset()
        {
            // Committed plus in-progress pan. Both transforms use this sum, so the pan shows while
            // the middle button is still held.
            return _offsetVector + _tempOffsetVector;
        } // GetOffset

        // Преобразование координат мыши в глобальные координаты модели
        private Point _GetGlobalPoint(MouseEventArgs e)
        {
            return _GetGlobalPoint(e.GetPosition(this));
        }

        /// <summary>
        /// Screen to model: flip Y, add the offset, then divide by Scale. Example: Scale 2, offset
        /// (0, 400) and screen (100, 300) give (100, −300), then (100, 100), then model (50, 50).
        /// </summary>
        private Point _GetGlobalPoint(Point localPnt)
        {
            Point retVal = localPnt;
            retVal.Y *= -1;
            retVal += GetOffset();

            retVal.X = retVal.X / Scale;
            retVal.Y = retVal.Y / Scale;

            return retVal;
        }

        // Преобразование координат мыши в локальных координатах на холсте
        private Point _GetLocalPoint(MouseEventArgs e)
        {
            // Raw screen position relative to this control, used for panning and for anchoring the
            // zoom.
            Point retVal = e.GetPosition(this);
            return retVal;
        }

        /// <summary>
        /// Model to screen with scaling, used for drawing the sheet frame and the grid.
        /// </summary>
        public Point GetLocalPoint(Point globalPnt)
        {
            return GetLocalPoint(globalPnt, true);
        }

        /// <summary>
        /// Inverse of _GetGlobalPoint: multiply by Scale, subtract the offset, then flip Y. With
        /// bWithScale false, the multiplication is skipped for a point already in scaled units.
        /// </summary>
        public Point GetLocalPoint(Point globalPnt, bool bWithScale)
        {
            Point retVal = globalPnt;
            if (bWithScale)
            {
                retVal.X *= Scale;
                retVal.Y *= Scale;
            }

            // With Scale 2 and offset (0, 400), model (50, 50) becomes (100, 100), then (100,
            // −300), then screen (100, 300).
            retVal -= GetOffset();
            retVal.Y *= -1;

            return retVal;
        }
        #endregion

        #region Common commands

        // Общая процедура для разрешения выполнения команд
        private bool _CanExecuteCommand(object parameter)
        {
            // Shared CanExecute of the five create commands.
            if (IsReadOnly) return false;
            
            DrawingDocument dDoc = Document;
            if (dDoc == null) return false;

            return true;
        } // _CanExecuteCommand


        // Создание примитива линия
        private void _CreateLine(object parameter)
        {
            // Each create command clears the previous operation, then adds an empty shape with
            // selection requested. Mouse moves and left clicks then work on it as the first entry
            // of NonIntializedSelectionGeom.
            _BeforeCommandStart();

            var newLine = new Line();
            _AddNewGeometry(newLine, true);
        }

        // Создание примитива окружность
        private void _CreateCircle(object parameter)
        {
            _BeforeCommandStart();

            var newGeom = new Circle();
            _AddNewGeometry(newGeom, true);
        }

        // Создание примитива дуга
        private void _CreateArc(object parameter)
        {
            _BeforeCommandStart();

            var newGeom = new Arc();
            _AddNewGeometry(newGeom, true);
        }

        // Создание примитива эллипс
        private void _CreateEllipse(object parameter)
        {
            _BeforeCommandStart();

            var newGeom = new Ellipse();
            _AddNewGeometry(newGeom, true);
        }

        // Создание примитива Text
        private void _CreateText(object parameter)
        {
            _BeforeCommandStart();

            var newGeom = new GText();
            _AddNewGeometry(newGeom, true);
        }

        #endregion

        #region Delete & move command

        // Выполнение команды 
        private bool _CanExecute_DeleteSelectedGeometry(object parameter)
        {
            // Read-only, no document or an empty selection each disable deletion.
            if (IsReadOnly) return false;
            
            DrawingDocument dDoc = Document;
            if (dDoc == null) return false;
            if (dDoc.Selection.Count > 0) return true;

            return false;
        } // _CanExecute


        // Удаление выбранной геометрии
        private void _DeleteSelectedGeometry(object parameter)
        {
            // Execution relies on CanExecute and checks only that a document exists.
            DrawingDocument dDoc = Document;
            if (dDoc == null) return;

            dDoc.DeleteSelectedGeometry();
        } // _DeleteSelectedGeometry

        // Выполнение команды 
        private bool _CanExecute_Move(object parameter)
        {
            // Same conditions as deletion: editable, a document, and at least one selected
            // geometry.
            if (IsReadOnly) return false;

            DrawingDocument dDoc = Document;
            if (dDoc == null) return false;
            if (dDoc.Selection.Count > 0) return true;

            return false;
        } // _CanExecute

        // Перемещение выбранной геометрии
        private void _MoveSelection(object parameter)
        {
            // Arms two-click move mode. Nothing moves until the first left click sets the base
            // point.
            _BeforeCommandStart();
            _inSelectionMove = true;
            _isPrevMovePointSet = false;
        } // _MoveSelection
        #endregion
        #endregion
    } // class
}
