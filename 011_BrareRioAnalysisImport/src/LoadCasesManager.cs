    /*
     * Wraps a document's load cases and load natures. The constructor reads both from the document
     * into lists once, and later lookups and creations work on those lists so they match the
     * document. getLoadCase resolves an imported case by number, then by name, and otherwise
     * creates it, choosing a nature through getNature and a category through getCategory. Methods
     * that create or delete elements change the document, so the caller must have a transaction
     * open.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using BrareRio.Revit.Reinforcement;

	namespace BrareRio.Analysis.Import
	{
    class LoadCasesManager
    {
        /// <summary>
        /// Fixed category list returned for every instance; its order matters because getCategory
        /// falls back to the first entry, Dead.
        /// </summary>
        static List<LoadCaseCategory> st_lcCategories = new List<LoadCaseCategory>() {LoadCaseCategory.Dead, LoadCaseCategory.Live, LoadCaseCategory.Wind,
        LoadCaseCategory.Snow, LoadCaseCategory.RoofLive, LoadCaseCategory.Accidental, LoadCaseCategory.Temperature, LoadCaseCategory.Seismic}; // Check revit api doc. It is a guide..

        // Member variables.
        Autodesk.Revit.DB.Document m_revitDocument;

        /// <summary>
        /// Cached load cases, filled once in the constructor; getLoadCase and deleteLoadCase keep
        /// it matching the document for cases they add or remove.
        /// </summary>
        List<LoadCase> m_LoadCases;
        List<LoadNature> m_LoadNatures;
        List<LoadCaseCategory> m_categories;

        // Utilities.
        const string c_noNature = "None";

        // constructors
        public LoadCasesManager(Autodesk.Revit.DB.Document revitDoc)
        {
            m_revitDocument = revitDoc;
            m_LoadCases = findLoadCases();
            m_LoadNatures = findLoadNatures();
            m_categories = getValidCategories();
        }

        // private methods
        private List<LoadCase> findLoadCases()
        {
            List<LoadCase> v_LoadCases = new List<LoadCase>();
            FilteredElementCollector lcCollector = new FilteredElementCollector(m_revitDocument);
            // OfClass narrows the collector to LoadCase elements, so the cast in the foreach holds
            // for every item.
            lcCollector.OfClass(typeof(LoadCase));
            foreach (LoadCase lc in lcCollector)
            {
                v_LoadCases.Add(lc);
            }
            return v_LoadCases;
        }
        private List<LoadNature> findLoadNatures()
        {
            List<LoadNature> v_LoadNatures = new List<LoadNature>();
            FilteredElementCollector lcCollector = new FilteredElementCollector(m_revitDocument);
            lcCollector.OfClass(typeof(LoadNature));
            foreach (LoadNature lc in lcCollector)
            {
                v_LoadNatures.Add(lc);
            }
            return v_LoadNatures;
        }
        private List<LoadCaseCategory> getValidCategories()
        {
            return st_lcCategories;
        }
        // find by label and return index.
        public int findName(string lcName)
        {
            // Returns the index of the first case whose name matches exactly and case-sensitively,
            // or -1 when no case matches or the list is empty.
            int indLC = -1;
            for (int i = 0; i < m_LoadCases.Count; i++)
            {
                if (m_LoadCases[i].Name == lcName)
                {
                    indLC = i;
                    break;
                }
            }
            return indLC;
        }
        public int findAction(string action)
        {
            int iNature = -1;
            for (int i = 0; i < m_LoadNatures.Count; i++)
            {
                if (m_LoadNatures[i].Name == action)
                {
                    iNature = i;
                    break;
                }
            }
            return iNature;
        }
        private bool deleteLoadCase(string lcName)
        {
            bool retVal = false;
            foreach (LoadCase lc in m_LoadCases)
            {
                if (lc.Name == lcName)
                {
                    // Breaking right after Remove matters, because continuing the foreach over the
                    // modified list would throw; the document deletion also needs an open
                    // transaction.
                    m_LoadCases.Remove(lc);
                    m_revitDocument.Delete(lc.Id);
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        private bool deleteNature(string action)
        {
            bool retVal = false;
            foreach (LoadNature lc in m_LoadNatures)
            {
                if (lc.Name == action)
                {
                    m_LoadNatures.Remove(lc);
                    m_revitDocument.Delete(lc.Id);
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        // public methods:
        public int getLoadCaseNumber()
        {
            return m_LoadCases.Count;
        }

        // public accessors
        public LoadCase this[int index]
        {
            get => m_LoadCases[index];
        }

        public List<LoadCase> getLoadCases()
        {
            // Returns an empty list if the cache is null; otherwise it returns the cached list
            // itself, so changes made by callers change the cache.
            return m_LoadCases ?? new List<LoadCase>();
        }
        // find.
        public LoadCase getLoadCase(string name)
        {
            // Name lookup only; returns null rather than creating a case when the name is missing.
            int index = findName(name);
            if (index >= 0)
            {
                return m_LoadCases[index];
            }
            return null;
        }
        public LoadCase getLoadCase(int number, string name, string action, CdbLoadCase.ActionType actType)
        {
            // LC number first then LC name.
            LoadCase lc_load = m_LoadCases.FirstOrDefault(lc => lc.Number == number);
            // A number match wins even if the name differs, e.g. a case numbered 3 and named
            // "Wind" is returned for a request (3, "Snow").
            try
            {
                // if not found, try by name.
                if (lc_load is null)
                {
                    lc_load = m_LoadCases.FirstOrDefault(lc => lc.Name == name);
                }
                if (!(lc_load is null))
                {
                    return lc_load;
                }

                // Dead actions always get the "None" nature; other actions use a nature named
                // after the action, created if absent.
                LoadNature lcNature = actType == CdbLoadCase.ActionType.ACTION_DEAD ? getNature(c_noNature) : getNature(action);
                // add new lc.
                {
                    LoadCaseCategory cCat = getCategory(actType);
                    LoadCase lc_new = createLoadCase(name, lcNature.Id, cCat);
                    if (!(lc_new is null))
                    {
                        m_LoadCases.Add(lc_new);
                    }
                    else
                    {
                        BrareRio.Debug.rvt_assert(false, "Error creating load case.");
                    }
                    return lc_new;
                }
            }
            catch (Exception excep)
            {
                // On any exception the error is logged and lc_load is returned, which is null here
                // because a case that was found has already been returned.
                BrareRio.Application.Instance.logError(excep.Message + '\n' + excep.StackTrace);
            }
            return lc_load;
        }

        /// <summary>
        /// Maps an imported action type to a category: the plain, max and min variants of live,
        /// wind and snow each collapse to one category, temperature maps directly, and dead or any
        /// other type takes the first listed category, Dead; e.g. ACTION_MINSNOW gives Snow.
        /// </summary>
        private LoadCaseCategory getCategory(CdbLoadCase.ActionType actType)
        {
            switch (actType)
            {
                case CdbLoadCase.ActionType.ACTION_LIVE:
                case CdbLoadCase.ActionType.ACTION_MAXLIVE:
                case CdbLoadCase.ActionType.ACTION_MINLIVE:
                    {
                        return LoadCaseCategory.Live;
                    }
                case CdbLoadCase.ActionType.ACTION_TEMPERATURE:
                    {
                        return LoadCaseCategory.Temperature;
                    }
                case CdbLoadCase.ActionType.ACTION_WIND:
                case CdbLoadCase.ActionType.ACTION_MAXWIND:
                case CdbLoadCase.ActionType.ACTION_MINWIND:
                    {
                        return LoadCaseCategory.Wind;
                    }
                case CdbLoadCase.ActionType.ACTION_SNOW:
                case CdbLoadCase.ActionType.ACTION_MAXSNOW:
                case CdbLoadCase.ActionType.ACTION_MINSNOW:
                    {
                        return LoadCaseCategory.Snow;
                    }
                case CdbLoadCase.ActionType.ACTION_DEAD:
                default:
                    // dead and default
                    return m_categories.First();
            }
        }
        private LoadNature getNature(string action)
        {
            int iAction = findAction(action);
            if (iAction >= 0)
            {
                return m_LoadNatures[iAction];
            }
            // Creating the nature in the document and adding it to the cache means a later call
            // with the same name finds it instead of creating a duplicate.
            LoadNature newLNature = LoadNature.Create(m_revitDocument, action);
            m_LoadNatures.Add(newLNature);
            return newLNature;
        }

        /// <summary>
        /// Creates the case in the document with the given nature id and category; the caller,
        /// getLoadCase, adds it to the cache.
        /// </summary>
        private LoadCase createLoadCase(string name, ElementId natureId, LoadCaseCategory lcCategory)
        {
            // last parameter is a category.
            LoadCase newLC = LoadCase.Create(m_revitDocument, name, natureId, lcCategory);
            return newLC;
        }
    }
}
