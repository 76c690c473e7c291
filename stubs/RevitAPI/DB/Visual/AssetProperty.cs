// Stand-in for the Revit API (Autodesk.Revit.DB.Visual.AssetProperty): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Visual
{
    /// <summary>A named value of an appearance asset; other assets may be connected to it.</summary>
    public class AssetProperty
    {
        private readonly List<AssetProperty> _connected = new List<AssetProperty>();

        public AssetProperty(string name, AssetPropertyType type)
        {
            Name = name;
            Type = type;
        }

        protected AssetProperty(AssetPropertyType type)
        {
            Type = type;
        }

        public string Name { get; }

        public AssetPropertyType Type { get; }

        public int NumberOfConnectedProperties => _connected.Count;

        public IList<AssetProperty> GetAllConnectedProperties() => new List<AssetProperty>(_connected);

    }
}
