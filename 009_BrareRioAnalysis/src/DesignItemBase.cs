using System;
using System.Runtime.Serialization;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Linq;

using BrareRio.WPF;

namespace BrareRio.Analysis
{
    [Serializable]
    public sealed class DesignFollower : TreeViewItemBase
    {
        /// <summary>
        /// Backing field for Name; it starts empty so a parameterless instance never returns null
        /// before a name is set.
        /// </summary>
        private string _name = string.Empty;

        public override string Name
        {
            get => _name;
            // Raises a change notification only when the value differs, so assigning the current
            // name again does nothing.
            protected set
            {
                if (value == _name)
                    return;

                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public void SetNewName(string name)
        {
            Name = name;
        }
        /// <summary>
        /// Writes the backing field directly, so no change notification is raised and listeners
        /// bound to Name are not told of the new value.
        /// </summary>
        public void SetNewNameSilent(string name)
        {
            _name = name;
        }


        /// <summary>
        /// Orders followers by the backing field with a culture-sensitive string.Compare, where a
        /// null name sorts before any other.
        /// </summary>
        public sealed class NameComparer : IComparer<DesignFollower>
        {
            public int Compare(DesignFollower x, DesignFollower y)
            {
                return string.Compare(x._name, y._name);
            }
        }

        public string UniqueId = string.Empty;
        public int    ElementId = -1;

        /// <summary>
        /// Only this constructor fills in the identifiers; the parameterless one leaves UniqueId
        /// empty and ElementId at -1.
        /// </summary>
        public DesignFollower(string uniqueId, int elementId, string name)
        {
            _name = name;
            UniqueId = uniqueId;
            ElementId = elementId;
            IsExpanded = false;        
        }

        public DesignFollower() { }
    }

    public static class DesignCategoryString
    {
        public static string[] Of = {
                                        "CD_BROWSER_CAT_COLUMN_DESIGNS",
                                        "CD_BROWSER_CAT_BEAMS",
                                        "CD_BROWSER_CAT_FOUNDATION",
                                        "CD_BROWSER_CAT_SLABS",
                                        "CD_BROWSER_CAT_UNKNOWN",
                                    };
    }

    [Serializable]
    public abstract class DesignItemBase : TreeViewItemBase, ISerializable
    {
        public sealed class NameComparer : IComparer<DesignItemBase>
        {
            public int Compare(DesignItemBase x, DesignItemBase y)
            {
                return string.Compare(x._name, y._name);
            }
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only names, and gives each new design a fresh Guid as
        /// its Handle.
        /// </summary>
        public DesignItemBase(string name, DesignCategory category)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Name for design may not be empty!");

            Name               = name;
            Category           = category;            
            _handle            = Guid.NewGuid();
        }

        public abstract DesignItemBase Replicate(string newname);
        public abstract DesignItemBase New      (string newname);

        public abstract void MarkForDelete();
        public abstract void ReplaceOutputPresetName(string currentname, string newname);


        /// <summary>
        /// Reads back the entries that GetObjectData writes, so the key strings here and there must
        /// match. A missing entry raises a SerializationException that ends reading at that point,
        /// and any fields not yet read keep their prior values.
        /// </summary>
        public DesignItemBase(SerializationInfo info, StreamingContext context)
        {
            try
            {
                Category = (DesignCategory)info.GetValue("Category", typeof(DesignCategory));
                Name     = info.GetString("Name");

                // Only the followers' UniqueId values are stored, so each one comes back with
                // ElementId -1 and the placeholder name "..." until something fills them in again.
                var followers = (List<string>)info.GetValue("Followers", typeof(List<string>));

                followers.ForEach(i =>
                {
                    Followers.Add(new DesignFollower(i, -1, "..."));
                });

                ProjectFile = info.GetString("ProjectFile");

                // A null stored state falls back to NotCalculated.
                _calculationState = (DesignCalculationState)(info.GetValue("LastCalculationState", typeof(DesignCalculationState)) ?? DesignCalculationState.NotCalculated);
                
                string uuid = info.GetString("UUID");

                // An empty UUID string keeps the handle that was already set rather than building
                // a Guid from it.
                if (!string.IsNullOrEmpty(uuid))
                    _handle = new Guid(uuid);

                SourceDatabase = info.GetString("SourceCDB");
            }
            catch (SerializationException ) { }
            catch (Exception e) { Debug.rvt_assert(false, e.Message); }
        }

        /// <summary>
        /// The runtime calls this before the object's data is read in, so a design always has a
        /// calculation state and a handle even when the stored data lacks them.
        /// </summary>
        [OnDeserializing]
        void SetDefaults(StreamingContext sc)
        {
            _calculationState = DesignCalculationState.NotCalculated;
            _handle           = Guid.NewGuid();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Category",  Category, typeof(DesignCategory));
            info.AddValue("Name",      Name);

            // Followers are written as a plain list of their UniqueId strings, not as whole
            // objects.
            info.AddValue("Followers", Followers.Select(f => f.UniqueId).ToList(), typeof(List<string>));
            info.AddValue("ProjectFile", ProjectFile);
            info.AddValue("LastCalculationState", _calculationState, typeof(DesignCalculationState));
            info.AddValue("UUID", _handle.ToString());
            info.AddValue("SourceCDB", SourceDatabase);
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so frame 1 is the direct caller
        /// whose name is checked below.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ChangeName(string newname)
        {
            //Only allow name changes from UI!
            string caller = (new StackFrame(1, true)).GetMethod().Name;
            // Only a caller whose method name is exactly "Rename" passes; any other caller leaves
            // the name unchanged and gets false.
            bool   canDo  = !string.IsNullOrEmpty(caller) && caller == "Rename";

            Debug.rvt_assert(canDo, "Forbidden caller of function!");

            if (canDo)
            {
                Name = newname;
                // Clearing the project file makes the ProjectFile getter derive a fresh file name
                // from the new Name on its next read.
                ProjectFile = string.Empty;
            }

            return canDo;
        }

        private string _name = string.Empty;
        public  override string Name
        { 
            get => _name;
            protected set 
            {
                if (value == _name)
                    return;

                _name = value;      
                NotifyPropertyChanged("Name");
            }
        }

        private DesignCalculationState _calculationState;
        public  DesignCalculationState  CalculationState
        {
            get => _calculationState;
            set
            {
                if (value == _calculationState)
                    return;

                _calculationState = value;
                NotifyPropertyChanged("CalculationState");
            }
        }

        private string _sourceDatabase = string.Empty;
        public  string SourceDatabase
        {
            get => _sourceDatabase;
            set
            {
                if (value == _sourceDatabase)
                    return;

                _sourceDatabase = value;
                NotifyPropertyChanged("SourceDatabase");
            }
        }

        /// <summary>
        /// Marked NonSerialized and left out of GetObjectData, so this path is always empty after a
        /// design is read back.
        /// </summary>
        [NonSerialized] private string _calculationOutputPath = string.Empty;
        public          string  CalculationOutputPath
        {
            get => _calculationOutputPath;
            set
            {
                if (value == _calculationOutputPath)
                    return;

                _calculationOutputPath = value;
                NotifyPropertyChanged("CalculationOutputPath");
            }
        }
        
        private string _projectFileName = string.Empty;
        public  string ProjectFile
        {
            // The file name is built lazily from Category and Name the first time it is read while
            // empty. If building it throws, it stays empty, so the next read tries again.
            get
            {
                if (string.IsNullOrEmpty(_projectFileName))
                {
                    try
                    {
                        _projectFileName = AnalysisDesignUtil.CreateDesignFileName(Category, Name);
                    }
                    catch (Exception e)
                    {
                        Debug.rvt_assert(false, e.Message);
                        _projectFileName = string.Empty;
                    }
                }

                return _projectFileName;
            }
            set { _projectFileName = value;  }
        }

        protected Guid _handle;
        public Guid Handle
        {
            get => _handle;
        }

        /// <summary>
        /// Holds DesignCategory.Count until a constructor assigns the real category.
        /// </summary>
        public DesignCategory Category { get; private set; } = DesignCategory.Count;

        /// <summary>
        /// Followers are kept in name order, with "Name" given as the property the collection sorts
        /// on.
        /// </summary>
        public SortedObservableCollection<DesignFollower> Followers { get; } = new SortedObservableCollection<DesignFollower>(new DesignFollower.NameComparer()) { SortingCriterionProperty = "Name" };
    }

    public sealed class DesignTopic : TreeViewItemBase
    {
        /// <summary>
        /// Members are kept in name order through DesignItemBase.NameComparer.
        /// </summary>
        public SortedObservableCollection<DesignItemBase> Members { get; } = new SortedObservableCollection<DesignItemBase>(new DesignItemBase.NameComparer()) { SortingCriterionProperty = "Name" };

        public DesignTopic(DesignCategory category) { Category = category; }

        /// <summary>
        /// The category's integer value indexes DesignCategoryString.Of, and the resulting key is
        /// looked up in the localized resources. For example, a category with value 1 reads
        /// "CD_BROWSER_CAT_BEAMS". The name cannot be set.
        /// </summary>
        public override string Name
        {
            get => LocalResources.Instance.GetString(DesignCategoryString.Of[(int)Category]);
            protected set => throw new NotSupportedException();
        }

        public void DeleteDesignPos(DesignItemBase design)
        {
           
        }

        public DesignCategory Category { get; private set; }

        /// <summary>
        /// Sets HasNext to true on every member except the last, and does the same within each
        /// member's followers. With 3 members, the pre-incremented counter gives 1&lt;3 and 2&lt;3
        /// as true and 3&lt;3 as false. An empty collection sets nothing.
        /// </summary>
        public void RefreshItemsHasNext()
        {
            uint i = 0;
            uint maximum = (uint)Members.Count;

            foreach (DesignItemBase dpos in Members)
            {
                dpos.HasNext = (++i < maximum);
                uint j = 0;
                uint followermax = (uint)dpos.Followers.Count;

                dpos.Followers.ForEach(f => f.HasNext = ++j < followermax);
            }
        }        
    }
}
