namespace LanleTroAPI.DrawingControl.Controls
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Interfaces;
    using JetBrains.Annotations;

    /// <summary>
    /// Рисунок: примитивы, выбор, незавершённый примитив, ограничивающий лист и связи между
    /// примитивами. Изменённый примитив переставляет связанные с ним примитивы
    /// </summary>
    public class DrawingDocument : IDrawingInfo, INotifyPropertyChanged
    {
        private bool _isLimited;
        private double _width;
        private double _height;

        // Примитивы, на изменения которых подписан рисунок
        private readonly List<IGeometry> _watchedGeometry = new List<IGeometry>();

        /// <summary> Создание пустого рисунка </summary>
        public DrawingDocument()
        {
            GeometryCollection.CollectionChanged += GeometryCollection_CollectionChanged;
            Selection.CollectionChanged += Selection_CollectionChanged;
        }

        /// <summary> Примитивы рисунка </summary>
        public ObservableCollection<IGeometry> GeometryCollection { get; } = new ObservableCollection<IGeometry>();

        /// <summary> Выбранные примитивы; их IsSelected ведётся по этому списку </summary>
        public ObservableCollection<IGeometry> Selection { get; } = new ObservableCollection<IGeometry>();

        /// <summary> Выбранные, но ещё не построенные примитивы (строятся мышью) </summary>
        public List<IGeometry> NonIntializedSelectionGeom
        {
            get { return Selection.Where(g => g != null && !g.IsInitialized).ToList(); }
        }

        /// <summary> Рисунок ограничен листом от (0, 0) до (Width, Height) </summary>
        public bool IsLimited
        {
            get { return _isLimited; }
            set
            {
                if (value == _isLimited) return;
                _isLimited = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Ширина листа </summary>
        public double Width
        {
            get { return _width; }
            set
            {
                if (MathUtils.DEQ(value, _width)) return;
                _width = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Высота листа </summary>
        public double Height
        {
            get { return _height; }
            set
            {
                if (MathUtils.DEQ(value, _height)) return;
                _height = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Нижний левый угол листа (NaN - не ограничен) </summary>
        public Point BotLeftDrawingPoint
        {
            get { return IsLimited ? new Point(0, 0) : new Point(double.NaN, double.NaN); }
        }

        /// <summary> Верхний правый угол листа (NaN - не ограничен) </summary>
        public Point TopRightDrawingPoint
        {
            get { return IsLimited ? new Point(Width, Height) : new Point(double.NaN, double.NaN); }
        }

        /// <summary> Точка лежит на листе (у неограниченного рисунка - любая точка) </summary>
        public bool IsPointInsideDrawing(Point pnt)
        {
            if (!IsLimited) return true;
            return MathUtils.DGE(pnt.X, 0) && MathUtils.DLE(pnt.X, Width) &&
                   MathUtils.DGE(pnt.Y, 0) && MathUtils.DLE(pnt.Y, Height);
        }

        /// <summary> Добавление примитива </summary>
        /// <param name="newGeom">Примитив</param>
        /// <param name="bSelectNewGeom">True - примитив становится единственным выбранным</param>
        public void AddNewGeometry(IGeometry newGeom, bool bSelectNewGeom)
        {
            if (newGeom == null) return;

            if (!GeometryCollection.Contains(newGeom))
                GeometryCollection.Add(newGeom);

            if (bSelectNewGeom)
            {
                Selection.Clear();
                Selection.Add(newGeom);
            }
        }

        /// <summary> Удаление недостроенных примитивов </summary>
        public void DeleteNonInitializedGeometry()
        {
            foreach (IGeometry geom in GeometryCollection.Where(g => g != null && !g.IsInitialized).ToList())
                GeometryCollection.Remove(geom);
            foreach (IGeometry geom in NonIntializedSelectionGeom)
                Selection.Remove(geom);
        }

        /// <summary> Удаление выбранных примитивов; связи остальных с ними удаляются </summary>
        public void DeleteSelectedGeometry()
        {
            foreach (IGeometry geom in Selection.ToList())
                GeometryCollection.Remove(geom);
            Selection.Clear();
        }

        /// <summary>
        /// Сдвиг выбранных примитивов. Связи с невыбранными примитивами рвутся, примитивы,
        /// связанные с выбранными, следуют за ними
        /// </summary>
        public void MoveSelection(Vector delta)
        {
            List<IGeometry> moved = Selection.Where(g => g != null && g.IsInitialized).ToList();
            foreach (IGeometry geom in moved)
            {
                // Move рвет не все связи (у окружности и эллипса - только связь центра)
                List<IGeometry> left = GeometryCollection.Where(g => g != null && !moved.Contains(g) && _DependsOn(geom, g)).ToList();
                foreach (IGeometry g in left)
                    geom.RemoveDependency(g);
                geom.Move(delta, this, left.Any());
            }

            foreach (IGeometry geom in moved)
                _FireDependencies(geom);
        }

        /// <summary> Примитивы, связанные (в том числе через другие) с заданными </summary>
        public List<IGeometry> GetDependendGeometry(IEnumerable<IGeometry> geometries)
        {
            var sources = new List<IGeometry>(geometries.Where(g => g != null));
            var res = new List<IGeometry>();
            for (int i = 0; i < sources.Count; i++)
            {
                foreach (IGeometry geom in GeometryCollection)
                {
                    if (geom == null || res.Contains(geom) || !_DependsOn(geom, sources[i])) continue;
                    res.Add(geom);
                    sources.Add(geom);
                }
            }
            return res;
        }

        /// <summary> Примитив geom связан с примитивом source </summary>
        private static bool _DependsOn(IGeometry geom, IGeometry source)
        {
            if (geom == null || source == null || geom == source) return false;
            return geom.Dependencies.Values.Any(relations => relations != null &&
                relations.Any(r => r != null && r.GeometryGuid == source.GeometryGuid));
        }

        /// <summary>
        /// Примитив изменился: связанные с ним примитивы (в том числе через другие) переставляют свои точки.
        /// Проходов столько, сколько связанных примитивов: примитив, связанный с несколькими изменившимися,
        /// получает положение каждого из них уже после его перестановки
        /// </summary>
        private void _FireDependencies(IGeometry changedGeom)
        {
            List<IGeometry> affected = GetDependendGeometry(new[] { changedGeom });
            affected.Remove(changedGeom);
            var sources = new List<IGeometry>(affected) { changedGeom };
            for (int pass = 0; pass < affected.Count; pass++)
            {
                foreach (IGeometry geom in affected)
                {
                    foreach (IGeometry source in sources)
                    {
                        if (_DependsOn(geom, source)) geom.OnDependencyFired(source);
                    }
                }
            }
        }

        private void Geometry_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var geom = sender as IGeometry;
            if (geom != null) _FireDependencies(geom);
        }

        private void GeometryCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Удалённые примитивы (Reset не передаёт OldItems, поэтому сверяемся с коллекцией)
            foreach (IGeometry geom in _watchedGeometry.Where(g => !GeometryCollection.Contains(g)).ToList())
            {
                geom.PropertyChanged -= Geometry_PropertyChanged;
                _watchedGeometry.Remove(geom);
                Selection.Remove(geom);
                foreach (IGeometry other in GeometryCollection)
                    other?.RemoveDependency(geom);
            }

            // Новые примитивы
            foreach (IGeometry geom in GeometryCollection)
            {
                if (geom == null || _watchedGeometry.Contains(geom)) continue;
                geom.PropertyChanged += Geometry_PropertyChanged;
                _watchedGeometry.Add(geom);
            }
        }

        private void Selection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (IGeometry geom in e.OldItems)
                    if (geom != null) geom.IsSelected = Selection.Contains(geom);
            if (e.NewItems != null)
                foreach (IGeometry geom in e.NewItems)
                    if (geom != null) geom.IsSelected = true;
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (IGeometry geom in GeometryCollection)
                    if (geom != null) geom.IsSelected = Selection.Contains(geom);

            OnPropertyChanged(nameof(Selection));
        }

        #region INotifyPropertyChanged

        /// <summary> Изменилось свойство рисунка </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
