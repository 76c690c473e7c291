// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.DrawContext's renderer side): not Revit's code. One FlushBuffer call as the renderer receives it.
namespace Autodesk.Revit.DB.DirectContext3D
{
    public class DrawCall
    {
        public VertexBuffer VertexBuffer { get; set; }
        public int VertexCount { get; set; }
        public IndexBuffer IndexBuffer { get; set; }
        public int IndexCount { get; set; }
        public VertexFormat VertexFormat { get; set; }
        public EffectInstance EffectInstance { get; set; }
        public PrimitiveType PrimitiveType { get; set; }
        public int Start { get; set; }
        public int PrimitiveCount { get; set; }
        public Transform WorldTransform { get; set; }
        public bool TransparentPass { get; set; }
    }
}
