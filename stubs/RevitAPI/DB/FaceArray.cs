// Stand-in for the Revit API (Autodesk.Revit.DB.FaceArray): not Revit's code, written from the add-ins' calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FaceArray : IEnumerable
    {
        private readonly List<Face> _faces = new List<Face>();

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Face this[int index] => _faces[index];

        public Face get_Item(int index) => _faces[index];

        public int Size => _faces.Count;

        public bool IsEmpty => _faces.Count == 0;

        public void Append(Face face) => _faces.Add(face);

        public IEnumerator GetEnumerator() => _faces.GetEnumerator();
    }
}
