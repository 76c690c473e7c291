/*
 * Holds the data gathered for an analysis export: the Revit document, a path and timing text,
 * design-element info keyed by integer, five result lists and separate counts for each element
 * kind.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;
using System.Collections.Generic;

namespace BrareRio.Analysis
{
	public class ExportAnalysisData
	{
		public Document document { get; set; }
		
		/// <summary>
		/// True when any of the five result lists has entries; de_infos and the count fields are
		/// not consulted.
		/// </summary>
		public bool ContainsResults => beam_results.Count > 0 || 
			column_results.Count > 0 || 
			wall_results.Count > 0 || 
			de_results.Count > 0 || 
			supp_forces.Count > 0;

		public string cdb_path = "";
		public string time_needed_cdb_read = "";

		public Dictionary<int, DesignElement> de_infos = new Dictionary<int, DesignElement>();
		public List<BeamResults> beam_results = new List<BeamResults>();
		public List<ColumnResults> column_results = new List<ColumnResults>();
		public List<WallResultants> wall_results = new List<WallResultants>();
		public List<MemberResults> de_results = new List<MemberResults>();
		public List<SupportForce> supp_forces = new List<SupportForce>();
		public int column_count;
		public int beam_count;
		public int wall_count;
		public int de_count;
		public int support_count;
	}
}
