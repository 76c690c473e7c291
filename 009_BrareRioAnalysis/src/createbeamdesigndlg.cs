/*
 * Holds the stored settings of one beam design: supports, design locations, the selected and
 * ad-hoc load case combinations, and control values for web design, deflection and crack width.
 * BeamDesignItem writes these values with GetObjectData under fixed string keys. Its serialization
 * constructor reads them back by switching on the same keys, so a key renamed on one side silently
 * stops round-tripping. Replicate builds a result-free copy of the settings, and New builds an
 * empty item. IsValidForCalculation checks the chosen combinations against the requested analyses,
 * using either the Revit document's load combinations or marker text inside the combination
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Analysis.UI;
using System.Runtime.Serialization;
using System.Windows.Markup;
using BrareRio.WPF;

namespace BrareRio.Analysis
{
    /// <summary>
    /// A support position along the beam, with a mark and a width; the whole list is written under
    /// "UserDefSupports" and read back as one object.
    /// </summary>
    [Serializable]
    public class BeamDesignSupport
    {
        public double Location { get; set; }
        public string LocationMark { get; set; } = string.Empty;
        /// <summary>
        /// A support created without an explicit width gets 0.2; Replicate copies the width, so a
        /// copy keeps the source's value.
        /// </summary>
        public double SupportWidth { get; set; } = 0.2;
    }

    /// <summary>
    /// A point along the beam with its name, axes name and main bending type; stored only as part
    /// of the DesignLocations list.
    /// </summary>
    [Serializable]
    public class DesignLocation
    {
        public double Location { get; set; }
        public string Name { get; set; } = string.Empty;
        public string AxesName { get; set; } = string.Empty;
        public DesignBendingType MainBendingType { get; set; }
    }

    /// <summary>
    /// A beam design item. 
    /// Reachable by an ID value (to be used in serialization).
    /// </summary>
    [Serializable]
    public sealed class BeamDesignItem : DesignItemBase, IStorableData, ISerializable
    {
        #region members ----------------------------------------------------------------------

        /// <summary>
        /// the ID of the semantic element
        /// </summary>
        private int _elementID;

        /// <summary>
        /// The ID of the BrareRio design items (in kST file)
        /// </summary>
        public int DesignElementSLN;

        /// <summary>
        /// Support properties, which the user modified explicitly
        /// </summary>
        public List<BeamDesignSupport> UserDefinedSupports;

        /// <summary>
        /// Locations for which a detailed design should be carried out (mailny for verbose view)
        /// </summary>
        public List<DesignLocation> DesignLocations;

        /// <summary>
        /// currently selected loadcase combinations
        /// </summary>
        public List<string> LoadcaseCombinations;

        /// <summary>
        /// Loadcase combination which the user defined ad-hoc in the echo file
        /// </summary>
        public List<string> UserDefinedLCCombinations;

        /// <summary>
        /// Names of Revit load combinations to leave out when UseRevitDefinedLoadCombinations is
        /// set; IsValidForCalculation hands this list to RevitLoadCombinationAgent.Deselect. It
        /// starts non-null so Replicate can AddRange into a fresh item, and the deserializer
        /// replaces it with the stored list.
        /// </summary>
        public List<string> RevitLoadCombinationBlackList = new List<string>();

        /// <summary>
        /// Selects which branch IsValidForCalculation runs: the document's Revit load combinations,
        /// or the LoadcaseCombinations strings.
        /// </summary>
        public bool UseRevitDefinedLoadCombinations;

        /// <summary>
        /// Output preset name; ReplaceOutputPresetName renames it only when it equals the old name
        /// exactly.
        /// </summary>
        public string UtilizedEchoSet = "Standard";

        #region Parameters ST (BDEM CTRL) (required for these might be all available via control data interface)

        /// <summary>
        /// Calculation control data
        /// </summary>
        public Beam.CTRL CtrlData = new Beam.CTRL();

        /// <summary>
        /// Calculataion data for web concerete compressive strength
        /// </summary>
        public Beam.DESI DesiDataWeb = new Beam.DESI { type = Beam.DESI.TYPE.WEB };

        /// <summary>
        /// Calculation data for deflection calculation
        /// </summary>
        public Beam.DEFL DeflData = new Beam.DEFL();

        /// <summary>
        /// Calculation data for crack width calculation
        /// </summary>
        public Beam.CRCK CrckData = new Beam.CRCK();

        /// <summary>
        /// Bending moment redistribution control value
        /// </summary>
        public bool RedistAllBendingMoments = false;

        /// <summary>
        /// bending moment redistribution ratio
        /// </summary>
        public double RedistBendingMomentsRatio = 1;

        /// <summary>
        /// Level name of the building level to which the beam belongs to. Used to translate placement height of beam (reference location), which is level-agnostic, into a level-based definition.
        /// </summary>
        public string LevelName = string.Empty;

        /// <summary>
        /// level elevation of the building level to which the beam belongs to. Used to translate placement height of beam (reference location), which is level-agnostic, into a level-based definition.
        /// </summary>
        public double LevelElevation;

        /// <summary>
        /// Whether and how to perform deflection computation
        /// </summary>
        public int DeflectionAnalysisRequest = 2;

        /// <summary>
        /// Whether and how to perform crck width computation
        /// </summary>
        public int CrackWidthAnalysisRequest = 1;

        #endregion //Parameters

        #endregion members

        #region IStorableData Boilerplate
        /// <summary>
        /// IStorableData implementation
        /// </summary>
        [NonSerialized]
        private static readonly Guid _schemaGuid = new Guid("848A5682-F68A-4DE7-8992-A726D9C6980E");
        /// <summary>
        /// IStorableData implementation
        /// </summary>
        Guid IStorableData.SchemaGUID => _schemaGuid;

        /// <summary>
        /// IStorableData implementation
        /// </summary>
        int IStorableData.ElementId { get => _elementID; set => _elementID = value; }

        /// <summary>
        /// IStorableData implementation
        /// </summary>
        string IStorableData.ElementName => Name;

        /// <summary>
        /// IStorableData implementation
        /// </summary>
        System.Runtime.Serialization.SerializationBinder IStorableData.Binder => null;

        /// <summary>
        /// IStorableData implementation
        /// </summary>
        public override void MarkForDelete() { if (_elementID > 0) { _elementID = -_elementID; } }

        #endregion //Boilerplate

        /// <summary>
        /// All load case combinations usable for this design (i.e. both Standard Combaintions and UserDefinedLCCombinations)
        /// </summary>
        public IEnumerable<string> AllLoadCaseCombinations
        {
            // The getter is lazy, because Concat defers its work, so changes made to either list
            // before enumeration are reflected in the result.
            get
            {
                // Without user defined combinations, the selected combinations are returned directly.
                if (this.UserDefinedLCCombinations == null) { return this.LoadcaseCombinations; }

                // Selected combinations come first and user-defined ones follow; an entry present
                // in both lists appears twice.
                return this.LoadcaseCombinations.Concat(this.UserDefinedLCCombinations);
            }
        }

        #region Constructors -----------------------------------------------------------------

        /// <summary>
        /// Uses the invalid placeholder name and leaves DesignLocations, LoadcaseCombinations and
        /// the supports list null, so callers must fill them before validating or replicating.
        /// </summary>
        public BeamDesignItem() : base(CommonConstants.InvalidName, DesignCategory.Beam)
        {
            this.Followers.NoSort = true;
        }

        /// <summary>
        /// Used by New; it sets the same no-sort flag as the other constructors, starts collapsed
        /// and, like the parameterless form, leaves the lists null.
        /// </summary>
        public BeamDesignItem(string name)
            : base(name, DesignCategory.Beam)
        {
            this.Followers.NoSort = true;
            this.IsExpanded = false;
        }

        /// <summary>
        /// Rejects a blank name or a null designLocations list, but accepts a null
        /// loadcaseCombinations. Both lists are stored by reference, not copied.
        /// </summary>
        public BeamDesignItem(
            string name,
            List<DesignLocation> designLocations,
            List<string> loadcaseCombinations)
            : base(name, DesignCategory.Beam)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Missing name for design", "name");
            }

            if (designLocations == null)
            {
                throw new ArgumentNullException("designLocations");
            }

            this.Followers.NoSort = true;
            this.IsExpanded = false;
            this.DesignLocations = designLocations;
            this.LoadcaseCombinations = loadcaseCombinations;
        }

        // This is not a real COPY constructor. It only duplicates some core data, however, fully skips anything related to results.
        public override DesignItemBase Replicate(string newname)
        {
            // The new item receives the same DesignLocations and LoadcaseCombinations list
            // instances as this one, so edits to those lists show in both. The other lists below
            // are rebuilt entry by entry. A blank newname or null DesignLocations throws here
            // through the constructor checks.
            BeamDesignItem d = new BeamDesignItem(newname, this.DesignLocations, this.LoadcaseCombinations);
            // A null source database becomes an empty string in the copy.
            d.SourceDatabase = string.Copy(this.SourceDatabase ?? string.Empty);
            // The null-conditional operators keep the copy's list null when this item has none,
            // matching how a missing "UserDefinedLoadcaseCombinations" key deserializes.
            d.UserDefinedLCCombinations = this.UserDefinedLCCombinations?.Select(s => string.Copy(s))?.ToList();
            d.UseRevitDefinedLoadCombinations = this.UseRevitDefinedLoadCombinations;
            // The target list is the copy's own fresh, empty initializer list, so its entries are
            // appended rather than merged.
            d.RevitLoadCombinationBlackList.AddRange(this.RevitLoadCombinationBlackList.Select(s => string.Copy(s)));
            // New support objects are created, so changing a support on the copy leaves the source
            // unchanged.
            d.UserDefinedSupports = this.UserDefinedSupports?.Select(s =>
                new BeamDesignSupport { Location = s.Location, SupportWidth = s.SupportWidth, LocationMark = string.Copy(s.LocationMark) }).ToList();

            // These four control values are the same ones GetObjectData stores under "SMOO",
            // "DEFL", "BIAX" and "NETT".
            d.CtrlData.smoo = this.CtrlData.smoo;
            d.CtrlData.defl = this.CtrlData.defl;
            d.CtrlData.axia = this.CtrlData.axia;
            d.CtrlData.nett = this.CtrlData.nett;
            // Web design data is carried over through its two stored values, matching the
            // "TETA_VAR" and "TETA" keys.
            d.DesiDataWeb.teta_var = this.DesiDataWeb.teta_var;
            d.DesiDataWeb.teta = this.DesiDataWeb.teta;
            d.DeflData.Set(this.DeflData);
            // The crack values copied are the two the serializer writes, "CRACK_WIDTH" and
            // "CRACK_CONCRETE_STRENGTH".
            d.CrckData.wk = this.CrckData.wk;
            d.CrckData.fcte = this.CrckData.fcte;

            d.UtilizedEchoSet = string.Copy(this.UtilizedEchoSet);

            d.RedistAllBendingMoments = this.RedistAllBendingMoments;
            d.RedistBendingMomentsRatio = this.RedistBendingMomentsRatio;

            d.LevelName = string.Copy(this.LevelName);
            d.LevelElevation = this.LevelElevation;

            d.DeflectionAnalysisRequest = this.DeflectionAnalysisRequest;
            d.CrackWidthAnalysisRequest = this.CrackWidthAnalysisRequest;

            d.CalculationOutputPath = string.Copy(this.CalculationOutputPath);

            return d;
        }

        /// <summary>
        /// Creates a blank item with only a name; no settings of this item are transferred.
        /// </summary>
        public override DesignItemBase New(string newname) { return new BeamDesignItem(newname); }

        /// <summary>
        /// Standard constructor to read from serialized data.
        /// </summary>
        /// <param name="info">SerializationInfo.</param>
        /// <param name="context">StreamingContext.</param>
        public BeamDesignItem(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // The whole read is one try block. If any entry fails its cast, the remaining entries
            // are skipped, fields already read keep their values, and the rest keep their
            // initializer defaults.
            try
            {
                IsExpanded = false;
                // A fresh control object means any control key absent from the stream keeps the
                // default of a new Beam.CTRL.
                this.CtrlData = new Beam.CTRL();

                // Walking all entries, rather than asking for each key, means a missing key never
                // throws and simply leaves the field at its initializer value.
                var list = info.GetEnumerator();
                while (list.MoveNext())
                {
                    SerializationEntry dataSet = list.Current;
                    switch (dataSet.Name)
                    {
                        // Each cast unboxes, so the stored type must match exactly. For example,
                        // an int written under a key read as double throws InvalidCastException
                        // and ends the loop.
                        case "DSLN":
                            DesignElementSLN = (int)dataSet.Value;
                            break;
                        case "SysLevelName":
                            LevelName = (string)dataSet.Value;
                            break;
                        case "SysElevation":
                            LevelElevation = (double)dataSet.Value;
                            break;
                        case "UserDefSupports":
                            UserDefinedSupports = (List<BeamDesignSupport>)dataSet.Value;
                            break;
                        case "DesignLocations":
                            DesignLocations = (List<DesignLocation>)dataSet.Value;
                            break;
                        case "UserSelectedLoadcaseCombinations":
                            LoadcaseCombinations = (List<string>)dataSet.Value;
                            break;
                        // GetObjectData writes this key only for a non-empty list. An absent key
                        // therefore leaves the field null, and an empty list round-trips as null.
                        case "UserDefinedLoadcaseCombinations":
                            UserDefinedLCCombinations = (List<string>)dataSet.Value;
                            break;
                        case "UseRevitLoadCombinations":
                            UseRevitDefinedLoadCombinations = (bool)dataSet.Value;
                            break;
                        // Replaces the initializer list with the stored one.
                        case "RevitLCBlacklist":
                            RevitLoadCombinationBlackList = (List<string>)dataSet.Value;
                            break;
                        case "EchoSet":
                            UtilizedEchoSet = (string)dataSet.Value;
                            break;
                        // The four control enums are written with their explicit enum type, so
                        // these casts unbox to the same type.
                        case "SMOO":
                            CtrlData.smoo = (Beam.CTRL.SMOO)dataSet.Value;
                            break;
                        case "DEFL":
                            CtrlData.defl = (Beam.CTRL.DEFL)dataSet.Value;
                            break;
                        case "BIAX":
                            CtrlData.axia = (Beam.CTRL.AXIA)dataSet.Value;
                            break;
                        case "NETT":
                            CtrlData.nett = (Beam.CTRL.NETT)dataSet.Value;
                            break;
                        case "TETA_VAR":
                            DesiDataWeb.teta_var = (bool)dataSet.Value;
                            break;
                        case "TETA":
                            DesiDataWeb.teta = (double)dataSet.Value;
                            break;
                        case "DELR_ALL":
                            RedistAllBendingMoments = (bool)dataSet.Value;
                            break;
                        case "DELT":
                            RedistBendingMomentsRatio = (double)dataSet.Value;
                            break;
                        case "DEFL_ANALYSIS_MODE":
                            DeflectionAnalysisRequest = (int)dataSet.Value;
                            break;
                        case "FIN_CREEP_COEFF":
                            DeflData.phi = (double)dataSet.Value;
                            break;
                        case "SHRINK_STRAIN":
                            DeflData.epcs = (double)dataSet.Value;
                            break;
                        case "BETA":
                            DeflData.beta = (double)dataSet.Value;
                            break;
                        case "INTERVAL_DURATION":
                            DeflData.t = (double)dataSet.Value;
                            break;
                        case "AIR_HUMIDITY":
                            DeflData.rh = (double)dataSet.Value;
                            break;
                        case "TEMPERATURE":
                            DeflData.temp = (double)dataSet.Value;
                            break;
                        case "LOADING_DURATION":
                            DeflData.t0 = (double)dataSet.Value;
                            break;
                        case "START_OD_SHRINKING":
                            DeflData.ts = (double)dataSet.Value;
                            break;
                        case "CRCK_ANALYSIS":
                            CrackWidthAnalysisRequest = (int)dataSet.Value;
                            break;
                        case "CRACK_WIDTH":
                            CrckData.wk = (double)dataSet.Value;
                            break;
                        case "CRACK_CONCRETE_STRENGTH":
                            CrckData.fcte = (double)dataSet.Value;
                            break;

                        // Any key not listed is ignored, so extra entries in the stream do no
                        // harm.
                        default: break;
                    }
                }

                this.Followers.NoSort = true;
            }
            catch (Exception se)
            {
                // The exception is reported through the assert helper and not rethrown, so a
                // partly filled item is returned and the no-sort flag above may not have been set.
                BrareRio.Debug.rvt_assert(false, se.Message);
            }
        }
        #endregion // constructors

        #region ISerializable interface
        /// <summary>
        /// Writes all serializable data in a serialization information object.
        /// </summary>
        /// <param name="info">SerializationInfo.</param>
        /// <param name="context">StreamingContext.</param>
        public new void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The base data goes into the same SerializationInfo. AddValue throws
            // SerializationException on a repeated name, so the keys below must not repeat ones
            // the base writes.
            base.GetObjectData(info, context);

            info.AddValue("DSLN", DesignElementSLN);

            info.AddValue("SysLevelName", this.LevelName);
            info.AddValue("SysElevation", this.LevelElevation);

            // The explicit type records the list type even when the value is null.
            info.AddValue("DesignLocations", this.DesignLocations, typeof(List<DesignLocation>));

            info.AddValue("UserSelectedLoadcaseCombinations", this.LoadcaseCombinations);
            // Only a non-empty user list is written, which is why the reader must tolerate the key
            // being absent.
            if (this.UserDefinedLCCombinations != null && this.UserDefinedLCCombinations.Count > 0)
            {
                info.AddValue("UserDefinedLoadcaseCombinations", this.UserDefinedLCCombinations);
            }

            info.AddValue("EchoSet", this.UtilizedEchoSet);

            // The enums are written with their own types so the reader's casts match what was
            // stored.
            info.AddValue("SMOO", this.CtrlData.smoo, typeof(Beam.CTRL.SMOO));
            info.AddValue("DEFL", this.CtrlData.defl, typeof(Beam.CTRL.DEFL));
            info.AddValue("BIAX", this.CtrlData.axia, typeof(Beam.CTRL.AXIA));
            info.AddValue("NETT", this.CtrlData.nett, typeof(Beam.CTRL.NETT));
            info.AddValue("TETA_VAR", DesiDataWeb.teta_var);
            info.AddValue("TETA", DesiDataWeb.teta);

            info.AddValue("DELR_ALL", RedistAllBendingMoments);
            info.AddValue("DELT", RedistBendingMomentsRatio);

            info.AddValue("DEFL_ANALYSIS_MODE", DeflectionAnalysisRequest);
            info.AddValue("FIN_CREEP_COEFF", DeflData.phi);
            info.AddValue("SHRINK_STRAIN", DeflData.epcs);
            info.AddValue("BETA", DeflData.beta);
            info.AddValue("INTERVAL_DURATION", DeflData.t);
            info.AddValue("AIR_HUMIDITY", DeflData.rh);
            info.AddValue("TEMPERATURE", DeflData.temp);
            info.AddValue("LOADING_DURATION", DeflData.t0);
            info.AddValue("START_OD_SHRINKING", DeflData.ts);

            info.AddValue("CRCK_ANALYSIS", CrackWidthAnalysisRequest);
            info.AddValue("CRACK_WIDTH", CrckData.wk);
            info.AddValue("CRACK_CONCRETE_STRENGTH", CrckData.fcte);

            // The supports list may be null; the explicit type keeps the entry well-formed either
            // way.
            info.AddValue("UserDefSupports", this.UserDefinedSupports, typeof(List<BeamDesignSupport>));

            info.AddValue("UseRevitLoadCombinations", this.UseRevitDefinedLoadCombinations);
            info.AddValue("RevitLCBlacklist", this.RevitLoadCombinationBlackList, typeof(List<string>));
        }
        #endregion // ISerializable interface


        /// <summary>
        /// Maps the deflection control setting to the action type a combination must have: P needs
        /// Permanent, F needs Frequent, R needs Rare. Any other setting yields false, so a
        /// requested deflection check can then never pass.
        /// </summary>
        private bool FitDeflLCToDefl(CombinationRule.ActionTypeEnum actionType)
        {
            switch (CtrlData.defl)
            {
                case Beam.CTRL.DEFL.P: return actionType == CombinationRule.ActionTypeEnum.Permanent;
                case Beam.CTRL.DEFL.F: return actionType == CombinationRule.ActionTypeEnum.Frequent;
                case Beam.CTRL.DEFL.R: return actionType == CombinationRule.ActionTypeEnum.Rare;
                default: return false;
            }
        }


        /// <summary>
        /// The string form of the same test looks for a marker in the combination text. For
        /// example, with defl P, "+C1 (P)" matches and "+C1 (F)" does not. Contains is ordinal and
        /// case-sensitive.
        /// </summary>
        private bool FitDeflLCToDefl(string comb)
        {
            switch (CtrlData.defl)
            {
                case Beam.CTRL.DEFL.P: return comb.Contains("(P)");
                case Beam.CTRL.DEFL.F: return comb.Contains("(F)");
                case Beam.CTRL.DEFL.R: return comb.Contains("(R)");
                default: return false;
            }
        }


        /// <summary>
        /// Returns true when the text contains any of the markers "(D)", "(A)" or "(E)". This is
        /// the string-side counterpart of IsULSType in IsValidForCalculation.
        /// </summary>
        internal static bool IsEcuCombination(string comb)
        {
            if (comb.Contains("(D)")) { return true; }
            if (comb.Contains("(A)")) { return true; }
            if (comb.Contains("(E)")) { return true; }

            return false;
        }

        /// <summary>
        /// Only an exact, case-sensitive match is renamed; other preset names are left alone.
        /// </summary>
        public override void ReplaceOutputPresetName(string currentname, string newname)
        {
            if (this.UtilizedEchoSet == currentname)
            {
                this.UtilizedEchoSet = newname;
            }
        }

        /// <summary>
        /// Each test runs only if the previous ones passed. First at least one combination must
        /// exist, then a selected ultimate one. After that, a deflection-fitting one is required if
        /// DeflectionAnalysisRequest &gt; 0, and a Permanent one if CrackWidthAnalysisRequest &gt;
        /// 0.
        /// </summary>
        public bool IsValidForCalculation(Document doc)
        {
            bool isValid = true;

            if (this.UseRevitDefinedLoadCombinations)
            {
                // A new agent is built from the document on each call, so the result reflects the
                // document's current combinations.
                var comboAgent = new RevitLoadCombinationAgent(doc);
                // 'Deselect' combinations on blacklist

                comboAgent.Deselect(this.RevitLoadCombinationBlackList);
                // Combinations is enumerated again by Count and by each Any below.
                var combinations = comboAgent.Combinations;

                // Counts every combination the agent returns, selected or not; selection is tested
                // in the next step.
                isValid = combinations.Count() > 0;

                // Check how the further validity tests check if requirements are met
                if (isValid) { isValid = combinations.Any(lc => lc.Selected && lc.ActionType.IsULSType()); }

                // Values above zero request the analysis. The defaults 2 and 1 both trigger their
                // checks, while 0 or less skips them.
                if (isValid && (this.DeflectionAnalysisRequest > 0))
                {
                    isValid = combinations.Any(lc => lc.Selected && FitDeflLCToDefl(lc.ActionType));
                }

                if (isValid && (this.CrackWidthAnalysisRequest > 0))
                {
                    isValid = combinations.Any(lc => lc.Selected && lc.ActionType == CombinationRule.ActionTypeEnum.Permanent);
                }
            }
            else
            {
                // Only LoadcaseCombinations is checked here, not UserDefinedLCCombinations. An
                // entry counts as selected only when it starts with "+".
                isValid = LoadcaseCombinations.Count > 0;
                if (isValid) { isValid = LoadcaseCombinations.Any(lc => lc.StartsWith("+") && IsEcuCombination(lc)); }

                if (isValid && (this.DeflectionAnalysisRequest > 0))
                {
                    // For example, with defl F, the list ["+A (D)", "-B (F)"] passes the ultimate
                    // test but fails here, because the "(F)" entry lacks the leading "+".
                    isValid = LoadcaseCombinations.Any(lc => lc.StartsWith("+") && FitDeflLCToDefl(lc));
                }
                if (isValid && (this.CrackWidthAnalysisRequest > 0))
                {
                    // The crack width test always needs a selected "(P)" entry, whatever the
                    // deflection setting is.
                    isValid = LoadcaseCombinations.Any(lc => lc.StartsWith("+") && lc.Contains("(P)"));
                }
            }

            return isValid;
        }
    }
}
