// Stand-in for the Revit API (Autodesk.Revit.DB.Structure.RebarHostData): not Revit's code, written from the add-ins' calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The reinforcement a host element holds, found among the document's elements.</summary>
    public class RebarHostData
    {
        private readonly Element _host;

        private RebarHostData(Element host)
        {
            _host = host;
        }

        /// <summary>Null for an element that is not in a document.</summary>
        public static RebarHostData GetRebarHostData(Element host)
        {
            return host?.Document == null ? null : new RebarHostData(host);
        }

        /// <summary>The host's faces exposed for cover; the stand-in keeps no face geometry, so none.</summary>
        public IList<Reference> GetExposedFaces() => new List<Reference>();

        /// <summary>The cover type common to all faces; the stand-in keeps none.</summary>
        public RebarCoverType GetCommonCoverType() => null;

        /// <summary>The cover type of one face; the stand-in keeps none.</summary>
        public RebarCoverType GetCoverType(Reference face) => null;

        private bool hosted(ElementId hostId) => hostId != null && hostId.IntegerValue == _host.Id.IntegerValue;

        public IList<Rebar> GetRebarsInHost() => _host.Document.Elements.OfType<Rebar>().Where(r => hosted(r.GetHostId())).ToList();

        public IList<AreaReinforcement> GetAreaReinforcementsInHost() => _host.Document.Elements.OfType<AreaReinforcement>().Where(r => hosted(r.GetHostId())).ToList();

        public IList<PathReinforcement> GetPathReinforcementsInHost() => _host.Document.Elements.OfType<PathReinforcement>().Where(r => hosted(r.GetHostId())).ToList();
    }
}
