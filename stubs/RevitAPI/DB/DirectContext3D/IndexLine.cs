// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.IndexLine): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class IndexLine
    {
        public IndexLine(int index0, int index1)
        {
            Index0 = index0;
            Index1 = index1;
        }

        public int Index0 { get; set; }

        public int Index1 { get; set; }

        public static int GetSizeInShortInts() => 2;
    }
}
