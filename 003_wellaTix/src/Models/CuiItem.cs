/*
 * Empty common base that lets a group's Items hold both functions and stacked panels.
 */
namespace wellaTix.Models
{
    using LanleTroAPI.Mvvm;

    public class CuiItem : VmBase
    {
    }
}
