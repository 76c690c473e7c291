/*
 * Keeps one BuildingManager per Revit document in a static dictionary keyed by the document's hash
 * code, and each manager holds a BuildingGraph built from that document. GetInitializedInstance
 * takes the cached manager, opens a .cdb file found beside the document's main system path and
 * refreshes the graph from it. GetUncachedInitialized builds a fresh manager outside the cache and
 * reads a .cdb path given by the caller. Both return null when the file cannot be opened.
 */
using Autodesk.Revit.DB;

using BrareRio.DB;

using System;
using System.Collections.Generic;
using System.IO;

namespace BrareRio.Analysis
{
  public class BuildingManager
  {
    Autodesk.Revit.DB.Document m_revitDocument;

    BuildingGraph m_building_graph;
    public BuildingGraph BuildingGraph { get { return m_building_graph; } }

    BuildingManager(Autodesk.Revit.DB.Document doc)
    {
      m_revitDocument = doc;
      m_building_graph = new BuildingGraph(doc);
    }

    /// <summary>
    /// Created lazily on the first Instance call; this class only ever adds entries to it.
    /// </summary>
    static Dictionary<int, BuildingManager> m_theBuildingManagers = null;

    public static BuildingManager GetInitializedInstance(Autodesk.Revit.DB.Document doc)
    {
      try
      {
        BuildingManager bldMgr = BuildingManager.Instance(doc);
        if (bldMgr == null)
        {
          throw new ApplicationException("Unable to initialize Building graph");
        }

        using (FileCdb cdb = new FileCdb())
        {
          var dir = Application.Instance.MainSystemPathName(doc);
          if (string.IsNullOrWhiteSpace(dir))
          {
            // The manager stays in the cache even when null is returned here.
            return null;
          }
          // Only the extension is swapped, so a main path ending in proj.sys yields proj.cdb in
          // the same folder.
          string cdbfile = Path.ChangeExtension(dir, ".cdb");
          if (((ICdb)cdb).open(cdbfile) != CdbError.Ok)
          {
            return null;
          }
          bldMgr.BuildingGraph.UpdateFrom(cdb);
        }
        return bldMgr;
      }
      catch (Exception ex)
      {
        // Any exception, including the one thrown above, is reported through the assert helper and
        // becomes a null result.
        Debug.rvt_assert(false, ex.Message);
        return null;
      }
    }

    public static BuildingManager Instance(Autodesk.Revit.DB.Document doc)
    {
      if (doc == null) { throw new System.ArgumentNullException(); }
      if (m_theBuildingManagers == null)
      {
        m_theBuildingManagers = new Dictionary<int, BuildingManager>();
      }
      var key = doc.GetHashCode();

      BuildingManager mgr = null;
      if (!m_theBuildingManagers.TryGetValue(key, out mgr))
      {
        mgr = new BuildingManager(doc);
        m_theBuildingManagers.Add(key, mgr);
      }
      return mgr;
    }

    public static BuildingManager GetUncachedInitialized(Autodesk.Revit.DB.Document doc, string cdbfullname)
    {
      try
      {
        // This manager is not added to the static dictionary, so Instance calls never return it.
        BuildingManager bldMgr = new BuildingManager(doc);
        if (bldMgr == null)
        {
          throw new ApplicationException("Unable to initialize Building graph");
        }
        using (FileCdb cdb = new FileCdb())
        {
          var cdbErr = ((ICdb)cdb).open(cdbfullname);
          if (cdbErr != CdbError.Ok)
          {
            MessageBox.notification("FEAX_STR_BUILDING_MANAGER", "FEAX_MSG_SUBSYSTEM_CDB_INIT_FAILED");
            return null;
          }
          bldMgr.BuildingGraph.UpdateFrom(cdb);
        }
        return bldMgr;
      }
      catch (Exception)
      {
        throw;
      }
    }
  }
}
