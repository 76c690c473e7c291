/*
 * Groups exported elements by their Revit construction phase pair and writes a staged calculation
 * for the solver input file. CollectPhases must run first. It records the document phases in
 * order, buckets each phased exportable by its created and demolished phase ids, sorts the buckets
 * and names them PA, PB and so on. Those names are shared by the writers.
 * WriteSecondaryGroupDefinitions lists each group with its element GUIDs.
 * WriteCalculationOfConstructionStages walks the phases, activating and dropping groups and
 * chaining each load step onto the previous one. The self-weight case comes from
 * CollectLoadCaseSelfWeight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;



namespace BrareRio.Analysis
{
  // stores everything concerning an interval of two phases:
  // same phase as element was created/modified and first phase where it is gone
  class ConstructionPhaseInterval
  {
    public ElementId                  CreatedPhaseId     = ElementId.InvalidElementId;
    public ElementId                  DemolishedPhaseId  = ElementId.InvalidElementId;
    /// <summary>
    /// Index into the document's phase list. FindIndex gives -1 when the id is not in that list,
    /// for example a demolished id of InvalidElementId on an element that is never demolished.
    /// </summary>
    public int                        CreatedPhaseIndex;   // acutal index in document phase list
    public int                        DemolishedPhaseIndex;
    public string                     BrarerioGroup      = String.Empty;
    public List<IExportable>          Exportables;
  }
 
  /// <summary>
  /// Orders intervals by created phase index, then by demolished index. Within one created phase, a
  /// never-demolished interval (index -1) sorts before demolished ones. For example, (0,-1) comes
  /// before (0,2), and both come before (1,-1).
  /// </summary>
  class ConstructionPhaseIntervalComparer : IComparer<ConstructionPhaseInterval>
  {
    public int Compare(ConstructionPhaseInterval x, ConstructionPhaseInterval y)
    {
      int sc = x.CreatedPhaseIndex.CompareTo(y.CreatedPhaseIndex);
      if (sc == 0)
        return x.DemolishedPhaseIndex.CompareTo(y.DemolishedPhaseIndex);
      else
        return sc;
    }
  }


  class ConstructionPhaseExporter
  {
    private Document _document ;
    private List<ElementId> _phases    ;
    private List<ConstructionPhaseInterval> _intervals ;
    private LoadCase _loadcase_selfweight;
    
    public ConstructionPhaseExporter(Document doc)
    {
      _document = doc;
      _phases = new List<ElementId>();
      _intervals = new List<ConstructionPhaseInterval>();

    }

    /// <summary>
    /// True only when at least one exportable had an element with phases, not merely when the
    /// document has phases.
    /// </summary>
    public bool HasPhases
    {
      get { return _intervals.Count > 0; }
    }

    /// <summary>
    /// Looks for the load case whose Number matches. If several match, the last one enumerated
    /// wins. If none match on the first call, the self-weight steps are later skipped.
    /// </summary>
    public void CollectLoadCaseSelfWeight(int lc_self_weight)
    {  // collect master data from current document
      FilteredElementCollector colllc = new FilteredElementCollector(_document).OfClass(typeof(LoadCase));
      foreach (LoadCase lc in colllc)
      {
        if (lc.Number == lc_self_weight)
          _loadcase_selfweight = lc;
      }
    }
               
    public void CollectPhases(System.Collections.Generic.IEnumerable<IExportable> exportables )
    {
      // Both lists are cleared, so each call rebuilds the intervals from scratch.
      _phases.Clear();
      _intervals.Clear();

      // document phases
      foreach (Phase phase in _document.Phases)
      {
        _phases.Add(phase.Id);
      }


      // collection exportables according phases
      foreach (IExportable exp in exportables)
      {
        // Exportables without an element, or whose element has no phases, go into no interval and
        // so get no group.
        Element el = exp.Element;   // if null, no mention to group will be given
        if (el != null && el.HasPhases())
        {
          // Exportables sharing the same created and demolished phase pair land in one interval,
          // so there is one group per distinct pair.
          ConstructionPhaseInterval interval = _intervals.Find(ci => ci.CreatedPhaseId == el.CreatedPhaseId && ci.DemolishedPhaseId == el.DemolishedPhaseId);
          if (interval == null)     // first creation of interval container.
          {
            int created_phase_index = 
              _phases.FindIndex(ph => 
                ph == el.CreatedPhaseId);

            int demolished_phase_index =   // INVALID_INDEX if not at all demolished
              _phases.FindIndex(ph => 
                ph == el.DemolishedPhaseId);

            interval = new ConstructionPhaseInterval()
            {
              CreatedPhaseId       = el.CreatedPhaseId,
              DemolishedPhaseId    = el.DemolishedPhaseId,
              CreatedPhaseIndex    = created_phase_index,
              DemolishedPhaseIndex = demolished_phase_index,
              Exportables          = new List<IExportable>()
            };

           _intervals.Add(interval);
          }

          interval.Exportables.Add(exp);
        }
      }
      
      // sort and assign automatic groups
      _intervals.Sort(new ConstructionPhaseIntervalComparer());
       
      // Names follow the sorted order. With three intervals, the earliest becomes PA, then PB,
      // then PC.
      char group_name = 'A';
      foreach (ConstructionPhaseInterval ci in _intervals)
      {
        ci.BrarerioGroup = String.Format("P{0}", group_name);
        ++group_name;
      }
       
    }

    /// <summary>
    /// Writes one GRP line per interval, titled with the name of its creation phase. Only
    /// structural lines and GAR2 exportables with an element are listed under it, each by GUID.
    /// Requires CollectPhases to have filled _intervals.
    /// </summary>
    public void  WriteSecondaryGroupDefinitions( StreamWriter dw)
    { // anounce in UNIXX the group and the GUIDS of the element
      
      dw.WriteLine("$ Secondary Groups derived from construction phases");
      
      foreach (ConstructionPhaseInterval ci in _intervals)
      {
        Element phc = _document.GetElement(ci.CreatedPhaseId);
 
        dw.WriteLine(@"GRP '{0}' TITL '{1}'", ci.BrarerioGroup, phc.Name);
        foreach(IExportable exp in ci.Exportables)
        {
          if (exp is Exportables.StructuralLine  ||
              exp is GAR2)          
          { 
            if (exp.Element != null)
            { 
              dw.WriteLine(@" GUID ID ""{0}""", exp.Element.UniqueId.ToString());
            }
          }
        }
      }
      dw.WriteLine();

    }

    /// <summary>
    /// Each phase that creates or demolishes something becomes one load step. Steps are numbered
    /// 4010, 4020 and so on, and each step after the first names the previous step's load case as
    /// its primary load case. For example, with phase 1 creating PA, phase 2 creating PB and phase
    /// 3 demolishing PA: step 4010 has PLC -, step 4020 has PLC 4010 with PA kept and PB first
    /// activated, and step 4030 has PLC 4020 with only PB kept.
    /// </summary>
    public void WriteCalculationOfConstructionStages(StreamWriter dw, System.Globalization.NumberFormatInfo nf, int ilang, bool keep_intermediate_lc, System.Collections.Generic.IEnumerable<int> load_cases)
    {
      // does nothing is no phases at all
      if (_phases.Count == 0)
        return;

      dw.WriteLine("+PROG ASE $ {0}", LocalResources.Instance.GetString("STR_CALC_STEP_CALCULATE_LIN_LC"));
      dw.WriteLine("HEAD");
      
      int id_lc = 4000;
      int delta_lc = 10;
      int id_lc_selfweight = _loadcase_selfweight != null ? _loadcase_selfweight.Number : 0;

      char solver = LicenseManagerLocal
            .LicenseExists( "ISOL") // non linear option
            ? '4'      
            : '-';

      double d_lambda = 1.0d;
      System.Collections.Generic.SortedSet<string> active_groups = new System.Collections.Generic.SortedSet< string >();

      foreach (ElementId phid in _phases)
      {
        Element ph = _document.GetElement(phid);
        
        List<ConstructionPhaseInterval> created_in_this_phase = _intervals.FindAll(ci => ci.CreatedPhaseId == ph.Id);
        List<ConstructionPhaseInterval> demolished_in_this_phase = _intervals.FindAll(ci => ci.DemolishedPhaseId == ph.Id);
        
        // Phases with no change produce no step, so load case numbers stay consecutive in steps of
        // delta_lc.
        if (created_in_this_phase.Count == 0 && demolished_in_this_phase.Count == 0)
          continue;
      
        // remove elements which are not valid any more
        foreach (ConstructionPhaseInterval ci in demolished_in_this_phase)
        {
          // Demolished groups are removed before the active groups are written, so they are left
          // out of this phase's system.
          active_groups.Remove(ci.BrarerioGroup);
        }

        dw.WriteLine("HEAD {0}", ph.Name);
        dw.WriteLine("PAGE UNII 0 LANO {0}", ilang.ToString());
        dw.WriteLine("CTRL CANT 0");
        dw.WriteLine("CTRL SOLV {0}", solver);
      

        // id_lc is still 4000 only before the first written step, which therefore has no primary
        // load case.
        if (id_lc == 4000)  // just auto start
          dw.WriteLine("SYST PLC -");
        else
          dw.WriteLine("SYST PLC {0}", id_lc);

        // keep the still active groups
        foreach (string g in active_groups)
        {
          dw.WriteLine("GRP '{0}' FACD -", g);
        }
      
        // Groups created here are added after the still-active loop has run. Each one therefore
        // gets only its first-activation line and is not written twice.
        foreach (ConstructionPhaseInterval ci in created_in_this_phase)
        {
          active_groups.Add(ci.BrarerioGroup);
          dw.WriteLine("GRP '{0}' FACD - PLC 0 $ first activation", ci.BrarerioGroup);
        }
      
        id_lc += delta_lc;
        string name = ph.Name;

        // DLZ uses F2 with the given number format, so 1.0 becomes 1.00, or 1,00 when nf uses a
        // comma as decimal separator.
        dw.WriteLine(@"LC {0} TYPE - DLZ {1} TITL '{2}'", 
          id_lc, d_lambda.ToString("F2", nf), name);
         
        dw.WriteLine("END");
      } // phases ^^


      // self weight as last load step to save activation of groups 
      if (_loadcase_selfweight != null)
      {
        string ltype = "G";
        string ltitl = _loadcase_selfweight.Name;
        dw.WriteLine("HEAD {0}", "Self Weight");
        dw.WriteLine("PAGE UNII 0 LANO {0}", ilang.ToString());
        dw.WriteLine("CTRL SOLV {0}", solver);
        // The self-weight step builds on the last phase step and uses only the groups still active
        // at the end.
        dw.WriteLine("SYST PLC {0}", id_lc);
        foreach (string g in active_groups)
        {
          dw.WriteLine("GRP '{0}' FACD -", g);
        }
        string d_lambda_str = d_lambda.ToString("F2", nf);
        dw.WriteLine("LC {0} TYPE {1} DLZ {2} TITL '{3}'", id_lc_selfweight, ltype, d_lambda_str, ltitl);
        dw.WriteLine("END");
      }

      dw.WriteLine();
 
      // The remaining requested load cases, without duplicates and without the self-weight number,
      // go into a further block using the final active groups. When no self-weight case was found,
      // the number compared against is 0.
      System.Collections.Generic.IEnumerable<int> lsq = load_cases.Where(lc => lc != id_lc_selfweight).Distinct();
      if( lsq.Count() > 0 )
      {
        dw.WriteLine("HEAD {0}", "Self Weight");
        dw.WriteLine("PAGE UNII 0 LANO {0}", ilang.ToString());
        dw.WriteLine("CTRL SOLV {0}", solver);
        foreach (string g in active_groups)
        {
          dw.WriteLine("GRP '{0}' FACD -", g);
        }
        foreach (int lc in lsq)
        {
          dw.WriteLine("LC {0}", lc);
        }
        dw.WriteLine("END");
      }


      dw.WriteLine("END");
      dw.WriteLine();

      if(!keep_intermediate_lc)
      {
        dw.WriteLine("+PROG SOFILOAD");
        dw.WriteLine("HEAD");
        // Deletes exactly the step load cases written above, from 4010 up to the last id_lc. If no
        // step was written, id_lc is still 4000 and nothing is deleted.
        for (int lc = 4010; lc <= id_lc; lc += delta_lc)
        {
          dw.WriteLine("LC {0} TYPE DEL", lc);
        }
        dw.WriteLine("END");
      }
    }


    /// <summary>
    /// Returns the groups whose interval has InvalidElementId as its demolished phase, which are
    /// the groups still standing after the last phase.
    /// </summary>
    public System.Collections.Generic.List<string> GetSecondaryGroupsOfFinalPhase()
    { // those groups not deleted in latest phase
      System.Collections.Generic.List< string > groups = new List<string>();
      foreach (ConstructionPhaseInterval ci in _intervals)
      {
        if (ci.DemolishedPhaseId == ElementId.InvalidElementId)
          groups.Add(ci.BrarerioGroup);
      }
      return groups;

    }



  }

 
}
