// Stand-in for Dynamo (Autodesk.DesignScript.Geometry.IndexGroup): not Dynamo's code, written from the nodes' use.
namespace Autodesk.DesignScript.Geometry
{
    /// <summary>The vertex indices of one mesh face (a quad).</summary>
    public class IndexGroup
    {
        private IndexGroup(uint a, uint b, uint c, uint d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public uint A { get; }
        public uint B { get; }
        public uint C { get; }
        public uint D { get; }

        public static IndexGroup ByIndices(uint a, uint b, uint c, uint d)
        {
            return new IndexGroup(a, b, c, d);
        }
    }
}
