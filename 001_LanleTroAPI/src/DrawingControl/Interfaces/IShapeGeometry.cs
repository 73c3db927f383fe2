namespace LanleTroAPI.DrawingControl.Interfaces
{
    /// <summary> Примитив-фигура с контуром </summary>
    public interface IShapeGeometry
    {
    }
}
