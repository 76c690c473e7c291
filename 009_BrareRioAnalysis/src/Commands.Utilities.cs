/*
 * Holds Revit external commands, each overriding subExecute: an empty test command, a renumbering
 * of analytical model elements, a load-combination editor and three commands that open folders in
 * the shell. Most commands catch exceptions, copy the text into the ref message and return Failed.
 * Renumbering runs in one manual transaction. It gives each analytical element's host properties a
 * new id and writes the matching number into a Revit parameter. The load-combination command
 * brackets its dialog with the agent's BeginEdit, and then either EndEdit or DiscardEdit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;


using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;






namespace BrareRio.Analysis
{
  #region Test
  [Autodesk.Revit.Attributes.Transaction ( Autodesk.Revit.Attributes.TransactionMode.ReadOnly)]
  class TestCmd : NoLicCommand
  {
    /// <summary>
    /// Returns Succeeded without reading or changing the document.
    /// </summary>
    protected override Autodesk.Revit.UI.Result subExecute ( Autodesk.Revit.UI.ExternalCommandData revit, ref string message, Autodesk.Revit.DB.ElementSet elements )
    {
      try
      {
        return Result.Succeeded;
      }
      catch ( Exception exc )
      {
        message = exc.Message;
        return Result.Failed;
      }
    }
  }
  #endregion





  #region Special Commands for Revit 2008, 2009, 2010 !!!

  [Autodesk.Revit.Attributes.Transaction ( Autodesk.Revit.Attributes.TransactionMode.Manual )]
  class RenumberStructuralElementsCmd : NoLicCommand
  {
    protected override Autodesk.Revit.UI.Result subExecute ( Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet elements )
    {
      UIDocument doc = cmdData.Application.ActiveUIDocument;
      Document document = doc.Document;

      try
      {
        Properties.PropertyManager propertyManager = new Properties.PropertyManager ( document );

        int iPointNo = 1000;
        int iLineNo  = 1000;
        int iAreaNo  = 1000;

        using ( Transaction t = new Transaction ( document ) )
        {
          // If Start does not return Started, the body is skipped and the command still returns
          // Succeeded with nothing changed.
          if ( t.Start ( "Renumber Structural Elements" ) == TransactionStatus.Started )
          {
            // Ids follow the collector's iteration order, so the same model can be numbered
            // differently if that order changes.
            FilteredElementCollector collector = new FilteredElementCollector ( document ).OfClass ( typeof ( AnalyticalModel ) );
            foreach ( Element i in collector )
            {
              // Properties are read from and stored on the host element found through
              // GetElementId, not on the analytical model itself.
              Element element = BrareRio.DBUtils.DocumentHelper.getElement ( document, (i as AnalyticalModel).GetElementId() );

              Properties.ESProperties properties = propertyManager.getProperties ( element );
              if ( properties != null )
              {
                // Properties of any other type keep their Id but are still stored back below.
                if ( properties is Properties.ESPointProperties )
                  properties.Id = ++ iPointNo;
                else if ( properties is Properties.ESLineProperties )
                  properties.Id = ++ iLineNo;
                else if ( properties is Properties.ESAreaProperties )
                  properties.Id = ++ iAreaNo;

                propertyManager.StoreProperties ( element, properties );

                Parameter eleNo = null;

                // The parameter value is the current counter for the analytical model's shape:
                // point sticks take iPointNo, curve sticks iLineNo, surfaces iAreaNo. The
                // null-conditional Set skips models that lack the parameter.
                switch ( i )
                {
                case AnalyticalModelStick csAxis:
                  // A stick that is neither a single point nor a single curve gets no parameter
                  // written.
                  if ( csAxis.IsSinglePoint() )
                  {
                    eleNo = csAxis.get_Parameter ( BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_SUPPORT_CONDITION_NUMBER );
                    eleNo?.Set ( iPointNo );
                  }
                  else if ( csAxis.IsSingleCurve() )
                  {
                    eleNo = csAxis.get_Parameter ( BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_SUPPORT_CONDITION_NUMBER );
                    eleNo?.Set ( iLineNo );
                  }
                  break;
                case AnalyticalModelSurface csSurface:
                  eleNo = csSurface.get_Parameter ( BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_AREA_LOAD_NUMBER );
                  eleNo?.Set ( iAreaNo );
                  break;
                }
              }
            }

            // On a commit failure the user is told and Failed is returned; on success the user is
            // reminded to save the project.
            if ( t.Commit() != TransactionStatus.Committed )
            {
              TaskDialog.Show ( "BrareRio: Error", "Renumbering of structural elements failed!" );
              return Result.Failed;
            }
            else
              TaskDialog.Show ( "BrareRio: Note", "Structural elements were successfully renumbered.\nPlease save the project at once!" );

          }
        }
        return Result.Succeeded;
      }
      catch ( Exception exc )
      {
        message = exc.Message;
        // The exception text goes both to the ref message for Revit and to a dialog.
        TaskDialog.Show ( "BrareRio: Error", "Renumbering of structural elements failed with exception: !\n\n" + exc.Message );
        return Result.Failed;
      }
    }
  }
  #endregion







  #region LoadCombinationAdmin
  [Autodesk.Revit.Attributes.Transaction ( Autodesk.Revit.Attributes.TransactionMode.Manual )]
  public class LoadCombinationAdminCmd : AnalysisCommand
	{
		#region Overrides
		/// <summary>
		/// Shows the load-combination dialog over a list filled from the agent. Only an accepted
		/// dialog writes the list back through UpdateLoadCombinations and EndEdit; otherwise
		/// DiscardEdit undoes the edit begun before the dialog. There is no catch, so exceptions
		/// reach the caller.
		/// </summary>
		protected override Autodesk.Revit.UI.Result subExecute ( Autodesk.Revit.UI.ExternalCommandData cmdData, ref string message,
			 Autodesk.Revit.DB.ElementSet element_set )
		{
		  // initialize data for dialog
		  UI.LoadCombinationAdminDlgData dialogData = new UI.LoadCombinationAdminDlgData();
		  RevitLoadCombinationAgent agent = new RevitLoadCombinationAgent ( cmdData.Application.ActiveUIDocument.Document );
		  // initial set of load combinations
		  agent.Combinations.ForEach ( c => dialogData.LoadCombinations.Add ( c ) );
      // all existing load cases from Revit model 
 		  dialogData.LoadCaseStock = agent.GetLoads();
		  dialogData.OtherLoadCombinationNames = agent.GetRevitLoadEnvelopeNames();

		  // call dialog
		  bool bRes = false;
		  agent.BeginEdit();
      // The marker lives only while the dialog is open and is disposed before any changes are
      // applied.
      using (LoadCaseMarker loadCaseMarker = LoadCaseMarker.Create(cmdData.Application.ActiveUIDocument))
      {
          UI.LoadCombinationAdminDlg dlg = new UI.LoadCombinationAdminDlg(dialogData, loadCaseMarker);
          // Parents the dialog to Revit's main window and places it relative to that window's
          // top-left corner.
          BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(dlg);
          BrareRio.WPF.WindowPlacingManager.Instance.Manage(dlg, cmdData.Application.MainWindowExtents.Left, cmdData.Application.MainWindowExtents.Top);
          // ShowDialog returns bool?, so only an explicit true counts as OK; false or null
          // cancels.
          bRes = dlg.ShowDialog() == true;
      }

		  // continue or not ?
		  if ( bRes )
		  {
			  agent.UpdateLoadCombinations ( dialogData.LoadCombinations );
			  agent.EndEdit();
			  return Result.Succeeded;
		  }

		  agent.DiscardEdit();
		  return Result.Cancelled;
		}
		#endregion


	}
  #endregion





  #region Project folder open
  [Autodesk.Revit.Attributes.Transaction ( Autodesk.Revit.Attributes.TransactionMode.ReadOnly )]
  class OpenProjectFolderCmd : NoLicCommand
  {

    protected override Autodesk.Revit.UI.Result subExecute ( Autodesk.Revit.UI.ExternalCommandData revit, ref string message, Autodesk.Revit.DB.ElementSet elements )
    {
      try
      {
        string pathname = Application.Instance.MainSystemPathName ( revit.Application.ActiveUIDocument.Document );

        // is the path invalid ? message output inside
        if ( CheckAndNotify.IsInvalidPathName ( pathname ) )
        {
        return Result.Failed;
        }

        // Strips the file name so the folder holding the file is opened, e.g. C:\proj\model.x
        // gives C:\proj.
        string path = System.IO.Path.GetDirectoryName (pathname);

        // Starting a process with a folder path opens that folder in the shell's default file
        // browser.
        System.Diagnostics.Process.Start ( path );
        return Result.Succeeded;
      }
      catch ( Exception exc )
      {
        message = exc.Message;
        return Result.Failed;
      }
    }
  }
  #endregion






  #region Temp folder open
  [Autodesk.Revit.Attributes.Transaction ( Autodesk.Revit.Attributes.TransactionMode.ReadOnly )]
  class OpenTempFolderCmd : NoLicCommand
  {
    protected override Autodesk.Revit.UI.Result subExecute ( Autodesk.Revit.UI.ExternalCommandData revit, ref string message, Autodesk.Revit.DB.ElementSet elements )
    {
      try
      {
        // GetTempPath gives the current user's temporary folder.
        System.Diagnostics.Process.Start ( System.IO.Path.GetTempPath () );
        return Result.Succeeded;
      }
      catch ( Exception exc )
      {
        message = exc.Message;
        return Result.Failed;
      }
    }
  }
  #endregion




  #region Family content folder open
  [Autodesk.Revit.Attributes.Transaction ( Autodesk.Revit.Attributes.TransactionMode.ReadOnly )]
  class OpenFamilyContentFolderCmd : NoLicCommand
  {
    protected override Autodesk.Revit.UI.Result subExecute ( Autodesk.Revit.UI.ExternalCommandData revit, ref string message, Autodesk.Revit.DB.ElementSet elements )
    {
      try
      {
        // defines path to FEA Extensions as base for relative paths
        string basePath = ((ApplicationPlugin)Plugin.instance()).BasePath;
        // defines global family content path.
        string globalFamilyContentPath = System.IO.Path.Combine(basePath, "content\\family_templates");

        // An invalid path and a missing directory both lead to a warning that shows the path,
        // followed by Failed.
        if ( Application.IsInvalidPathName ( globalFamilyContentPath ) || !(new System.IO.DirectoryInfo(globalFamilyContentPath)).Exists )
        {
          MessageBox.warning ( LocalResources.Instance.GetString ( "FEAX_MSG_FAMILY_CONTENT_PATH_FAILS" ) + ":\n" + globalFamilyContentPath );
          return Result.Failed;
        }

        System.Diagnostics.Process.Start ( globalFamilyContentPath );
        return Result.Succeeded;
      }
      catch ( Exception exc )
      {
        message = exc.Message;
        return Result.Failed;
      }
    }
  }
  #endregion


}
