// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.IndexTriangle): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class IndexTriangle
    {
        public IndexTriangle(int index0, int index1, int index2)
        {
            Index0 = index0;
            Index1 = index1;
            Index2 = index2;
        }

        public int Index0 { get; set; }

        public int Index1 { get; set; }

        public int Index2 { get; set; }

        public static int GetSizeInShortInts() => 3;
    }
}
