// Stand-in for the Revit API (Autodesk.Revit.DB.CompoundStructure): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The layers of a wall, floor or roof type, the structural one marked by index.</summary>
    public class CompoundStructure
    {
        private readonly List<CompoundStructureLayer> _layers;

        private CompoundStructure(IList<CompoundStructureLayer> layers)
        {
            _layers = new List<CompoundStructureLayer>(layers);
        }

        public IList<CompoundStructureLayer> GetLayers() => new List<CompoundStructureLayer>(_layers);

        public double GetLayerWidth(int layerIdx) => _layers[layerIdx].Width;

        /// <summary>The total width of all layers.</summary>
        public double GetWidth() => _layers.Sum(l => l.Width);

        /// <summary>The index of the structural material layer, or -1.</summary>
        public int StructuralMaterialIndex { get; set; } = -1;

        /// <summary>The index of the layer of variable thickness, or -1.</summary>
        public int VariableLayerIndex { get; set; } = -1;
    }
}
