using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using RevitServices.Persistence;

namespace BrareRio.Analysis
{
    /// <summary>
    /// This static class provides methods to analyze finite element models created in Autodesk Revit.
    /// 
    /// Prior to analysis a finite element model must be created using the 'MELVOZA_FEA_FEModel.CreateModel()' node featured in the *BrareRio Analytical* Dynamo library.
    /// 
    /// The created object can be used to calculate a main system of the FE-model - the model itself and all applied load cases - or subsystems of the model, which are defined by a associated Autodesk Revit.View.
    /// (The commonly used commandline calls for processing a *.dat file using BrareRio SPS or ISC execution are *BrareRio SPS file.dat* and *ISC -file.dat.* , respectively.)
    /// 
    /// It is good design to export Autodesk Revit.View objects, representing subsystems, along with a main system calculation process within the same Dynamo script.
    /// After a main system export all views are available and any assigned subsystem directories, defined using Revit's *BrareRio Analytical* parameter *System Directory* ELBENOR_Syst_Directory, correctly evaluated.
    /// 
    /// For each calculation a list with individual status Prompt messages is returned.
    /// It is a good practice to check these status messages directly within Dynamo or by print commands to debug possible error messages.
    /// </summary>
    public static class Analyze
    {
        [IsVisibleInDynamoLibrary(false)]
        private static View3D collectRelatedView3D(string name, string path, List<View3D> view3Ds)
        {
            // The view name is tried before the subsystem name parameter, so a view whose own name
            // matches wins over an earlier view whose parameter holds the same text. Returns null
            // when neither matches on any view, including for an empty list.
            foreach (View3D view3B in view3Ds)
            {
                // try with standard view name
                string view3Name;
                BrareRio.DBUtils.Parameters.readParameter(view3B, BuiltInParameter.VIEW_NAME, out view3Name);
                if (!string.IsNullOrWhiteSpace(view3Name) && view3Name.Equals(name))
                    return view3B;
                // if failed, try with Elbenor_Syst_Name program parameter
                string subsystemNameFromParameter;
                BrareRio.DBUtils.Parameters.readParameter(view3B, SharedParameter.Parameter.BrareRio_SubsystemName, out subsystemNameFromParameter);
                // Called on the requested name rather than the parameter value, so an unset
                // parameter cannot cause a null reference; a blank requested name never matches
                // here.
                if (!string.IsNullOrWhiteSpace(name) && name.Equals(subsystemNameFromParameter))
                    return view3B;
            }
            return null;
        }

        /// <summary>
        /// This method calculates a FE-model with ***BrareRio SPS Express***. This is the main function to calculate models within Dynamo.
        /// </summary>
        /// <param name="datFile">*.dat file to process, e.g. exported by the MELVOZA_FEA_FEModel.CreateModel node</param>
        /// <returns>if successful the file name, else returns 'Something went wrong!'</returns>
        [IsVisibleInDynamoLibrary(true)]
        public static String Calculate(string datFile)
        {
            String returnVal = "Something went wrong!";
            try
            {
                var doc = DocumentManager.Instance.CurrentDBDocument;
                BrareRio.Application.Instance.pushRevitDocumentContext(doc);
                // Only a successful run replaces the default failure text with the given file
                // path.
                bool res = SystemGenerateWorker.StartSPSExpress(doc, datFile, "Dynamo Calculation");
                if (res)
                {
                    returnVal = datFile;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their message and then rethrown with the full
                // details, so Dynamo shows the failure on the node.
                BrareRio.Application.Instance.logMessage(String.Format("Dynamo: Calculate(): {0}", ex.Message));
                throw new Exception(String.Format("Failure: {0}", ex.ToString()));
            }
            finally
            {
                // The pop runs on every exit, including the throw from the catch block, so the
                // document context pushed above never stays on the stack; a throw before the push
                // still reaches this pop.
                BrareRio.Application.Instance.popRevitDocumentContext();
            }
            return returnVal;
        }

        /// <summary>
        /// This method calculates a list of subsystems associated to the enlisted views.
        /// </summary>
        /// <param name="viewNames">enlist of view names</param>
        /// <param name="planar2D">flag to enable/disable planar calculations</param>
        /// <param name="selfWeightNo">self weights case number; set to zero (0) to disable self weights completely</param>
        /// <param name="loadTransfer">enable load transfer calculations; please review to disable for normal calculation</param>
        /// <param name="calculateImmediately">enable immediate calculation or disable to prepare process for further use</param>
        /// <returns>enlist of exported file names, containing either a path for correct exports or error messages</returns>
        [IsVisibleInDynamoLibrary(true)]
        public static List<String> CalculateSubsystems(List<String> viewNames, bool planar2D = false /* Syst3D */, int selfWeightNo = 1, bool loadTransfer = false, bool calculateImmediately = true)
        {
            List<String> outputFiles = new List<String>();
            try
            {
                var doc = DocumentManager.Instance.CurrentDBDocument;
                BrareRio.Application.Instance.pushRevitDocumentContext(doc);

                var initRes = ExportInitializer.InitDatabase(doc);
                if (initRes == null)
                {
                    throw new Exception("Unable to initialize BrareRio database for calculation - please check calculation in Revit ");
                }
                foreach (String viewName in viewNames)
                {
                    string viewNameClean = viewName;
                    // remove 'leading' '3D / ' string as Dynamo will pass the full name '3D / ' + <viewname>
                    if (viewNameClean.Contains("3D / ") && viewNameClean.Length > 5)
                    {
                        viewNameClean = viewNameClean.Substring(5);
                    }
                    // view3Ds is a list of all views in Revit, regardless of 'proper' naming;'
                    var view3Ds = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().Where(v3 => !v3.IsTemplate).ToList();
                    string output = BrareRio.Application.Instance.MainSystemPathNamePreview(doc);
                    // For a main file "C:\proj\model.dat" this yields "C:\proj\model_subsystems",
                    // the default folder for subsystem output.
                    string outputDirMainFile = System.IO.Path.GetDirectoryName(output) + @"\" + System.IO.Path.GetFileNameWithoutExtension(output) + "_subsystems";
                    View3D subsystem = collectRelatedView3D(viewNameClean, outputDirMainFile, view3Ds);
                    string dirSubsystem = "";
                    string subSystemName = "";
                    if (subsystem == null)
                    {
                        // A view that cannot be found is reported as an entry in the result
                        // instead of an exception, so the remaining views are still processed and
                        // the list keeps one entry per input name.
                        outputFiles.Add("ERROR: could not find any Autodesk.Revit.DB.View for " + viewNameClean);
                        continue;
                    }
                    else
                    {
                        bool ok = BrareRio.DBUtils.Parameters.readParameter(subsystem, SharedParameter.Parameter.BrareRio_SubsystemPath, out dirSubsystem);
                        // A failed read and a blank parameter are treated alike, so output always
                        // has a target directory.
                        if (!ok || string.IsNullOrWhiteSpace(dirSubsystem))
                        {
                            // if there is no path stored, save to 'regular' path anyway
                            dirSubsystem = outputDirMainFile;
                        }
                        ok = BrareRio.DBUtils.Parameters.readParameter(subsystem, SharedParameter.Parameter.BrareRio_SubsystemName, out subSystemName);
                    }

                    var of = new BrareRio.DBUtils.ElementDictionaryAccess(subsystem);
                    bool s1 = of.deserializeFromDictionary(SystemGenerateData.ViewDependentData.Key, out SystemGenerateData.ViewDependentData viewData);
                    // A view without stored settings, or with settings that cannot be read, falls
                    // back to default view data so that generation can still run.
                    if (!s1 || viewData == null)
                    {
                        viewData = new SystemGenerateData.ViewDependentData();
                    }
                    String ViewInitialSetting = DBUtils.HashValueHelper.ComputeHashValue(viewData);
                    // use viewData to initialize rest of generation data 
                    SystemGenerateData subsystemGenerationData = new SystemGenerateData(viewData);
                    subsystemGenerationData.AnalysisName = viewNameClean;
                    subsystemGenerationData.SubSystemName = viewNameClean;
                    subsystemGenerationData.SubSystemDirectory = dirSubsystem;
                    subsystemGenerationData.CloseSPSDialog = true;
                    subsystemGenerationData.ViewData.IsProcessImmediately = calculateImmediately; // flag to process FEA immediately 
                    // Dynamo passes a planar flag, while the generation data stores the opposite,
                    // three-dimensional, flag.
                    subsystemGenerationData.IsSubsystemSyst3D = !planar2D;
                    subsystemGenerationData.ViewData.SubsystemApplyLoadTransfer = loadTransfer;
                    // Zero or a negative number disables the self-weight case; only a positive
                    // value is used as the load case number.
                    if (selfWeightNo > 0)
                    {
                        subsystemGenerationData.ViewData.IsEnableDeadLoadCase = true;
                        subsystemGenerationData.ViewData.NumberDeadLoadCase = selfWeightNo;
                    }
                    else
                    {
                        subsystemGenerationData.ViewData.IsEnableDeadLoadCase = false;
                    }
                    // These tasks are forced on for every subsystem, overriding whatever was
                    // stored in the view's own settings.
                    subsystemGenerationData.ViewData.SubsystemGenerateBoundaryConditions = true;
                    subsystemGenerationData.ViewData.TaskGenerateSystem = true;
                    subsystemGenerationData.ViewData.TaskApplyLoads = true;
                    subsystemGenerationData.ViewData.TaskCalculate = true;
                    subsystemGenerationData.ViewData.IsCalculateLinearLoadCases = true;

                    bool res = SystemGenerateWorker.GenerateSubsystemModel(doc, subsystem, subsystemGenerationData);
                    if (res)
                    {
                        // The reported path is built in the subsystem directory used for
                        // generation and from the cleaned view name.
                        string outPath = System.IO.Path.Combine(dirSubsystem, viewNameClean + ".dat");
                        outputFiles.Add(outPath);
                    }
                    else
                    {
                        // Unlike a missing view, a failed generation aborts the whole list: the
                        // catch rethrows, and file paths already collected for earlier views are
                        // never returned.
                        throw new Exception("Failed to calculate Subsystem of View " + viewNameClean);
                    }
                }
            }
            catch (Exception ex)
            {
                BrareRio.Application.Instance.logMessage(String.Format("Dynamo: ExportSubsystem(): {0}", ex.Message));
                throw new Exception(String.Format("Failure: {0}", ex.ToString()));
            }
            finally
            {
                // Runs even when a view fails, so the context pushed at the start is popped
                // exactly once per call, however many views were processed.
                BrareRio.Application.Instance.popRevitDocumentContext();
            }
            return outputFiles;
        }

        /// <summary>
        /// This method calculates the main system of the last exported FE-model.
        /// </summary>
        /// <param name="viewName">associated view for calculation</param>
        /// <param name="selfWeightNo">self weights case number; set to zero (0) to disable self weights completely</param>
        /// <param name="analyzeLoads">flag to enable/disable load case calculations; disable for pure system export</param>
        /// <param name="calculateImmediately">flag to enable/disable immediate calculation after export</param>
        /// <returns>either the associated *.dat file or an error message</returns>
        [IsVisibleInDynamoLibrary(true)]
        public static String CalculateMainSystem(String viewName, int selfWeightNo = 1, bool analyzeLoads = true, bool calculateImmediately = true)
        {
            String outputFile = "";
            try
            {
                var doc = DocumentManager.Instance.CurrentDBDocument;
                BrareRio.Application.Instance.pushRevitDocumentContext(doc);
                var initRes = ExportInitializer.InitDatabase(doc);
                if (initRes == null)
                {
                    // A failed database initialization is returned as a message here, whereas the
                    // subsystem node throws for the same case.
                    return "The calculations has failed for the " + viewName;
                }

                var view3Ds = new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().Where(v3 => !v3.IsTemplate).ToList();
                string output = BrareRio.Application.Instance.MainSystemPathNamePreview(doc);
                string outputDirMainFile = System.IO.Path.GetDirectoryName(output) + @"\" + System.IO.Path.GetFileNameWithoutExtension(output) + "_subsystems";

                View3D subsystem = collectRelatedView3D(viewName, outputDirMainFile, view3Ds);
                if (subsystem == null)
                {
                    return "Could not find any Autodesk.Revit.DB.View for " + viewName;
                }
                string dirSubsystem;
                bool ok = BrareRio.DBUtils.Parameters.readParameter(subsystem, SharedParameter.Parameter.BrareRio_SubsystemPath, out dirSubsystem);
                if (!ok || string.IsNullOrWhiteSpace(dirSubsystem))
                {
                    // if there is no valid path stored, save to main analysis path anyway
                    dirSubsystem = outputDirMainFile;
                }
                string subSystemName;
                BrareRio.DBUtils.Parameters.readParameter(subsystem, SharedParameter.Parameter.BrareRio_SubsystemName, out subSystemName);
                var of = new BrareRio.DBUtils.ElementDictionaryAccess(subsystem);
                bool s1 = of.deserializeFromDictionary(SystemGenerateData.ViewDependentData.Key, out SystemGenerateData.ViewDependentData viewData);
                if (!s1 || viewData == null)
                {
                    viewData = new SystemGenerateData.ViewDependentData();
                }
                String ViewInitialSetting = DBUtils.HashValueHelper.ComputeHashValue(viewData);
                SystemGenerateData genData = new SystemGenerateData(viewData);
                genData.ProjectName = System.IO.Path.GetFileNameWithoutExtension(output);
                genData.MainSystemDirectory = System.IO.Path.GetDirectoryName(output);
                string cdbPath = System.IO.Path.GetDirectoryName(output) + @"\" + System.IO.Path.GetFileNameWithoutExtension(output) + ".cdb";
                string sdbPath = System.IO.Path.GetDirectoryName(output) + @"\" + System.IO.Path.GetFileNameWithoutExtension(output) + ".sdb";
                genData.CloseSPSDialog = true;
                genData.ViewData.IsProcessImmediately = calculateImmediately; // flag to process FEA immediately 
                if (selfWeightNo > 0)
                {
                    genData.ViewData.IsEnableDeadLoadCase = true;
                    genData.ViewData.NumberDeadLoadCase = selfWeightNo;
                }
                else
                {
                    genData.ViewData.IsEnableDeadLoadCase = false;
                    genData.ViewData.NumberDeadLoadCase = selfWeightNo;
                }
                // Only the calculation task follows the flag; with it off, the system is exported
                // without calculating load cases.
                genData.ViewData.TaskCalculate = analyzeLoads;
                bool res = SystemGenerateWorker.Generate3DFEAModel(doc, genData);
                if (res)
                {
                    // The returned path is derived from the preview path of the main system, with
                    // the extension replaced by ".dat".
                    outputFile = System.IO.Path.GetDirectoryName(output) + @"\" + System.IO.Path.GetFileNameWithoutExtension(output) + ".dat";
                }
                else
                {
                    outputFile = "Could not export main system of View " + viewName;
                }
            }
            catch (Exception ex)
            {
                BrareRio.Application.Instance.logMessage(String.Format("Dynamo: ExportMainSystem(): {0}", ex.Message));
                throw new Exception(String.Format("Failure: {0}", ex.ToString()));
            }
            finally
            {
                // Also runs after the early returns for a failed database initialization or a
                // missing view, which leave the method inside the try block after the push.
                BrareRio.Application.Instance.popRevitDocumentContext();
            }
            return outputFile;
        }
    }
}
