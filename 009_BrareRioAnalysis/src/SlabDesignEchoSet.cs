/*
 * Holds a named preset of slab design output settings as integer codes: the L* fields choose which
 * list sections are output and the G* fields control the graphs. The preset is stored through
 * IStorableData under a fixed schema GUID, with a per-element id that is not serialized.
 * CreateDlgData converts the codes into a SlabDesignResultContent for editing, and Set writes an
 * edited one back, so the two conversions must stay consistent. DeepCopy clones a preset under a
 * new name. The static helpers build a single default preset named by a localized string.
 */
using BrareRio.Analysis.UI;
using BrareRio.DBUtils;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrareRio.Analysis
{
    [Serializable]
    public class SlabDesignEchoSet : IStorableData, IDesignEchoSet
    {
        #region Properties
        /// <summary>
        /// Not written to the stream, so a deserialized instance has 0 here until it is set through
        /// IStorableData.ElementId.
        /// </summary>
        [NonSerialized]
        private int _elementId = 0;


        Guid IStorableData.SchemaGUID => _schemaGuid;
        int IStorableData.ElementId { get => _elementId; set => _elementId = value; }
        string IStorableData.ElementName => _name;
        SerializationBinder IStorableData.Binder => null;

        public string Name
        {
            get => _name;
            // Blank or whitespace values are ignored and the previous name is kept; otherwise
            // surrounding spaces are removed, so " Plate A " becomes "Plate A".
            set { if (!String.IsNullOrWhiteSpace(value)) _name = value.Trim(); }
        }
        #endregion

        #region Fields
        private string _name = String.Empty;

        public int LOSys  =  1;   //  General Data of the Design
        public int LOCom  =  1;   //  Combination of Loads
        public int LOPar  =  1;   //  Design Parameter
        public int LOULS  =  1;   //  Cross-Section Values in ULS
        public int LOSLS  =  1;   //  Cross-Section Values in SLS
        public int LORR   =  2;   //  Define Required Reinforcement
        public int LOAdd  =  1;   //  Additional Design Values

        /// <summary>
        /// Stored in tenths: the default 16 becomes a font size of 1.6 in CreateDlgData and is
        /// scaled back in Set.
        /// </summary>
        public int GFS    = 16;   //  Graph: Font Size                   (Multiplied by 10 !!)
        public int GDP    = -1;   //  Graph: Decimal Placers             (-1 means automatically)
        /// <summary>
        /// Set writes back only 1 or 2 because the dialog has just a combine flag, so a stored 0
        /// becomes 2 after an edit.
        /// </summary>
        public int GSTY   =  2;   //  Graph: Combine Results             (0 = per load-case Elbenor2d, 1 = combined, 2 = per uls/sls-case (ElbenorCad Slab))
        public int GSRP   =  4;   //  Graph: Representation              (0 = required reinforcement, 1 = stress resultants, 2 = reinforcement, 3 = longitudinal reinforcement, 4 = crosswise reinforcement)
        public int GCRP   =  1;   //  Graph: Cut-line results            (0 = per plane, 1 = per design section)
        #endregion

        #region Constructor,...
        public SlabDesignEchoSet() { }
        public SlabDesignEchoSet(string name)
        {
            // Unlike the Name setter, which silently ignores blank names, the constructor rejects
            // them.
            if (String.IsNullOrWhiteSpace(name)) throw new ArgumentException("Name may not be empty!");
            Name = name;
        }

        /// <summary>
        /// Field initializers do not run during deserialization, so any field missing from the
        /// stream keeps these values instead of becoming 0.
        /// </summary>
        [OnDeserializing]
        private void SetDefaults(StreamingContext sc)
        {
            LOSys = 1;
            LOCom = 1;
            LOPar = 1;
            LOULS = 1;
            LOSLS = 1;
            LORR = 2;
            LOAdd = 1;
            GFS = 16;
            GDP = -1;
            GSTY = 2;
            GSRP = 4;
            GCRP = 1;
        }
        #endregion

        #region IDesignEchoSet
        public DesignCategory DesignCategory => DesignCategory.Slab;

        public IDesignEchoSet DeepCopy(string new_name)
        {
            // The fields are all ints and one string, so a shallow clone is enough to make an
            // independent copy.
            var copy = (SlabDesignEchoSet)MemberwiseClone();
            // Falls back to the source name; the Name setter would ignore a blank value anyway.
            copy.Name = String.IsNullOrWhiteSpace(new_name) ? Name : new_name;
            // The copy starts with no element id, so it is not tied to the element that holds the
            // source.
            copy._elementId = 0;
            return copy;
        }

        public object CreateDlgData()
        {
            // Any code outside 0 to 3, including 4, maps to ShearReinforcement.
            SlabDesignGraphicalOutputSettings.Representations IntToRepresentation(int gsrp)
            {
                switch(gsrp)
                {
                    case 0: return SlabDesignGraphicalOutputSettings.Representations.RequiredReinforcement;
                    case 1: return SlabDesignGraphicalOutputSettings.Representations.StressResultants;
                    case 2: return SlabDesignGraphicalOutputSettings.Representations.Reinforcement;
                    case 3: return SlabDesignGraphicalOutputSettings.Representations.FlexureReinforcement;
                    default:
                    case 4: return SlabDesignGraphicalOutputSettings.Representations.ShearReinforcement;
                }
            }

            var dlg = new SlabDesignResultContent(Name);
            try
            {
                dlg.General = LOSys;
                dlg.LoadCombination = LOCom;
                dlg.DesignParameter = LOPar;
                dlg.ULSDesignResults = LOULS;
                dlg.SLSDesignResults = LOSLS;
                dlg.RequiredReinforcement = LORR;
                dlg.AdditionalDesignResults = LOAdd;
                dlg.GraphicalOutputSettings.FontSize = GFS * .1;
                dlg.GraphicalOutputSettings.DecimalDigitsAutomatically = (GDP < 0);
                // A GDP of -1 means automatic digits, and the dialog then shows 3 as its manual
                // value.
                dlg.GraphicalOutputSettings.DecimalDigits = ((GDP < 0) ? 3 : GDP);
                // GSTY values 0 and 2 both give false here.
                dlg.GraphicalOutputSettings.CombineResults = (GSTY == 1);
                dlg.GraphicalOutputSettings.Representation = IntToRepresentation(GSRP);
                dlg.GraphicalOutputSettings.CutLineResultsRepresentation = GCRP;
            }
            catch (Exception exc) { Debug.rvt_assert(false, exc.Message); return null; }
            return dlg;
        }

        public void Set(object _dlgData)
        {
            // This check is outside the try block, so a wrong type reaches the caller as an
            // ArgumentException.
            if (!(_dlgData is SlabDesignResultContent dlgData)) throw new ArgumentException("Argument has to be of type SlabDesignEchoSetDlg!", "_dlgData");
            try
            {
                LOSys = dlgData.General;
                LOCom = dlgData.LoadCombination;
                LOPar = dlgData.DesignParameter;
                LOULS = dlgData.ULSDesignResults;
                LOSLS = dlgData.SLSDesignResults;
                LORR  = dlgData.RequiredReinforcement;
                LOAdd = dlgData.AdditionalDesignResults;
                // Converts the font size back to tenths and rounds to the nearest integer, so 1.6
                // gives 16.
                GFS   = (int)Math.Round(dlgData.GraphicalOutputSettings.FontSize * 10.0, 0);
                if (dlgData.GraphicalOutputSettings.DecimalDigitsAutomatically) GDP = -1;
                else GDP = dlgData.GraphicalOutputSettings.DecimalDigits;
                GSTY  = (dlgData.GraphicalOutputSettings.CombineResults ? 1 : 2);
                // Stores the enum's underlying integer, which IntToRepresentation reads back on
                // the next CreateDlgData.
                GSRP  = (int)dlgData.GraphicalOutputSettings.Representation;
                GCRP  = dlgData.GraphicalOutputSettings.CutLineResultsRepresentation;
            }
            catch (Exception exc) { Debug.rvt_assert(false, exc.Message);  }
        }

        /// <summary>
        /// Builds the list once and caches it in a static field shared by all instances, so the
        /// localized name from the first call is kept.
        /// </summary>
        public IEnumerable<string> GetDefaultPresetNames()
        {
            if (_defaultPresetNames == null)
            {
                _defaultPresetNames = new List<string>();
                _defaultPresetNames.Add(LocalResources.Instance.GetString("STR_STANDARD"));
            }
            return _defaultPresetNames;
        }
        /// <summary>
        /// Unlike the instance method, this builds a new list on every call.
        /// </summary>
        public static List<string> GetDefaultPresetNames_()
        {
            return new List<string>()
            {
                LocalResources.Instance.GetString("STR_STANDARD")
            };
        }

        /// <summary>
        /// The preset keeps all the default field values and gets the localized standard name.
        /// </summary>
        public static List<SlabDesignEchoSet> CreateDefaultPresets()
        {
            List<SlabDesignEchoSet> data = new List<SlabDesignEchoSet>()
            {
                new SlabDesignEchoSet(LocalResources.Instance.GetString("STR_STANDARD"))
            };
            return data;
        }
        #endregion

        private static readonly Guid _schemaGuid = new Guid("0A51DED9-B4C3-4F60-946B-B03EBBAE9D5C");
        private static List<string> _defaultPresetNames = null;
    }
}
