/*
 * Revit add-in application that, on startup, adds an "Analysis Results" ribbon panel holding two
 * push buttons. Both buttons point at the same command assembly in BasePath and differ only in the
 * command class they run. Each button gets 16 and 32 pixel images read from resources embedded in
 * this assembly. The constructor creates a resource provider for the add-in, and a native library
 * loader reports failed loads in a dialog.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Analysis.Import.Loader
{
    internal class CreateToolbar : ExternalApplicationBase
    {
        private readonly ResourceProvider m_resourceProvider;

        #region native loader

        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryEx")]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        /// <summary>
        /// Passing zero flags makes LoadLibraryEx behave like a plain LoadLibrary. A failed load
        /// shows a dialog with the path instead of throwing, so the caller carries on.
        /// </summary>
        private static void LoadLibrary(string lpFileName)
        {
            IntPtr hModule = LoadLibraryEx(lpFileName, IntPtr.Zero, 0);
            if (hModule == IntPtr.Zero)
            {
                TaskDialog.Show("Loadlibrary", "Failed to load library: " + lpFileName);
            }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateToolbar"/> class.
        /// </summary>
        public CreateToolbar()
        {
            m_resourceProvider = ResourceProvider.create("BrareRio.Analysis.Import.Properties.Resources",
                                                            GetType().Assembly, ResourceProvider.RevitAddin.ResultsImport);
        }

        /// <inheritdoc/>
        protected override Autodesk.Revit.UI.Result subOnStartup()
        {
            // The resolver is registered with BasePath before any button is created.
            registerAssemblyResolver(BasePath);
            string assemblyPath = Path.Combine(BasePath, "melvoza_results_import.dll");

            var asm = GetType().Assembly;

            // Each PushButtonData names the DLL path and the full class name that Revit loads when
            // the button is pressed; Path.Combine with a single argument returns that path
            // unchanged.
            RibbonPanel panel = RevitUiApplication.CreateRibbonPanel("Analysis Results");

            // Loaders
            var loaderBtn = panel.AddItem(new PushButtonData("ResImp", "Import\ncdb results", 
                                                            Path.Combine(assemblyPath), 
                                                            "BrareRio.Analysis.Import.ResultsImportAllCommand")) as PushButton;
            // The tooltips are literal text here and are not looked up through the resource
            // provider.
            loaderBtn.ToolTip = "ResulstImportToolTip";
            loaderBtn.Image = ResourceHelper.GetEmbeddedPng(asm, "BrareRio.Analysis.Import.Images.brarerio_16.png");
			loaderBtn.LargeImage = ResourceHelper.GetEmbeddedPng(asm, "BrareRio.Analysis.Import.Images.brarerio_32.png");

            var assButton = (PushButton)panel.AddItem(new PushButtonData("RfcAssist", "Reinforcement\nExplorer",
                                                            Path.Combine(assemblyPath),
                                                            "BrareRio.Analysis.Import.ReinforcementAssistantCmd"));
			assButton.ToolTip = "ReinforcementAssistantToolTip";
			assButton.Image = ResourceHelper.GetEmbeddedPng(asm, "BrareRio.Analysis.Import.Images.brarerio_16.png");
			assButton.LargeImage = ResourceHelper.GetEmbeddedPng(asm, "BrareRio.Analysis.Import.Images.brarerio_32.png");

            // Returning Succeeded tells Revit that this application started without error.
            return Result.Succeeded;
        }
    }
}
