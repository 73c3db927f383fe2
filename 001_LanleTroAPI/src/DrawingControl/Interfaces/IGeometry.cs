namespace LanleTroAPI.DrawingControl.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Примитив чертежа: то, что рисует, выбирает, редактирует ручками и связывает с другими
    /// примитивами DrawingControl и DrawingDocument
    /// </summary>
    public interface IGeometry : INotifyPropertyChanged
    {
        /// <summary> Идентификатор примитива </summary>
        Guid GeometryGuid { get; }

        /// <summary> Примитив построен (все точки заданы) </summary>
        bool IsInitialized { get; }

        /// <summary> Примитив выбран (ведёт DrawingDocument по своему списку Selection) </summary>
        bool IsSelected { get; set; }

        /// <summary> Примитив под мышью </summary>
        bool IsMouseHover { get; set; }

        /// <summary> Примитив можно выбрать </summary>
        bool CanBeSelected { get; }

        /// <summary>
        /// Связи с другими примитивами: ключ - индекс ручки, значение - связи этой точки
        /// </summary>
        Dictionary<int, List<IGeometryRelation>> Dependencies { get; }

        /// <summary> Очередная точка при построении примитива мышью </summary>
        /// <param name="globalPoint">Точка в глобальных координатах</param>
        /// <param name="bInit">True - точка зафиксирована, False - предпросмотр</param>
        /// <param name="drawingInfo">Параметры чертежа</param>
        /// <param name="geomUnderPnt">Примитив под точкой, к которому привязывается точка</param>
        bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null);

        /// <summary> Рисование в локальных координатах </summary>
        void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc);

        /// <summary> Ручки примитива и их точки в глобальных координатах </summary>
        Dictionary<IGeometryGripPoint, Point> GetGripPoints();

        /// <summary> Перенос ручки в новую точку </summary>
        bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null);

        /// <summary> Точка примитива, ближайшая к заданной </summary>
        Point GetNearestPoint(Point globalPnt);

        /// <summary> Размещение примитива в точке при перетаскивании из библиотеки </summary>
        void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo);

        /// <summary> Сдвиг примитива </summary>
        /// <param name="moveOffset">Вектор сдвига</param>
        /// <param name="drawingInfo">Параметры чертежа</param>
        /// <param name="bRemoveDependencies">True - связи сдвигаемого примитива удаляются</param>
        bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies);

        /// <summary> Связь точки на этом примитиве, по которой точку можно найти после его изменения </summary>
        IGeometryRelation GetRelation(Point pointOnGeom);

        /// <summary> Точка на этом примитиве по связи, полученной из GetRelation </summary>
        bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom);

        /// <summary> Удалить все связи с заданным примитивом </summary>
        void RemoveDependency(IGeometry geom);

        /// <summary> Примитив geom, с которым связан этот, изменился: связанные точки переставляются </summary>
        void OnDependencyFired(IGeometry geom);
    }
}
