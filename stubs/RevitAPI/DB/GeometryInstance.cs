// Stand-in for the Revit API (Autodesk.Revit.DB.GeometryInstance): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB
{
    /// <summary>Symbol geometry placed by a transform.</summary>
    public class GeometryInstance : GeometryObject
    {
        /// <summary>The stand-in's way to make one: the symbol's geometry and where it is placed.</summary>
        public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
        {
            SymbolGeometry = symbolGeometry;
            Transform = transform ?? Transform.Identity;
        }

        internal GeometryElement SymbolGeometry { get; }

        public Transform Transform { get; }

        public GeometryElement GetSymbolGeometry() => SymbolGeometry;

        public GeometryElement GetSymbolGeometry(Transform transform) => SymbolGeometry.GetTransformed(transform);

        public GeometryElement GetInstanceGeometry() => SymbolGeometry.GetTransformed(Transform);

        public GeometryElement GetInstanceGeometry(Transform transform) => SymbolGeometry.GetTransformed(transform.Multiply(Transform));
    }
}
