/*
 * Runs a Revit external command that collects every structural load (point, line and area) in the
 * active document into grid rows and shows them in a modal load case explorer window. subExecute
 * works out a DPI-corrected window position, docks the document and creates a LoadCaseMarker for
 * the active UI document. It then builds the rows with ExploreLoadCases and keeps the marker alive
 * until the dialog closes. ExploreLoadCases reads the stored load nature mapping to name each
 * row's action. It converts forces and extents to kN and metres with downward forces shown as
 * positive, resolves each load's level, and flags the loads collected in the active view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BrareRio.DB;
using BrareRio.DBUtils;
using BrareRio.WPF;

using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Manual mode: Revit opens no transaction for this command, so any model change has to open
    /// its own.
    /// </summary>
    [TransactionAttribute( TransactionMode.Manual )]
    public class ExploreLoads : AnalysisCommand
    {
        /// <summary>
        /// Any exception inside the try shows a notification and returns Failed instead of
        /// propagating to Revit.
        /// </summary>
        protected override Result subExecute( ExternalCommandData cmdData, ref string message, ElementSet element_set )
        {
            var doc = RevitUIApplication.ActiveUIDocument.Document;
            ICdb view_cdb = null;

            // position of the window
            double left = 5;
            double top = 100;

            // correct position of the window by DPI factor
            var resolutionAdapter = ResolutionAdapter.Instance;
            // Offsets the fixed position by the main window's origin, scaled to 96-DPI units.
            // Example: main window Left 300 at DpiX 144 gives left = 5 + 300 × 96/144 = 205. With
            // no DPI reported, the window stays at 5,100.
            if( resolutionAdapter.DpiX > 0 &&
                resolutionAdapter.DpiY > 0 )
            {
                left = left + cmdData.Application.MainWindowExtents.Left * ( 96.0 / resolutionAdapter.DpiX );
                top = top + cmdData.Application.MainWindowExtents.Top * ( 96.0 / resolutionAdapter.DpiY );
            }

            try
            {
                // dock the document
                DocumentUnitHelper.DockDocument( doc );

                // get the load case marker to give the ability to manage the markers of the left and right viewport
                // and to show the loads case within it
                using( LoadCaseMarker loadCaseMarker = LoadCaseMarker.Create( cmdData.Application.ActiveUIDocument ) )
                {
                    // create the grid view data for the load cases
                    List<LoadCaseExploredData> loadCase = ExploreLoadCases( doc, cmdData.Application.ActiveUIDocument.ActiveGraphicalView );

                    // create and open the exploration window
                    var window = new LoadCaseExplorerDlg( loadCase, loadCaseMarker );
                    Threading.RevitProcess.instance().setMainWindowAsOwner( window );
                    WindowPlacingManager.Instance.Manage( window );
                    window.Left = left;
                    window.Top = top;
                    // Blocks until the explorer closes; the window's result is ignored and the
                    // command reports Succeeded.
                    window.ShowDialog();
                }
            }
            catch( Exception e )
            {
                BrareRio.Analysis.MessageBox.notification( "FEAX_TITLE", "MSG_OPERATION_ABORTED_BECAUSE_OF_EXCEPTION" );
                Debug.rvt_assert( false, e.Message );
                return Result.Failed;
            }
            finally
            {
                view_cdb?.Dispose();
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns one row for each non-type LoadBase element in the document, not only those in
        /// the view. current_view may be null, and then no row is marked visible.
        /// </summary>
        public List<LoadCaseExploredData> ExploreLoadCases( Document doc, View current_view )
        {
            var loadBases = new FilteredElementCollector( doc ).WhereElementIsNotElementType().OfClass( typeof( LoadBase ) ).Cast<LoadBase>().ToList();
            // Keyed by integer id so each document load can be checked for presence in the view in
            // constant time.
            var viewLoadBases = current_view != null ?
                new FilteredElementCollector( doc, current_view.Id ).WhereElementIsNotElementType().OfClass( typeof( LoadBase ) ).Cast<LoadBase>().ToDictionary( v => v.Id.IntegerValue ) : null;

            // read the dictionary for the mapping of Brarerio load cases and Revit load cases from the Revit model
            MappedBrarerioLoadNatureDictionary loadNature = BrareRio.DBUtils.StorableDataHelper<MappedBrarerioLoadNatureDictionary>.Read( doc ).FirstOrDefault();

            // create the grid data list
            var gridViewData = new List<BrareRio.Analysis.UI.LoadCaseExploredData>();
            foreach( var loadBase in loadBases )
            {
                // find Brarerio load case
                LoadNature origLoadNature = LoadHelper.getLoadNature( loadBase );
                string actionName = loadNature?.GetMappedBrarerioAction( origLoadNature ) ?? string.Empty;

                // A load without a load case gets number 0, so BrareRioAction reads "(0)" when
                // there is also no mapping.
                var gridRow = new BrareRio.Analysis.UI.LoadCaseExploredData()
                {
                    LoadId = loadBase.UniqueId,
                    LoadCaseNumber = loadBase.LoadCase?.Number ?? 0,
                    LoadCaseName = loadBase.LoadCaseName,
                    LoadNatureName = loadBase.LoadNatureName,
                    BrareRioAction = $"{actionName}({loadBase.LoadCase?.Number ?? 0})"
                };

                // calculate the load magnitude
                if( loadBase is PointLoad pointLoad )
                {
                    gridRow.LoadCategory = "Point";
                    gridRow.Extend = 1;

                    // The sign is flipped so downward loads show as positive. Example: Z = -10 kN
                    // gives Force_Z 10. A point load's total equals its force because Extend is 1.
                    gridRow.Force_Z = -1 * UnitUtils.ConvertFromInternalUnits( pointLoad.ForceVector.Z, UnitTypeId.Kilonewtons );
                    gridRow.Force_Z_Formatted = DocumentUnitHelper.Instance.ValueStringFormatter( gridRow.Force_Z, "N[" );
                    
                    gridRow.Force_Z_Total = gridRow.Force_Z; 
                }
                else if( loadBase is LineLoad lineLoad )
                {
                    gridRow.LoadCategory = "Line";
                    var length = lineLoad.GetCurve().ApproximateLength;
                    gridRow.Extend = UnitUtils.ConvertFromInternalUnits( length, UnitTypeId.Meters );

                    // Treated as uniform when the second vector is zero or both Z values agree
                    // within 1e-5. Example: Z = -2 kN/m over 3 m gives Force_Z 2 and total 6 kN.
                    if( lineLoad.ForceVector2.IsZeroLength() || Math.Abs( lineLoad.ForceVector2.Z - lineLoad.ForceVector1.Z ) < 1e-5 )
                    {
                        gridRow.Force_Z = -1 * UnitUtils.ConvertFromInternalUnits( lineLoad.ForceVector1.Z, UnitTypeId.KilonewtonsPerMeter );
                        gridRow.Force_Z_Formatted = DocumentUnitHelper.Instance.ValueStringFormatter( gridRow.Force_Z, "CF[" );
                        gridRow.Force_Z_Total = gridRow.Force_Z * gridRow.Extend;
                    }
                    else
                    {
                        // A varying line load uses the mean intensity, labelled "var". Example: -2
                        // and -4 kN/m over 3 m gives 3 and total 9 kN.
                        gridRow.Force_Z = -1 * UnitUtils.ConvertFromInternalUnits( 0.5 * ( lineLoad.ForceVector1.Z + lineLoad.ForceVector2.Z ), UnitTypeId.KilonewtonsPerMeter );
                        gridRow.Force_Z_Formatted = "var";
                        gridRow.Force_Z_Total = gridRow.Force_Z * gridRow.Extend;
                    }
                }
                else if( loadBase is AreaLoad areaLoad )
                {
                    gridRow.LoadCategory = "Area";
                    gridRow.Extend = UnitUtils.ConvertFromInternalUnits( areaLoad.Area, UnitTypeId.SquareMeters );

                    // Uniform when only one vector is set, or when there are two with equal Z and
                    // no third. Three vectors fall to the last branch.
                    if( areaLoad.ForceVector2.IsZeroLength() ||
                        ( areaLoad.ForceVector3.IsZeroLength() && Math.Abs( areaLoad.ForceVector2.Z - areaLoad.ForceVector1.Z ) < 1e-5 ) )
                    {
                        gridRow.Force_Z = -1 * UnitUtils.ConvertFromInternalUnits( areaLoad.ForceVector1.Z, UnitTypeId.KilonewtonsPerSquareMeter );
                        gridRow.Force_Z_Formatted = DocumentUnitHelper.Instance.ValueStringFormatter( gridRow.Force_Z, "CFL[" );
                        // Area times force is converted as a whole to kN, rather than multiplying
                        // the already converted values.
                        gridRow.Force_Z_Total = -1 * UnitUtils.ConvertFromInternalUnits( areaLoad.Area * areaLoad.ForceVector1.Z, UnitTypeId.Kilonewtons );
                    }
                    else if( areaLoad.ForceVector3.IsZeroLength() )
                    {
                        // Two differing vectors give the mean intensity, and the same mean times
                        // area gives the total.
                        gridRow.Force_Z = -1 * UnitUtils.ConvertFromInternalUnits( 0.5 * ( areaLoad.ForceVector1.Z + areaLoad.ForceVector2.Z ), UnitTypeId.KilonewtonsPerSquareMeter );
                        gridRow.Force_Z_Formatted = "var";
                        gridRow.Force_Z_Total = -1 * UnitUtils.ConvertFromInternalUnits( areaLoad.Area * 0.5 * ( areaLoad.ForceVector1.Z + areaLoad.ForceVector2.Z ), UnitTypeId.Kilonewtons );
                    }
                    else
                    {
                        Debug.rvt_assert( false, "missing implementation" );
                        gridRow.Force_Z_Formatted = "Failed";
                    }
                }
                else
                {
                    // Loads of any other kind keep their category and Force_Z unset.
                    gridRow.Force_Z_Total = 0;
                }

                // find the level
                ElementId levelId = loadBase.LevelId;
                // A hosted load without its own level takes the host's level. Failing that, it
                // takes the level of the element looked up by the host's id.
                if( levelId == ElementId.InvalidElementId && loadBase.IsHosted )
                {
                    // try to get the host level 
                    levelId = loadBase.HostElement.LevelId;

                    if( levelId == ElementId.InvalidElementId )
                    {
                        levelId = doc.GetElement( loadBase.HostElement.GetElementId() ).LevelId;
                    }
                }
                if( levelId != ElementId.InvalidElementId )
                {
                    // The level name stays unset when no level was found or the id resolves to
                    // nothing.
                    gridRow.Level = doc.GetElement( levelId )?.Name;
                }

                //--determine visibility in actual view
                if( viewLoadBases?.ContainsKey( loadBase.Id.IntegerValue ) == true )
                {
                    // Set only for loads the view collector returned. A null dictionary yields
                    // null, which is not true.
                    gridRow.IsVisibleInView = true;
                }

                gridViewData.Add( gridRow );
            }

            return gridViewData;
        }
    }
}
