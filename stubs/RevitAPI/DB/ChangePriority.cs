// Stand-in for the Revit API (Autodesk.Revit.DB.ChangePriority): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum ChangePriority
  {
    GridsLevelsReferencePlanes,
    Annotations,
    Views,
    FloorsRoofsStructuralWalls,
    FreeStandingComponents,
    Structure,
    MassingAndSite,
    DoorsOpeningsWindows,
    RoomsSpacesZones,
    MEPAccessoriesFittingsSegmentsWires,
    MEPCalculations,
    MEPFixtures,
    MEPSystems,
    Rebar,
    Connections
  }
}
