// Stand-in for the Revit API (Autodesk.Revit.DB.DirectContext3D.DrawContext): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.DirectContext3D
{
    /// <summary>
    /// No renderer stands behind it: the pass state and camera are set by the host, and every
    /// flushed buffer is kept in DrawCalls with the world transform that was current.
    /// </summary>
    public static class DrawContext
    {
        private static Transform _worldTransform = Transform.Identity;

        public static bool TransparentPass { get; set; }

        public static bool Interrupted { get; set; }

        public static Camera Camera { get; set; } = new Camera();

        public static List<DrawCall> DrawCalls { get; } = new List<DrawCall>();

        public static bool IsTransparentPass() => TransparentPass;

        public static bool IsInterrupted() => Interrupted;

        public static Camera GetCamera() => Camera;

        public static void SetWorldTransform(Transform transform) => _worldTransform = transform;

        public static void FlushBuffer(VertexBuffer vertexBuffer, int vertexCount, IndexBuffer indexBuffer, int indexCount,
            VertexFormat vertexFormat, EffectInstance effectInstance, PrimitiveType primitiveType, int start, int primitiveCount)
        {
            DrawCalls.Add(new DrawCall
            {
                VertexBuffer = vertexBuffer,
                VertexCount = vertexCount,
                IndexBuffer = indexBuffer,
                IndexCount = indexCount,
                VertexFormat = vertexFormat,
                EffectInstance = effectInstance,
                PrimitiveType = primitiveType,
                Start = start,
                PrimitiveCount = primitiveCount,
                WorldTransform = _worldTransform,
                TransparentPass = TransparentPass
            });
        }
    }
}
