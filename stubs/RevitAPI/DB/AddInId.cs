// Stand-in for the Revit API (Autodesk.Revit.DB.AddInId): not Revit's code, written from the add-ins' calls.
using System;

namespace Autodesk.Revit.DB
{
    /// <summary>The id of an add-in, the GUID of its manifest entry.</summary>
    public class AddInId
    {
        private readonly Guid m_guid;

        public AddInId(Guid guid)
        {
            m_guid = guid;
        }

        public Guid GetGUID() => m_guid;

        public override string ToString() => m_guid.ToString();
    }
}
