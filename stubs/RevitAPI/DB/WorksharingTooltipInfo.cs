// Stand-in for the Revit API (Autodesk.Revit.DB.WorksharingTooltipInfo): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>Who made, last changed and now owns an element of a workshared model.</summary>
    public class WorksharingTooltipInfo
    {
        public string Creator { get; internal set; } = string.Empty;

        public string Owner { get; internal set; } = string.Empty;

        public string LastChangedBy { get; internal set; } = string.Empty;
    }
}
