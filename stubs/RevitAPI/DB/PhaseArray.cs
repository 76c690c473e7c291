// Stand-in for the Revit API (Autodesk.Revit.DB.PhaseArray): not Revit's code, written from the add-ins' calls.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>The phases of a project, in their order.</summary>
    public class PhaseArray : IEnumerable<Phase>
    {
        private readonly List<Phase> m_phases;

        internal PhaseArray(IEnumerable<Phase> phases) { m_phases = new List<Phase>(phases); }

        public int Size => m_phases.Count;

        public bool IsEmpty => m_phases.Count == 0;

        public Phase get_Item(int index) => m_phases[index];

        public IEnumerator<Phase> GetEnumerator() => m_phases.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
