/*
 * Holds the output settings that decide which results a column design prints, and stores them as
 * an IStorableData record. A set is built from a name, from the parameterless constructor, or from
 * one of three presets. Its fields travel to the dialog as plain ints through CreateDlgData and
 * come back through Set, which casts them to the nested enums again. DeepCopy and CopyValuesFrom
 * duplicate settings between sets. ColumnDesignEchoMass carries no settings and only answers the
 * storage interface.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Autodesk.Revit.DB;
using BrareRio.Analysis.UI;
using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    [Serializable]
    public class ColumnDesignEchoSet : IStorableData, IDesignEchoSet
    {
        /// <summary>
        /// Excluded from serialization, so it reads back as 0 until the storage layer assigns it
        /// through IStorableData.ElementId.
        /// </summary>
        [NonSerialized]
        private int _elementId;

        public bool DesignColumnOnly
        {
            get { return _designColumnOnly; }
            set
            {
                if (value == _designColumnOnly) return;

                _designColumnOnly = value;
            }
        }

        /// <summary>
        /// Each style field defaults to its enum's first member, None, when no preset or dialog
        /// value has been applied.
        /// </summary>
        public ActionsStyle _actions;
        public CharacteristicLoadsStyle _characteristicLoads;
        public CombinationsStyle _combinations;
        public SupportingForcesStyle _supportingForces;
        public InternalForcesStyle _internalForces;
        public DeformationsStyle _deformations;

        public ReinforcementStyle _reinforcement;
        public ReinforcementDraftStyle _reinforcementDraft;

        public string Name { get; set; } = string.Empty;



        /// <summary>
        /// Leaves Name empty and every style at None, while DesignColumnOnly stays true from its
        /// field initializer; the named constructor instead rejects null or whitespace names.
        /// </summary>
        public ColumnDesignEchoSet() { }

        public ColumnDesignEchoSet(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Name may not be empty!");

            Name = name;
        }

        // ----- IStorableData Interface -----

        private static readonly System.Guid _schemaGuid = new("80864F46-D3B3-4F6F-B6FE-A82B34A2E6DE");
        Guid IStorableData.SchemaGUID => _schemaGuid;


        /// <summary>
        /// Explicit implementations reach these members only through an IStorableData reference, so
        /// ordinary callers of the class never see the element id.
        /// </summary>
        int IStorableData.ElementId { get => _elementId; set => _elementId = value; }
        string IStorableData.ElementName => Name;


        SerializationBinder IStorableData.Binder => null;   // no custom binder necessary



        public ActionsStyle Actions => _actions;
        public CharacteristicLoadsStyle CharacteristicLoads => _characteristicLoads;
        public CombinationsStyle Combinations => _combinations;
        public SupportingForcesStyle SupportingForces => _supportingForces;
        public InternalForcesStyle InternalForces => _internalForces;
        public DeformationsStyle Deformations => _deformations;

        public ReinforcementStyle Reinforcement => _reinforcement;
        public ReinforcementDraftStyle ReinforcementDraft => _reinforcementDraft;



        public DesignCategory DesignCategory => DesignCategory.Column;

        private bool _designColumnOnly = true;

        private static List<string> _defaultPresetNames = null;


        /// <summary>
        /// MemberwiseClone copies every field, and as these are enums, a bool, an int and a string,
        /// the copy shares nothing mutable with the source. The element id is reset so the copy has
        /// none of its own yet, and a null or blank name keeps the current one, so DeepCopy("  ")
        /// returns a set with the same Name.
        /// </summary>
        public IDesignEchoSet DeepCopy(string new_name)
        {
            var other = (ColumnDesignEchoSet)MemberwiseClone();
            other._elementId = default;
            other.Name = string.IsNullOrWhiteSpace(new_name) ? Name : string.Copy(new_name);

            return other;
        }

        /// <summary>
        /// Copies every output setting but neither Name nor the element id, so the target keeps its
        /// identity; a null argument fails on the first line.
        /// </summary>
        public void CopyValuesFrom(ColumnDesignEchoSet other)
        {
            _designColumnOnly = other._designColumnOnly;

            _actions = other._actions;
            _characteristicLoads = other._characteristicLoads;
            _combinations = other._combinations;
            _supportingForces = other._supportingForces;
            _internalForces = other._internalForces;
            _deformations = other._deformations;

            _reinforcement = other._reinforcement;
            _reinforcementDraft = other._reinforcementDraft;
        }

        /// <summary>
        /// Passes each enum as its underlying int, so CreateDlgData followed by Set on the result
        /// restores the same values.
        /// </summary>
        public object CreateDlgData()
        {
            ColumnDesignEchoSetDlg.EchoSet echo = new(Name);

            echo.DesignColumnOnly = _designColumnOnly;

            echo.Actions = (int)_actions;
            echo.CharacteristicLoads = (int)_characteristicLoads;
            echo.Combinations = (int)_combinations;
            echo.SupportingForces = (int)_supportingForces;
            echo.InternalForces = (int)_internalForces;
            echo.Deformations = (int)_deformations;

            echo.Reinforcement = (int)_reinforcement;
            echo.ReinforcementDraft = (int)_reinforcementDraft;

            return echo;
        }

        /// <summary>
        /// Accepts only the dialog's EchoSet type and casts each int back to its enum; anything
        /// else is rejected before any field changes.
        /// </summary>
        public void Set(object _dlgData)
        {
            if (_dlgData is not ColumnDesignEchoSetDlg.EchoSet dlgData)
                throw new ArgumentException("Argument has to be of type BeamDesignEchoSetDlg!", nameof(_dlgData));

            try
            {
                _designColumnOnly = dlgData.DesignColumnOnly;

                _actions = (ActionsStyle)dlgData.Actions;
                _characteristicLoads = (CharacteristicLoadsStyle)dlgData.CharacteristicLoads;
                _combinations = (CombinationsStyle)dlgData.Combinations;
                _supportingForces = (SupportingForcesStyle)dlgData.SupportingForces;
                _internalForces = (InternalForcesStyle)dlgData.InternalForces;
                _deformations = (DeformationsStyle)dlgData.Deformations;

                _reinforcement = (ReinforcementStyle)dlgData.Reinforcement;
                _reinforcementDraft = (ReinforcementDraftStyle)dlgData.ReinforcementDraft;
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false, e.Message);
            }
        }

        /// <summary>
        /// The list sits in a static field shared by every instance, so the resource strings are
        /// looked up on the first call and later calls return that same list.
        /// </summary>
        public IEnumerable<string> GetDefaultPresetNames()
        {
            if (_defaultPresetNames == null)
                _defaultPresetNames = GetDefaultPresetNames_();

            return _defaultPresetNames;
        }

        /// <summary>
        /// Uses the same three resource keys in the same order as CreateDefaultPresets, so a name
        /// at a given index matches the preset at that index.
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
        /// Builds new instances on each call. Standard prints loads as a table, standard
        /// combinations and no supporting forces or deformations. Full switches loads to graphics,
        /// adds all combinations, characteristic supporting forces and deformations. Extended
        /// differs from Full by all load output, all reinforcement output and DesignColumnOnly set
        /// to false.
        /// </summary>
        public static List<ColumnDesignEchoSet> CreateDefaultPresets()
        {
            List<ColumnDesignEchoSet> presets = new()
            {
                new ColumnDesignEchoSet(LocalResources.Instance.GetString("STR_STANDARD"))
                {
                    // Object initializers can set these private fields because the code runs
                    // inside the class itself.
                    _designColumnOnly = true,
                    _actions = ActionsStyle.Standard,
                    _characteristicLoads = CharacteristicLoadsStyle.Table,
                    _combinations = CombinationsStyle.Standard,
                    _supportingForces = SupportingForcesStyle.None,
                    _internalForces = InternalForcesStyle.Standard,
                    _deformations = DeformationsStyle.None,
                    _reinforcement = ReinforcementStyle.Standard,
                    _reinforcementDraft = ReinforcementDraftStyle.Optimal,
                },
                new ColumnDesignEchoSet(LocalResources.Instance.GetString("STR_FULL"))
                {
                    _designColumnOnly = true,
                    _actions = ActionsStyle.Standard,
                    _characteristicLoads = CharacteristicLoadsStyle.Grafic,
                    _combinations = CombinationsStyle.All,
                    _supportingForces = SupportingForcesStyle.Characteristic,
                    _internalForces = InternalForcesStyle.Standard,
                    _deformations = DeformationsStyle.Standard,
                    _reinforcement = ReinforcementStyle.Standard,
                    _reinforcementDraft = ReinforcementDraftStyle.Optimal,
                },
                new ColumnDesignEchoSet(LocalResources.Instance.GetString("STR_EXTENDED"))
                {
                    _designColumnOnly = false,
                    _actions = ActionsStyle.Standard,
                    _characteristicLoads = CharacteristicLoadsStyle.All,
                    _combinations = CombinationsStyle.All,
                    _supportingForces = SupportingForcesStyle.Characteristic,
                    _internalForces = InternalForcesStyle.Standard,
                    _deformations = DeformationsStyle.Standard,
                    _reinforcement = ReinforcementStyle.All,
                    _reinforcementDraft = ReinforcementDraftStyle.Optimal,
                },
            };

            return presets;
        }




        /// <summary>
        /// CreateDlgData and Set pass these enums as their underlying ints, here None 0 and
        /// Standard 1, so reordering or inserting members in any of them changes what the dialog
        /// values mean.
        /// </summary>
        public enum ActionsStyle
        {
            None,
            Standard,
        }

        public enum CharacteristicLoadsStyle
        {
            None,               // kein Ergebnis
            Table,              // nur table
            Grafic,             // nur grafik
            All,                // tabelle und grafik
        }

        public enum CombinationsStyle
        {
            None,
            Standard,
            All,
        }

        public enum SupportingForcesStyle
        {
            None,               // kein output
            Characteristic,     //   nur _C
            Combined,           //   nur kombinationen _C*CC*
            All,                //   alle output items
        }

        public enum InternalForcesStyle
        {
            None,
            Standard,
            All,
        }

        public enum DeformationsStyle
        {
            None,
            Standard,
            All,                // alle items
        }


        public enum ReinforcementStyle
        {
            None,               // keine Bemessung
            Required,           // nur Längsbewehr
            Standard,           // + Bügel zonenweise
            All,                //  + schubzulage
        }

        public enum ReinforcementDraftStyle
        {
            None,               // kein Ausdruck
            Default,            // die gewünschte Lage aus der Bemessung übernehmen
            Optimal,            // ideale Plazierung laut Datenbankinhalen
        }
    }


    /// <summary>
    /// Stores no settings; it only answers IStorableData with its own schema GUID, different from
    /// the set's, and a fixed element name.
    /// </summary>
    [Serializable]
    public class ColumnDesignEchoMass : IStorableData
    {
        [NonSerialized]
        private int _elementId;

        private static readonly Guid _schemaGuid = new("08AB4491-56A6-4CDF-AFB9-C1C9BDE1E926");
        private static readonly string _name = "- obsolete -";


        // ----- IStorableData Interface -----

        Guid IStorableData.SchemaGUID => _schemaGuid;

        int IStorableData.ElementId { get => _elementId; set => _elementId = value; }

        string IStorableData.ElementName => _name;

        SerializationBinder IStorableData.Binder => null;

    }
}
