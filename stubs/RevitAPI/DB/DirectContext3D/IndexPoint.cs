// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.IndexPoint): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class IndexPoint
    {
        public IndexPoint(int index)
        {
            Index = index;
        }

        public int Index { get; set; }

        public static int GetSizeInShortInts() => 1;
    }
}
