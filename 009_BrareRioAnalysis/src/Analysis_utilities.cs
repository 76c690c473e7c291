/*
 * Small helpers shared by the analysis commands. They cover a path check that warns the user when
 * the project has not been saved, a null check that also raises a debug assertion, and a lazily
 * created holder for the add-in's string resource provider.
 */
namespace BrareRio.Analysis
{
    #region Using directives

    using System.Diagnostics;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;

    #endregion
}

namespace BrareRio.Analysis
{
    public static class CheckAndNotify
    {
        /// <summary>
        /// Returns the result of Application.IsInvalidPathName unchanged. The modal not-saved box
        /// is shown first, and only when that result is true, so callers just branch on the return
        /// value.
        /// </summary>
        public static bool IsInvalidPathName(string project_name)
        {
            bool isInvalid = Application.IsInvalidPathName(project_name);

            if (isInvalid)
                showProjectNotSaved();

            return isInvalid;

        }

        // The box stands in its own method, so that the check runs where WPF is not at hand.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void showProjectNotSaved()
        {
                WPF.AbortionBox abortionbox = new WPF.AbortionBox(LocalResources.Instance.GetString("PROJECT_NOT_SAVED_TITLE"), LocalResources.Instance.GetString("PROJECT_NOT_SAVED_TEXT"));
                BrareRio.Threading.RevitProcess.instance().setMainWindowAsOwner(abortionbox);
                WPF.WindowPlacingManager.Instance.Manage(abortionbox);
                abortionbox.ShowDialog();
        }

        /// <summary>
        /// Asserts that obj is not null, using assert_msg, and returns true when it is null,
        /// leaving the caller to stop its work.
        /// </summary>
        public static bool IsNull(object obj, string assert_msg)
        {
            bool isNull = (obj == null);

            Debug.rvt_assert(!isNull, assert_msg);

            return isNull;

        }
    }

    //------------------------------------------------------------------------------------------------------------------------------------
    internal sealed class ResourceMgr
    {
        private static ResourceMgr s_instance;
        private BrareRio.ResourceProvider m_rm;

        /// <summary>
        /// Creates the single instance on the first call and returns that same instance on every
        /// later call.
        /// </summary>
        public static ResourceMgr instance()
        {
            if (s_instance == null)
            {
                s_instance = new ResourceMgr();
            }

            return s_instance;
        }

        ResourceMgr()
        {
            // Strings are read from the executing assembly under the base name
            // BrareRio.Properties.Resources.
            m_rm = BrareRio.ResourceProvider.create("BrareRio.Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        }

        public BrareRio.ResourceProvider getProvider()
        {
            return m_rm;
        }
    }
}
