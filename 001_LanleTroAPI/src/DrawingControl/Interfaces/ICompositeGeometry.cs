namespace LanleTroAPI.DrawingControl.Interfaces
{
    /// <summary> Составной примитив, в который входит примитив </summary>
    public interface ICompositeGeometry
    {
    }
}
