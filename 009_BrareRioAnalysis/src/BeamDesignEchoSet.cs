/*
 * Holds a named set of per-topic output flags for beam design results and moves them between
 * stored data, an editing dialog and built-in presets. All flags live in one echo data object.
 * EchoData creates that object on first read if it is missing; the named constructor and DeepCopy
 * also fill it with attribute defaults. CreateDlgData turns the flags into dialog integers, and
 * Set writes the dialog integers back, so both methods must use the same numbering.
 * CreateDefaultPresets builds three sets named from the same resource keys, in the same order,
 * that GetDefaultPresetNames returns.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Text;
using BrareRio.DBUtils;
using Beam = BrareRio.Analysis.Beam;

namespace BrareRio.Analysis
{
    [Serializable]
    public class BeamDesignEchoSet : IStorableData, IDesignEchoSet
    {
        /// <summary>
        /// One identifier is shared by every instance and is exposed only through the explicit
        /// IStorableData.SchemaGUID implementation.
        /// </summary>
        private static readonly Guid _schemaGuid = new Guid("6E5F9920-F63D-4D86-82DD-16CBF0BC7B0A");

        System.Guid IStorableData.SchemaGUID
        {
            get { return _schemaGuid; }
        }

        /// <summary>
        /// Leaves the name empty and the echo data null until EchoData is first read. Attribute
        /// defaults are not applied on this path.
        /// </summary>
        public BeamDesignEchoSet()
        {
        }

        /// <summary>
        /// Throws for a null, empty or whitespace-only name before anything is stored.
        /// </summary>
        public BeamDesignEchoSet(String name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Name may not be empty!");

            Name = name;

            // On a new instance the field is still null here, so the echo object is created and
            // given its attribute defaults.
            if (_echoData == null)
            {
                this._echoData = new Beam.ECHO();
                DatItemAttribute.SetDefaultValues(this._echoData);
            }
        }

        private string _name = String.Empty;

        public string Name
        {
            get { return this._name; }
            // Null or blank values are ignored and the previous name is kept. Other values are
            // stored trimmed, so "  Main  " becomes "Main".
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _name = value.Trim();
                }
            }
        }

        /// <summary>
        /// The element id is not written with the set, so a deserialized set starts with id 0.
        /// </summary>
        [NonSerialized]
        private int _elementId;

        int IStorableData.ElementId
        {
            get { return _elementId; }
            set { _elementId = value; }
        }

        string IStorableData.ElementName
        {
            get { return Name; }
        }

        private Beam.ECHO _echoData;
        /// <summary>
        /// Lazy creation here builds a plain ECHO without SetDefaultValues, unlike the named
        /// constructor.
        /// </summary>
        public Beam.ECHO EchoData { get { return this._echoData ?? (this._echoData = new Beam.ECHO()); } }

        /// <summary>
        /// Runs before fields are read from the stream, so an echo object exists even if the stream
        /// holds none; a stored echo object then replaces it.
        /// </summary>
        [OnDeserializing]
        private void SetDefaults(StreamingContext sc)
        {
            _echoData = new Beam.ECHO();
        }
        SerializationBinder IStorableData.Binder
        {
            get
            {
                // No binder is supplied, so stored type names are resolved as written.
                return null;
            }
        }

        public DesignCategory DesignCategory
        {
            get
            {
                return DesignCategory.Beam;
            }
        }

        public IDesignEchoSet DeepCopy(string new_name)
        {
            // MemberwiseClone copies the reference to the same echo data object, so the copy gets
            // its own echo data object with the source's output flags.
            var retVal = (BeamDesignEchoSet)this.MemberwiseClone();
            retVal._echoData = new Beam.ECHO();
            // Defaults are applied first so that any ECHO field not copied below keeps its
            // attribute default instead of the source's value.
            DatItemAttribute.SetDefaultValues(retVal._echoData);
            retVal._echoData.mat = EchoData.mat;
            retVal._echoData.ncs = EchoData.ncs;
            retVal._echoData.syst = EchoData.syst;
            retVal._echoData.uls = EchoData.uls;
            retVal._echoData.sls = EchoData.sls;
            retVal._echoData.fact = EchoData.fact;
            retVal._echoData.comb = EchoData.comb;
            retVal._echoData.forc = EchoData.forc;
            retVal._echoData.rfc = EchoData.rfc;
            retVal._echoData.crck = EchoData.crck;
            retVal._echoData.defl = EchoData.defl;
            // A blank new name keeps the source's name. A given name still passes through the Name
            // setter, which trims it.
            if (string.IsNullOrWhiteSpace(new_name))
            {
                retVal.Name = this.Name;
            }
            else
            {
                retVal.Name = string.Copy(new_name);
            }
            // Clears the storage id that MemberwiseClone copied, so the copy is not linked to the
            // source's element.
            retVal._elementId = 0;
            return retVal;
        }

        /// <summary>
        /// Builds the dialog model from the current flags. If any conversion throws, the method
        /// returns null instead of a partial model.
        /// </summary>
        public object CreateDlgData()
        {
            var o = new UI.BeamDesignEchoSetDlg.EchoSet(this.Name);
            try
            {
                o.Material = (int)EchoData.mat;
                o.CrossSection = (int)EchoData.ncs;
                o.System = (int)EchoData.syst;
                o.UltimateLimitState = (int)EchoData.uls;
                o.ServiceabilityLimitState = (int)EchoData.sls;
                o.ActionFactors = (int)EchoData.fact;
                o.LoadCaseCombinations = (int)EchoData.comb;
                o.InternalForces = (int)EchoData.forc;
                // YES and FULL both become 1, EXTR becomes 2, and NO or any other value becomes 0.
                switch (EchoData.rfc)
                {
                    case Beam.ECHO.RFC.YES: o.RequiredReinforcement = 1; break;
                    case Beam.ECHO.RFC.FULL: o.RequiredReinforcement = 1; break;
                    case Beam.ECHO.RFC.EXTR: o.RequiredReinforcement = 2; break;
                    case Beam.ECHO.RFC.NO: o.RequiredReinforcement = 0; break;
                    default: o.RequiredReinforcement = 0; break;
                }
                o.CrackControl = (int)EchoData.crck;
                switch (EchoData.defl)
                {
                    case Beam.ECHO.DEFL.YES: o.DeflectionControl = 1; break;
                    case Beam.ECHO.DEFL.FULL: o.DeflectionControl = 1; break;
                    case Beam.ECHO.DEFL.EXTR: o.DeflectionControl = 2; break;
                    case Beam.ECHO.DEFL.NO: o.DeflectionControl = 0; break;
                    default: o.DeflectionControl = 0; break;
                }
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false, e.Message);
                return null;
            }
            return o;
        }

        /// <summary>
        /// Throws ArgumentException when the argument is null or not the dialog's EchoSet type. An
        /// exception during assignment is caught after earlier fields were already written.
        /// </summary>
        public void Set(object _dlgData)
        {
            var dlgData = _dlgData as UI.BeamDesignEchoSetDlg.EchoSet;
            if (dlgData == null)
                throw new System.ArgumentException("Argument has to be of type BeamDesignEchoSetDlg!", "_dlgData");
            try
            {
                EchoData.mat = (Beam.ECHO.MAT)dlgData.Material;
                EchoData.ncs = (Beam.ECHO.NCS)dlgData.CrossSection;
                EchoData.syst = (Beam.ECHO.SYST)dlgData.System;
                EchoData.uls = (Beam.ECHO.ULS)dlgData.UltimateLimitState;
                EchoData.sls = (Beam.ECHO.SLS)dlgData.ServiceabilityLimitState;
                EchoData.fact = (Beam.ECHO.FACT)dlgData.ActionFactors;
                EchoData.comb = (Beam.ECHO.COMB)dlgData.LoadCaseCombinations;
                EchoData.forc = (Beam.ECHO.FORC)dlgData.InternalForces;
                // A dialog value of 1 becomes FULL, never YES. For example, rfc YES shows as 1 and
                // comes back as FULL after Set; out-of-range values become NO.
                switch (dlgData.RequiredReinforcement)
                {
                    case 0: EchoData.rfc = Beam.ECHO.RFC.NO; break;
                    case 1: EchoData.rfc = Beam.ECHO.RFC.FULL; break;
                    case 2: EchoData.rfc = Beam.ECHO.RFC.EXTR; break;
                    default: EchoData.rfc = Beam.ECHO.RFC.NO; break;
                }
                EchoData.crck = (Beam.ECHO.CRCK)dlgData.CrackControl;
                switch (dlgData.DeflectionControl)
                {
                    case 0: EchoData.defl = Beam.ECHO.DEFL.NO; break;
                    case 1: EchoData.defl = Beam.ECHO.DEFL.FULL; break;
                    case 2: EchoData.defl = Beam.ECHO.DEFL.EXTR; break;
                    default: EchoData.defl = Beam.ECHO.DEFL.NO; break;
                }
            }
            catch (System.Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
        }

        /// <summary>
        /// The list is cached in a static field shared by all instances. The resource strings are
        /// looked up only on the first call.
        /// </summary>
        private static List<string> _defaultPresetNames = null;
        public IEnumerable<string> GetDefaultPresetNames()
        {
            return _defaultPresetNames ??
                (_defaultPresetNames = new List<string>()
                {
                    LocalResources.Instance.GetString("STR_STANDARD"),
                    LocalResources.Instance.GetString("STR_FULL"),
                    LocalResources.Instance.GetString("STR_EXTENDED"),
                });
        }

        /// <summary>
        /// Unlike the instance method, this builds and looks up a fresh list on every call.
        /// </summary>
        public static List<string> GetDefaultPresetNames_()
        {
            return new List<string>()
                {
                    LocalResources.Instance.GetString("STR_STANDARD"),
                    LocalResources.Instance.GetString("STR_FULL"),
                    LocalResources.Instance.GetString("STR_EXTENDED"),
                };
        }

        /// <summary>
        /// The standard preset sets every flag to YES. The full preset raises ncs, comb, forc, rfc
        /// and defl to FULL. The extended preset uses EXTR for those and for crck.
        /// </summary>
        public static List<BeamDesignEchoSet> CreateDefaultPresets()
        {
            List<BeamDesignEchoSet> retVal = new List<BeamDesignEchoSet>(3);

            // Design summary
            var designSummary = new BeamDesignEchoSet(LocalResources.Instance.GetString("STR_STANDARD"));
            designSummary.EchoData.mat = Beam.ECHO.MAT.YES;
            designSummary.EchoData.ncs = Beam.ECHO.NCS.YES;
            designSummary.EchoData.syst = Beam.ECHO.SYST.YES;
            designSummary.EchoData.uls = Beam.ECHO.ULS.YES;
            designSummary.EchoData.sls = Beam.ECHO.SLS.YES;
            designSummary.EchoData.fact = Beam.ECHO.FACT.YES;
            designSummary.EchoData.comb = Beam.ECHO.COMB.YES;
            designSummary.EchoData.forc = Beam.ECHO.FORC.YES;
            designSummary.EchoData.rfc = Beam.ECHO.RFC.YES;
            designSummary.EchoData.crck = Beam.ECHO.CRCK.YES;
            designSummary.EchoData.defl = Beam.ECHO.DEFL.YES;
            retVal.Add(designSummary);

            // Full Design
            var fullDesign = new BeamDesignEchoSet(LocalResources.Instance.GetString("STR_FULL"));
            fullDesign.EchoData.mat = Beam.ECHO.MAT.YES;
            fullDesign.EchoData.ncs = Beam.ECHO.NCS.FULL;
            fullDesign.EchoData.syst = Beam.ECHO.SYST.YES;
            fullDesign.EchoData.uls = Beam.ECHO.ULS.YES;
            fullDesign.EchoData.sls = Beam.ECHO.SLS.YES;
            fullDesign.EchoData.fact = Beam.ECHO.FACT.YES;
            fullDesign.EchoData.comb = Beam.ECHO.COMB.FULL;
            fullDesign.EchoData.forc = Beam.ECHO.FORC.FULL;
            fullDesign.EchoData.rfc = Beam.ECHO.RFC.FULL;
            fullDesign.EchoData.crck = Beam.ECHO.CRCK.YES;
            fullDesign.EchoData.defl = Beam.ECHO.DEFL.FULL;
            retVal.Add(fullDesign);

            // Extended Design
            var extendedDesign = new BeamDesignEchoSet(LocalResources.Instance.GetString("STR_EXTENDED"));
            extendedDesign.EchoData.mat = Beam.ECHO.MAT.YES;
            extendedDesign.EchoData.ncs = Beam.ECHO.NCS.EXTR;
            extendedDesign.EchoData.syst = Beam.ECHO.SYST.YES;
            extendedDesign.EchoData.uls = Beam.ECHO.ULS.YES;
            extendedDesign.EchoData.sls = Beam.ECHO.SLS.YES;
            extendedDesign.EchoData.fact = Beam.ECHO.FACT.YES;
            extendedDesign.EchoData.comb = Beam.ECHO.COMB.EXTR;
            extendedDesign.EchoData.forc = Beam.ECHO.FORC.EXTR;
            extendedDesign.EchoData.rfc = Beam.ECHO.RFC.EXTR;
            extendedDesign.EchoData.crck = Beam.ECHO.CRCK.EXTR;
            extendedDesign.EchoData.defl = Beam.ECHO.DEFL.EXTR;
            retVal.Add(extendedDesign);

            return retVal;
        }
    }
}
