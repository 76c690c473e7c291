/*
 * Carries the design settings of a column and stores them through a custom, versioned
 * serialization. The binder rewrites type names between ".DesignItem" and ".ColumnDesignItem", so
 * stored data of either name loads as this class and is written back as ".DesignItem". The
 * serialization constructor reads fields in steps and stops at the first version threshold the
 * data is older than, leaving the rest at defaults. GetObjectData writes the current version and
 * every field. Replicate builds an independent copy under a new name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BrareRio.DBUtils;
using System.Diagnostics;
using BrareRio.Analysis.Column;
using BrareRio.Analysis.UI;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Loading maps the assembly name through the lookup table and rewrites ".DesignItem" to
    /// ".ColumnDesignItem"; saving does the reverse on the type name. Type.GetType returns null
    /// when the resulting name cannot be resolved.
    /// </summary>
    public class DesignItemToColumnDesignItemBinder : SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            assemblyName = AssemblyNameMappingTable.Lookup(assemblyName);
            typeName = typeName.Replace(".DesignItem", ".ColumnDesignItem");
            return System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
        }
        public override void BindToName(System.Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = serializedType.Assembly.FullName;
            // For example, "BrareRio.Analysis.ColumnDesignItem" is written as
            // "BrareRio.Analysis.DesignItem", which BindToType turns back on load.
            typeName = serializedType.FullName.Replace(".ColumnDesignItem", ".DesignItem");
        }
    }

    [Serializable]
    sealed public class ColumnDesignItem : DesignItemBase, IStorableData, ISerializable
    {
        private static readonly Guid _schemaGuid = new Guid("84DCA0A3-9AA6-43B8-A8D7-4EC9EAB151FF");
        System.Guid IStorableData.SchemaGUID
        {
            get { return _schemaGuid; }
        }

        int IStorableData.ElementId
        {
            get { return _elementID; }

            set { _elementID = value; }
        }

        string IStorableData.ElementName
        {
            get { return Name; }
        }

        /// <summary>
        /// One binder is created on first access and shared by all instances.
        /// </summary>
        static private SerializationBinder _binder = null;
        SerializationBinder IStorableData.Binder
        {
            get
            {
                return _binder ?? (_binder = new DesignItemToColumnDesignItemBinder());
            }
        }

        /// <summary>
        /// GetObjectData writes this version. It is also assumed for data that has no version
        /// entry, with loadLegacy limiting what is then read.
        /// </summary>
        private System.Version _currentVersion = new System.Version(2021, 0, 0, 0);
        /// <summary>
        /// MarkForDelete flips a positive value to negative, and IStorableData reads and writes it
        /// directly.
        /// </summary>
        private int _elementID = 0;

        #region Properties
        public System.Collections.Generic.List<string> UserSelectedLoadcaseCombinations = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> UserDefinedLoadcaseCombinations = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> RevitLoadCombinationBlackList = new System.Collections.Generic.List<string>();

        public BrareRio.Analysis.Column.FixationDegree DesignFixationDegreeAtTop { get; private set; }
        public BrareRio.Analysis.Column.FixationDegree DesignFixationDegreeAtBottom { get; private set; }
        public BrareRio.Analysis.Column.DesignProperties DesignProperties { get; private set; }
        public System.Collections.Generic.List<InternalForcesUserValue> UserDefinedForces = new System.Collections.Generic.List<InternalForcesUserValue>();
        public ReinforcementDesign ReinforcementDesign { get; private set; }
        public FireProtectionProof FireProtectionProof { get; private set; }
        public bool UseRevitDefinedLoadcaseCombinations = false;
        #endregion
        /// <summary>
        /// Leaves the five design objects null, unlike the named constructor.
        /// </summary>
        public ColumnDesignItem()
            : base(CommonConstants.InvalidName, DesignCategory.Column) { }
        public ColumnDesignItem(String name)
            : base(name, DesignCategory.Column)
        {
            IsExpanded = false;
            DesignFixationDegreeAtTop = new Column.FixationDegree();
            DesignFixationDegreeAtBottom = new Column.FixationDegree();
            DesignProperties = new Column.DesignProperties();
            ReinforcementDesign = new ReinforcementDesign();
            FireProtectionProof = new FireProtectionProof();
        }
        /// <summary>
        /// Stores the passed objects as given without copying them; Replicate passes fresh copies.
        /// </summary>
        public ColumnDesignItem(string name, DesignProperties designProperties, FixationDegree designFixationDegreeAtTop, FixationDegree designFixationDegreeAtBottom, ReinforcementDesign reinforcementDesign, FireProtectionProof fireProtectionProof) : base(name, DesignCategory.Column)
        {
            IsExpanded = false;
            DesignProperties = designProperties;
            DesignFixationDegreeAtTop = designFixationDegreeAtTop;
            DesignFixationDegreeAtBottom = designFixationDegreeAtBottom;
            ReinforcementDesign = reinforcementDesign;
            FireProtectionProof = fireProtectionProof;
        }

        override public DesignItemBase Replicate(string newname)
        {            
            // Each design part is deep-copied, and the string lists get new lists of copied
            // strings, so edits to the replica do not reach the source's lists.
            var retVal = new ColumnDesignItem(newname, DesignProperties.DeepCopy(), DesignFixationDegreeAtTop.DeepCopy(), DesignFixationDegreeAtBottom.DeepCopy(), ReinforcementDesign.DeepCopy(), FireProtectionProof.DeepCopy());
            retVal.CalculationOutputPath = string.Copy(CalculationOutputPath);
            if (UserSelectedLoadcaseCombinations.Count > 0) retVal.UserSelectedLoadcaseCombinations.AddRange(UserSelectedLoadcaseCombinations.Select(s => string.Copy(s)));
            if (UserDefinedLoadcaseCombinations.Count > 0) retVal.UserDefinedLoadcaseCombinations.AddRange(UserDefinedLoadcaseCombinations.Select(s => string.Copy(s)));
            retVal.UseRevitDefinedLoadcaseCombinations = UseRevitDefinedLoadcaseCombinations;
            retVal.RevitLoadCombinationBlackList.AddRange(RevitLoadCombinationBlackList.Select(s => string.Copy(s)));
            // Fills a new list with the source's items without calling a copy method on each item.
            retVal.UserDefinedForces.AddRange(UserDefinedForces);
            return retVal;
        }

        override public DesignItemBase New(string newname)
        {
            return new ColumnDesignItem(newname);
        }

        /// <summary>
        /// A positive id is negated, so 42 becomes -42. Zero or negative ids stay unchanged, so
        /// repeated calls do not flip the id back.
        /// </summary>
        override public void MarkForDelete()
        {
            if (_elementID > 0)
                _elementID = -_elementID;
        }
        
        /// <summary>
        /// Uses an exact, case-sensitive comparison; only a matching preset name is replaced.
        /// </summary>
        override public void ReplaceOutputPresetName(string currentname, string newname)
        {
            if (DesignProperties.OutputPresetName == currentname)
                DesignProperties.OutputPresetName = newname;
        }

        #region Storage
        public ColumnDesignItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                IsExpanded = false;                
                // Set only when the data carries no DataVersion entry.
                bool loadLegacy = false;
                System.Version dataVersion = new Version();
                try
                {
                    // GetValue throws SerializationException when the entry is absent, which
                    // routes the data into the legacy path.
                    string vString = (string)info.GetValue("DataVersion", typeof(string));
                    dataVersion = new Version(vString);
                }
                catch (SerializationException)
                {
                    // Legacy data passes every check up to the 2019.1 threshold, so reinforcement
                    // and fire entries are read. loadLegacy then stops it with an empty
                    // user-defined list and the Revit fields at their initializers.
                    dataVersion = _currentVersion;
                    loadLegacy = true;
                }
                // Data older than 2018 keeps no column fields, so defaults are set.
                if (dataVersion.CompareTo(new Version(2018, 0, 0, 0)) < 0)
                {
                    DesignFixationDegreeAtTop = new Column.FixationDegree();
                    DesignFixationDegreeAtBottom = new Column.FixationDegree();
                    DesignProperties = new Column.DesignProperties();
                    ReinforcementDesign = new ReinforcementDesign();
                    FireProtectionProof = new FireProtectionProof();
                    return;
                }
                DesignProperties = (DesignProperties)info.GetValue("DesignProperties", typeof(DesignProperties));
                DesignFixationDegreeAtTop = (FixationDegree)info.GetValue("DesignFixationDegreeAtTop", typeof(FixationDegree));
                DesignFixationDegreeAtBottom = (FixationDegree)info.GetValue("DesignFixationDegreeAtBottom", typeof(FixationDegree));
                UserSelectedLoadcaseCombinations = (System.Collections.Generic.List<string>)info.GetValue("LoadcaseCombinations", typeof(System.Collections.Generic.List<string>));                
                UserDefinedForces = (System.Collections.Generic.List<InternalForcesUserValue>)info.GetValue("UserDefinedForces", typeof(System.Collections.Generic.List<InternalForcesUserValue>));
                // Data at 2018.0.0.0 or 2018.0.0.1 has no reinforcement or fire entries, so new
                // objects are used.
                if (dataVersion.CompareTo(new Version(2018, 0, 0, 2)) < 0)
                {
                    ReinforcementDesign = new ReinforcementDesign();
                    FireProtectionProof = new FireProtectionProof();
                    return;
                }
                ReinforcementDesign = (ReinforcementDesign)info.GetValue("ReinforcementDesign", typeof(ReinforcementDesign));
                FireProtectionProof = (FireProtectionProof)info.GetValue("FireProtectionProof", typeof(FireProtectionProof));
                if (ReinforcementDesign == null || FireProtectionProof == null)
                {
                    Debug.rvt_assert(false, "Inconsitent Column Design Data!");
                }
                // For example, 2019.0.0.0 data is read through the fire proof, then gets an empty
                // user-defined combination list.
                if (dataVersion.CompareTo(new Version(2019, 1, 0, 0)) < 0 || loadLegacy)
                {
                    UserDefinedLoadcaseCombinations = new System.Collections.Generic.List<string>();
                    return;
                }
                UserDefinedLoadcaseCombinations = (System.Collections.Generic.List<string>)info.GetValue("UserLcCombinations", typeof(System.Collections.Generic.List<string>));
                // Data from 2019.1 up to before 2021 keeps the Revit flag false and the blacklist
                // as its empty initializer.
                if (dataVersion.CompareTo(new Version(2021, 0, 0, 0)) < 0)
                {
                    return;
                }                    
                UseRevitDefinedLoadcaseCombinations = info.GetBoolean("RevitLcCombinations");
                RevitLoadCombinationBlackList = (System.Collections.Generic.List<string>)info.GetValue("RevitLcBlacklist", typeof(System.Collections.Generic.List<string>));
            }
            catch (System.Exception e)
            {
                // Any failure leaves the fields read so far in place and the rest at their
                // initializers or null.
                Debug.rvt_assert(false, e.Message);
            }
        }

        /// <summary>
        /// Key names must match the constructor's reads; for instance,
        /// UserSelectedLoadcaseCombinations is stored under "LoadcaseCombinations". The full
        /// current field set is always written, so a reload takes the complete path.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DataVersion", _currentVersion.ToString());            
            info.AddValue("DesignProperties", DesignProperties, typeof(DesignProperties));
            info.AddValue("DesignFixationDegreeAtTop", DesignFixationDegreeAtTop, typeof(FixationDegree));
            info.AddValue("DesignFixationDegreeAtBottom", DesignFixationDegreeAtBottom, typeof(FixationDegree));
            info.AddValue("LoadcaseCombinations", UserSelectedLoadcaseCombinations, typeof(System.Collections.Generic.List<string>));
            info.AddValue("UserDefinedForces", UserDefinedForces, typeof(System.Collections.Generic.List<InternalForcesUserValue>));
            info.AddValue("ReinforcementDesign", ReinforcementDesign, typeof(ReinforcementDesign));
            info.AddValue("FireProtectionProof", FireProtectionProof, typeof(FireProtectionProof));
            info.AddValue("UserLcCombinations", UserDefinedLoadcaseCombinations, typeof(System.Collections.Generic.List<string>));
            info.AddValue("RevitLcCombinations", UseRevitDefinedLoadcaseCombinations);
            info.AddValue("RevitLcBlacklist", RevitLoadCombinationBlackList, typeof(System.Collections.Generic.List<string>));
        }
        #endregion
    }
}
