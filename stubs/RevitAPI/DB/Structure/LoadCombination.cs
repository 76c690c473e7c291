// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.LoadCombination): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>A load combination element: factored load cases or combinations.</summary>
    public class LoadCombination : Element
    {
        private List<LoadComponent> m_components = new List<LoadComponent>();
        private List<ElementId> m_usageIds = new List<ElementId>();

        public LoadCombinationType Type { get; set; } = LoadCombinationType.Combination;

        public LoadCombinationState State { get; set; } = LoadCombinationState.Serviceability;

        /// <summary>Made by another program than Revit (the stand-in: made by an add-in through Create).</summary>
        public bool IsThirdPartyGenerated { get; internal set; }

        public IList<LoadComponent> GetComponents() => new List<LoadComponent>(m_components);

        public void SetComponents(IList<LoadComponent> components) => m_components = new List<LoadComponent>(components);

        public IList<ElementId> GetUsageIds() => new List<ElementId>(m_usageIds);

        public void SetUsageIds(IList<ElementId> usageIds) => m_usageIds = new List<ElementId>(usageIds);

        public static LoadCombination Create(Document document, string name, LoadCombinationType type, LoadCombinationState state)
        {
            if (document.Elements.OfType<LoadCombination>().Any(c => c.Name == name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use: " + name);
            var combination = new LoadCombination { Name = name, Type = type, State = state, IsThirdPartyGenerated = true };
            document.AddElement(combination);
            return combination;
        }
    }
}
