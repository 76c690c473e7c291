/*
 * Keeps, for each open Revit document, an ordered list of design topics; each topic groups the
 * design items of one category, and each item tracks the model elements (followers) it applies to.
 * The singleton keys these lists by a document hash code, and CurrentDocumentHashCode picks the
 * list that DesignCabinet and the lookups and edits below act on. A value of 0 means no current
 * document, and those members then do nothing or return null or empty results. Add, Initialize,
 * Rename and the Remove overloads edit the list, keep the HasNext flags in step, and several of
 * them raise RaiseDesignChangedEvent with the affected element UniqueIds. Task-state events from
 * AnalysisTaskManager update an item's calculation state in whichever document holds it.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BrareRio.Analysis
{
    /// <summary>
    /// The constructor is private, so Instance is the only way to get an object of this class.
    /// </summary>
    public sealed class AnalysisDesignManager
    {
        private static AnalysisDesignManager _instance;
        /// <summary>
        /// The object is created on the first read of Instance, and that first read also subscribes
        /// it to AnalysisTaskManager's task-state event through the constructor.
        /// </summary>
        public static AnalysisDesignManager Instance => _instance ?? (_instance = new AnalysisDesignManager());

        /// <summary>
        /// Holds one topic collection per document hash code. The CurrentDocumentHashCode setter
        /// creates entries, and ReleaseDocument or RenameDocument drops them.
        /// </summary>
        private Dictionary<int, ObservableCollection<DesignTopic>> _designCabinetRepository =
            new Dictionary<int, ObservableCollection<DesignTopic>>();

        /// <summary>
        /// 0 stands for no current document. ReleaseDocument and RenameDocument reset it to 0 when
        /// they drop the current entry, so callers must set CurrentDocumentHashCode again before
        /// editing.
        /// </summary>
        private int _currentDocumentHashCode;
        public int CurrentDocumentHashCode
        {
            get => _currentDocumentHashCode;
            set
            {
                // Registers an empty collection the first time a hash is set, so DesignCabinet's
                // indexer lookup finds the key for the nonzero current value.
                if (!_designCabinetRepository.ContainsKey(value))
                {
                    _designCabinetRepository.Add(value, new ObservableCollection<DesignTopic>());
                }

                _currentDocumentHashCode = value;
            }
        }

        public string DesignItemSerializeID => "AnalysisDesignItems";

        /// <summary>
        /// Returns null while no document is current. Callers in this class test for null before
        /// they use it.
        /// </summary>
        public ObservableCollection<DesignTopic> DesignCabinet =>
            _currentDocumentHashCode != 0 ? _designCabinetRepository[_currentDocumentHashCode] : null;

        public event EventHandler<AnalysisDesignChangedArgs> RaiseDesignChangedEvent;

        void OnRaiseDesignChangedEvent(AnalysisDesignChangedArgs args)
        {
            // Copies the delegate to a local, so a handler removed between the null test and the
            // call cannot lead to invoking null.
            EventHandler<AnalysisDesignChangedArgs> handler = RaiseDesignChangedEvent;
            handler?.Invoke(this, args);
        }

        /// <summary>
        /// Holds items that were dropped because they lost their last follower, in Add&lt;T&gt; and
        /// in two of the Remove overloads. It is shared by all documents and is emptied only by
        /// EmptyDesignGarbageCan.
        /// </summary>
        private List<DesignItemBase> DesignGarbageCan = new List<DesignItemBase>();

        AnalysisDesignManager()
        {
            // Task-state changes feed OnAnyTaskStateChanged, which finds the item by its handle
            // and updates its CalculationState.
            AnalysisTaskManager.Instance.OnAnyTaskStateChanged += OnAnyTaskStateChanged;
        }

        public bool IsDocumentManaged(int docHashCode)
        {
            return _designCabinetRepository.ContainsKey(docHashCode);
        }

        /// <summary>
        /// Clearing first raises the observable collection's reset notification before the entry is
        /// dropped. Resetting the current hash afterwards makes DesignCabinet return null instead
        /// of indexing a key that no longer exists.
        /// </summary>
        public void ReleaseDocument(int docHashCode)
        {
            if (_designCabinetRepository.ContainsKey(docHashCode))
            {
                _designCabinetRepository[docHashCode].Clear();
                _designCabinetRepository.Remove(docHashCode);
            }

            if (_currentDocumentHashCode == docHashCode)
            {
                _currentDocumentHashCode = 0;
            }
        }

        /// <summary>
        /// Moves a document's topics to a new hash. The moved items lose their ProjectFile, and the
        /// current document is reset when it was the old hash.
        /// </summary>
        public void RenameDocument(int oldDocHashCode, int newDocHashCode)
        {
            if (_designCabinetRepository.ContainsKey(oldDocHashCode))
            {
                if (!_designCabinetRepository.ContainsKey(newDocHashCode))
                {
                    _designCabinetRepository.Add(newDocHashCode,
                        _designCabinetRepository[oldDocHashCode]);
                    foreach (DesignTopic topic in _designCabinetRepository[newDocHashCode])
                    {
                        foreach (DesignItemBase design in topic.Members)
                        {
                            // Blanking the file lets SetDesignItemFilenameIfEmpty assign a file
                            // name again later.
                            design.ProjectFile = string.Empty;
                        }
                    }
                }

                // The old key is dropped even when the new key already existed; in that case the
                // old topics are discarded and the collection under the new key stays as it was.
                _designCabinetRepository.Remove(oldDocHashCode);
            }

            if (_currentDocumentHashCode == oldDocHashCode)
            {
                _currentDocumentHashCode = 0;
            }
        }

        public void RefreshItemsHasNext()
        {
            if (DesignCabinet != null)
            {
                // Every topic but the last gets HasNext true: with 3 topics the flags are true,
                // true, false. Each topic then sets the flags on its own members.
                for (int i = 0, iCount = DesignCabinet.Count; i < iCount; i++)
                {
                    DesignCabinet[i].HasNext = i + 1 < iCount;
                    DesignCabinet[i].RefreshItemsHasNext();
                }
            }
        }

        /// <summary>
        /// Sets the file only on the first item with that name, and only if its ProjectFile is
        /// empty. Blank arguments or no current document do nothing.
        /// </summary>
        public void SetDesignItemFilenameIfEmpty(string designname, string filename)
        {
            if (DesignCabinet == null) return;
            if (string.IsNullOrWhiteSpace(designname) || string.IsNullOrWhiteSpace(filename)) return;
            foreach (DesignTopic topic in DesignCabinet)
            {
                DesignItemBase item =
                    topic.Members.FirstOrDefault(i => { return i.Name == designname; });
                if (item != null)
                {
                    if (!string.IsNullOrEmpty(item.ProjectFile))
                    {
                        // An item that already has a file ends the whole search, so items with the
                        // same name in later topics are not checked.
                        break;
                    }

                    item.ProjectFile = filename;
                    return;
                }
            }
        }

        public void SelectDesignItem(string designname)
        {
            if (DesignCabinet == null) return;
            // Topics are always deselected. Properties are written only when their value has to
            // change.
            foreach (DesignTopic topic in DesignCabinet)
            {
                if (topic.IsSelected)
                {
                    topic.IsSelected = false;
                }

                // Every item named designname, in any topic, ends up selected, and every other
                // item ends up deselected.
                foreach (DesignItemBase design in topic.Members)
                {
                    if (design.Name == designname)
                    {
                        if (!design.IsSelected)
                        {
                            design.IsSelected = true;
                        }
                    }
                    else
                    {
                        if (design.IsSelected)
                        {
                            design.IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first follower with this Revit element id in the current document and selects
        /// it, or selects its owning item when that item is collapsed. If no follower matches, all
        /// selection is cleared.
        /// </summary>
        public void SelectDesignFollower(int elementId)
        {
            if (DesignCabinet == null) return;
            DesignTopic topic = null;
            DesignItemBase item = null;
            DesignFollower follower = null;
            foreach (DesignTopic dc in DesignCabinet)
            {
                foreach (DesignItemBase m in dc.Members)
                {
                    // The result of FirstOrDefault is cast to DesignFollower, and a null result
                    // passes through the cast unchanged.
                    DesignFollower flrFnd = (DesignFollower)m.Followers.FirstOrDefault(f => { return f.ElementId == elementId; });
                    if (flrFnd != null)
                    {
                        topic = dc;
                        item = m;
                        follower = flrFnd;
                        break;
                    }
                }

                // The inner break only leaves the member loop, so this test stops the topic loop
                // as well.
                if (topic != null) break;
            }

            if (topic == null)
            {
                ResetSelected();
            }
            else
            {
                // A follower that is already selected leaves the selection untouched.
                if (follower.IsSelected) return;
                if (item.IsExpanded)
                {
                    follower.IsSelected = true;
                }
                else
                {
                    item.IsSelected = true;
                }
            }
        }

        public void ResetSelected()
        {
            if (DesignCabinet != null)
            {
                foreach (DesignTopic topic in DesignCabinet)
                {
                    if (topic.IsSelected)
                    {
                        topic.IsSelected = false;
                    }

                    foreach (DesignItemBase design in topic.Members)
                    {
                        if (design.IsSelected)
                        {
                            design.IsSelected = false;
                        }
                    }
                }
            }
        }

        public List<DesignItemBase> GetDesignItems()
        {
            // Returns a new list in topic order and then member order, holding the same item
            // objects the topics hold.
            List<DesignItemBase> items = new List<DesignItemBase>();
            if (DesignCabinet != null)
            {
                foreach (DesignTopic topic in DesignCabinet)
                {
                    items.AddRange(topic.Members);
                }
            }

            return items;
        }

        /// <summary>
        /// Returns the members of the topic whose category matches T. It is empty when no document
        /// is current, no topic matches, or the topic's first member is not a T.
        /// </summary>
        public List<T> GetTypedDesignItems<T>() where T : DesignItemBase, new()
        {
            List<T> items = new List<T>();
            if (DesignCabinet != null)
            {
                // A throwaway T is made only to read the category that T reports.
                T proxy = new T();
                DesignTopic topic =
                    DesignCabinet.FirstOrDefault(t => { return t.Category == proxy.Category; });
                if (topic != null && topic.Members.Count > 0 && topic.Members[0] is T)
                {
                    items.AddRange(topic.Members.Cast<T>());
                }
            }

            return items;
        }

        /// <summary>
        /// Looks up an item by its Guid handle, first in the current document and then in every
        /// other managed document, so task events still reach items of documents that are not
        /// current.
        /// </summary>
        DesignItemBase GetDesignItem(Guid handle)
        {
            DesignItemBase item = null;
            if (DesignCabinet != null)
            {
                foreach (DesignTopic topic in DesignCabinet)
                {
                    item = topic.Members.FirstOrDefault(i => { return i.Handle == handle; });
                    if (item != null)
                    {
                        break;
                    }
                }
            }

            if (item == null)
            {
                foreach (ObservableCollection<DesignTopic> cabinet in _designCabinetRepository.Values)
                {
                    // The reference comparison skips the collection already searched. When no
                    // document is current, DesignCabinet is null and every collection gets
                    // searched.
                    if (cabinet != DesignCabinet && item == null)
                    {
                        foreach (DesignTopic topic in cabinet)
                        {
                            item = topic.Members.FirstOrDefault(i =>
                            {
                                return i.Handle == handle;
                            });
                            if (item != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return item;
        }

        public SortedSet<string> GetCategoryNames()
        {
            // Returns the topic Names deduplicated and in the sorted order of the SortedSet's
            // default string comparer.
            SortedSet<string> cats = new SortedSet<string>();
            if (DesignCabinet != null)
            {
                foreach (var topic in DesignCabinet)
                {
                    if (!cats.Contains(topic.Name))
                    {
                        cats.Add(topic.Name);
                    }
                }
            }

            return cats;
        }

        /// <summary>
        /// Returns the garbage items that are of type T, across all documents.
        /// </summary>
        public List<T> GetTypedGarbageDesignItems<T>() where T : DesignItemBase
        {
            return DesignGarbageCan.Where(d => d is T).Select(d => d as T).ToList();
        }

        /// <summary>
        /// True both when no document is current and when the current document has no topics.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (DesignCabinet == null)
                    return true;
                return DesignCabinet.Count == 0;
            }
        }

        /// <summary>
        /// Empties followers, then members, then topics of the current document only. No change
        /// event is raised and nothing goes to the garbage can.
        /// </summary>
        public void Clear()
        {
            if (DesignCabinet != null)
            {
                foreach (var topic in DesignCabinet)
                {
                    foreach (var item in topic.Members)
                    {
                        item.Followers.Clear();
                    }

                    topic.Members.Clear();
                }

                DesignCabinet.Clear();
            }
        }

        /// <summary>
        /// Adds an item to its category's topic, creating and inserting that topic if needed. It
        /// returns false only when no document is current.
        /// </summary>
        public bool Add(DesignItemBase design)
        {
            bool result = false;
            if (_currentDocumentHashCode != 0)
            {
                if (DesignCabinet != null)
                {
                    // find design topic
                    DesignTopic dt =
                        DesignCabinet.FirstOrDefault(t => { return t.Category == design.Category; });
                    if (dt != null)
                    {
                        // no name check -> we just refresh on double naming
                        dt.Members.Add(design);
                        result = true;
                        dt.RefreshItemsHasNext();
                    }

                    if (!result)
                    {
                        DesignTopic newTopic = new DesignTopic(design.Category);
                        newTopic.Members.Add(design);
                        // The new topic goes before the first topic with a higher category value.
                        // Example: categories 1, 3, 5 and a new category 4 stop the loop at i = 2,
                        // giving 1, 3, 4, 5.
                        int i = 0;
                        foreach (DesignTopic topic in DesignCabinet)
                        {
                            if ((int)topic.Category > (int)design.Category)
                            {
                                break;
                            }

                            i++;
                        }

                        DesignCabinet.Insert(i, newTopic);

                        // Only the new topic has changed, but the HasNext flags of all topics are
                        // refreshed, so the one that was last before stops reporting itself as
                        // last.
                        RefreshItemsHasNext();
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces the current document's content with the given items, grouped into one topic per
        /// category. Nothing is built when the list is empty or no document is current.
        /// </summary>
        public void Initialize(List<DesignItemBase> design_items)
        {
            Clear();
            if (design_items.Count > 0 && DesignCabinet != null)
            {
                Dictionary<DesignCategory, List<DesignItemBase>> design_map =
                    new Dictionary<DesignCategory, List<DesignItemBase>>();
                foreach (DesignItemBase design in design_items)
                {
                    if (!design_map.ContainsKey(design.Category))
                    {
                        design_map.Add(design.Category, new List<DesignItemBase>());
                    }

                    design_map[design.Category].Add(design);
                }

                // Topics are appended in the dictionary's enumeration order, not sorted by
                // category the way Add inserts them.
                foreach (KeyValuePair<DesignCategory, List<DesignItemBase>> item in design_map)
                {
                    DesignTopic dt = new DesignTopic(item.Key);
                    // All flags are set to true first, then the last member of each topic and the
                    // last topic are set to false, which gives the same result as
                    // RefreshItemsHasNext.
                    dt.HasNext = true;
                    DesignCabinet.Add(dt);
                    foreach (DesignItemBase design in item.Value)
                    {
                        design.HasNext = true;
                        dt.Members.Add(design);
                    }

                    dt.Members.Last().HasNext = false;
                }

                DesignCabinet.Last().HasNext = false;
            }
        }

        /// <summary>
        /// Attaches the followers to the item named designName in T's category, creating that item
        /// (and its topic) when it does not exist. It returns false for a blank name, no cabinet,
        /// or no current document.
        /// </summary>
        public bool Add<T>(string designName, List<DesignFollower> followers, bool passRemove = false)
            where T : DesignItemBase, new()
        {
            if (string.IsNullOrWhiteSpace(designName))
                return false;
            if (DesignCabinet == null)
                return false;
            // A throwaway T supplies the target category.
            DesignCategory designCategory = new T().Category;
            DesignItemBase designReplicant = null;
            // remove from incorrect categories, incorrect kind and from multiple objects per DesignItem
            if (!passRemove)
            {
                // Unless passRemove is set, each follower is first taken out of any other item
                // that holds it, so it ends up in the target item only. With passRemove a follower
                // can stay attached to several items.
                foreach (DesignFollower follower in followers)
                {
                    bool bRemoved = false;
                    foreach (DesignTopic design_topic in DesignCabinet)
                    {
                        DesignItemBase bin = null;
                        foreach (DesignItemBase point in design_topic.Members)
                        {
                            // Any item that differs from the target in name or in category counts
                            // as "other".
                            if (point.Name != designName || point.Category != designCategory)
                            {
                                DesignFollower match =
                                    point.Followers.FirstOrDefault(f => { return f.UniqueId == follower.UniqueId; });
                                // The first item a follower is taken from becomes the template for
                                // a newly created target; see Replicate below.
                                if (match != null && ((bRemoved = point.Followers.Remove(match))))
                                {
                                    if (designReplicant == null)
                                    {
                                        designReplicant = point;
                                    }

                                    // An item left without followers is dropped into the garbage
                                    // can. One that keeps some followers but was Calculated
                                    // becomes CalculationOutOfDate.
                                    if (point.Followers.Count == 0)
                                        bin = point;
                                    else
                                    {
                                        if (point.CalculationState == DesignCalculationState.Calculated)
                                        {
                                            point.CalculationState = DesignCalculationState.CalculationOutOfDate;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When the target already holds this follower, the flag is set
                                // only to stop the search for it.
                                bRemoved = point.Followers.FirstOrDefault(f => { return f.UniqueId == follower.UniqueId; }) !=
                                           null;
                            }

                            // The search stops at the first hit per follower, so a follower held
                            // by several other items is removed from only one of them.
                            if (bRemoved)
                                break;
                        }

                        if (bin != null)
                        {
                            DesignGarbageCan.Add(bin);
                            design_topic.Members.Remove(bin);
                            design_topic.RefreshItemsHasNext();
                        }

                        if (bRemoved)
                            break;
                    }
                }
            }

            bool res = false;
            // Attaching happens only while a document is current, even though the removal pass
            // above already ran.
            if (_currentDocumentHashCode != 0)
            {
                DesignTopic designTopic =
                    DesignCabinet.FirstOrDefault(t => { return t.Category == designCategory; });
                if (designTopic != null)
                {
                    var designMatch = designTopic.Members.FirstOrDefault(d => { return d.Name == designName; });
                    if (designMatch != null)
                    {
                        // Adds only followers the item's list does not already contain, and marks
                        // a Calculated item out of date.
                        followers.ForEach(f =>
                        {
                            if (!designMatch.Followers.Contains(f))
                            {
                                designMatch.Followers.Add(f);
                            }
                        });
                        if (designMatch.CalculationState == DesignCalculationState.Calculated)
                        {
                            designMatch.CalculationState = DesignCalculationState.CalculationOutOfDate;
                        }
                        designTopic.RefreshItemsHasNext();
                        res = true;
                    }

                    if (!res)
                    {
                        // The new item is built by Replicate from the template item when that item
                        // is of the same category; otherwise it comes from T's New.
                        DesignItemBase design = designReplicant != null && designCategory == designReplicant.Category
                            ? designReplicant.Replicate(designName)
                            : new T().New(designName);
                        // The follower list is cleared before the new followers are added, so any
                        // followers the new item already had are replaced.
                        design.Followers.Clear();
                        design.Followers.AddRange(followers);
                        design.CalculationState = DesignCalculationState.NotCalculated;
                        designTopic.Members.Add(design);
                        designTopic.RefreshItemsHasNext();
                        res = true;
                    }
                }

                // No topic exists for this category, so the new item goes through
                // Add(DesignItemBase), which creates the topic in category order.
                if (!res)
                {
                    DesignItemBase design = designReplicant != null && designCategory == designReplicant.Category
                        ? designReplicant.Replicate(designName)
                        : new T().New(designName);
                    design.Followers.AddRange(followers);
                    design.CalculationState = DesignCalculationState.NotCalculated;
                    res = Add(design);
                }
            }

            return res;
        }

        public DesignTopic Get(DesignCategory designCategory)
        {
            var cabinet = DesignCabinet;
            if (cabinet == null)
                return null;
            // Returns the first topic with that category, or null when there is none or no
            // document is current.
            return cabinet.FirstOrDefault(c => c.Category == designCategory);
        }

        public DesignItemBase Get(DesignCategory designCategory, string designName)
        {
            try
            {
                if (DesignCabinet != null && DesignCabinet.Count > 0)
                {
                    // First throws when no topic matches. The catch below turns that into a null
                    // return, as it does for any other failure.
                    DesignTopic dt = DesignCabinet.First(c => c.Category == designCategory);
                    if (dt != null && dt.Members.Count > 0)
                    {
                        return dt.Members.FirstOrDefault(d => d.Name == designName);
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first follower with this element id in the current document, or null.
        /// </summary>
        public DesignFollower FindFollower(int elementId)
        {
            if (DesignCabinet == null) return null;
            DesignFollower result = null;
            foreach (DesignTopic topic in DesignCabinet)
            {
                foreach (DesignItemBase item in topic.Members)
                {
                    result = item.Followers.FirstOrDefault(f => f.ElementId == elementId);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Rename(DesignItemBase design, string newname)
        {
            try
            {
                if (_currentDocumentHashCode != 0)
                {
                    if (DesignCabinet != null && DesignCabinet.Count > 0)
                    {
                        DesignTopic dt =
                            DesignCabinet.FirstOrDefault(c => { return c.Category == design.Category; });
                        if (dt != null && dt.Members.Count > 0)
                        {
                            int idx = dt.Members.IndexOf(design);
                            if (idx > -1)
                            {
                                // The old name is captured before ChangeName so that it can be
                                // sent in the event arguments.
                                string oldName = string.Copy(design.Name);
                                if (!design.ChangeName(newname))
                                    throw new ArgumentException("Can not change analysis design name!");
                                RefreshItemsHasNext();
                                AnalysisDesignChangedArgs args =
                                    new AnalysisDesignChangedArgs(AnalysisDesignChangedReason.DesignRenamed);
                                args.Design = design;
                                args.Elements = design.Followers.Select(id => { return id.UniqueId; }).ToList();
                                args.arg = new Tuple<string, string>(oldName, string.Copy(newname));
                                OnRaiseDesignChangedEvent(args);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure inside the rename ends here; nothing is passed on to the caller.
                Debug.rvt_assert(false);
            }
        }

        /// <summary>
        /// Removes one item from the current document and raises DesignRemoved with the UniqueIds
        /// of its former followers. The item does not go to the garbage can.
        /// </summary>
        public void Remove(DesignItemBase design)
        {
            if (_currentDocumentHashCode == 0)
                return;
            if (DesignCabinet == null)
                return;
            DesignTopic designTopic =
                DesignCabinet.FirstOrDefault(dt => { return dt.Category == design.Category; });
            if (designTopic != null)
            {
                int idx = designTopic.Members.IndexOf(design);
                if (idx > -1)
                {
                    AnalysisDesignChangedArgs args =
                        new AnalysisDesignChangedArgs(AnalysisDesignChangedReason.DesignRemoved);
                    args.Design = design;
                    // keep elements for updating
                    args.Elements = design.Followers.Select(id => { return id.UniqueId; }).ToList();
                    // remove
                    design.Followers.Clear();
                    designTopic.Members.RemoveAt(idx);
                    // A topic whose last member is removed is removed as well.
                    if (designTopic.Members.Count == 0)
                    {
                        DesignCabinet.Remove(designTopic);
                    }

                    RefreshItemsHasNext();
                    OnRaiseDesignChangedEvent(args);
                }
            }
        }

        /// <summary>
        /// Removes the current document's topic of the same category as the argument, which need
        /// not be the same topic object. The event carries the followers' UniqueIds and, in arg,
        /// the list of removed items.
        /// </summary>
        public void Remove(DesignTopic design_topic)
        {
            if (_currentDocumentHashCode != 0)
            {
                if (DesignCabinet != null)
                {
                    DesignTopic designTopic =
                        DesignCabinet.FirstOrDefault(dt => { return dt.Category == design_topic.Category; });
                    if (designTopic != null)
                    {
                        AnalysisDesignChangedArgs args =
                            new AnalysisDesignChangedArgs(AnalysisDesignChangedReason.DesignRemoved);
                        List<DesignItemBase> removed_items = new List<DesignItemBase>();
                        foreach (DesignItemBase design in designTopic.Members)
                        {
                            args.Elements.AddRange(design.Followers.Select(id => { return id.UniqueId; }));
                            design.Followers.Clear();
                            removed_items.Add(design);
                        }

                        args.arg = removed_items;
                        DesignCabinet.Remove(designTopic);
                        OnRaiseDesignChangedEvent(args);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the given followers, matched by UniqueId, off every item in the current document.
        /// It returns the items left without followers after moving them to the garbage can. No
        /// event is raised.
        /// </summary>
        public List<DesignItemBase> Remove(List<DesignFollower> followers)
        {
            // The bin list is reused for each topic and cleared at the start of each one.
            List<DesignItemBase> bin = new List<DesignItemBase>(20);
            List<DesignItemBase> dropped = new List<DesignItemBase>();
            if (DesignCabinet != null)
            {
                foreach (DesignTopic dt in DesignCabinet)
                {
                    bin.Clear();
                    foreach (DesignItemBase item in dt.Members)
                    {
                        bool lost = false;
                        foreach (DesignFollower follower in followers)
                        {
                            DesignFollower match =
                                item.Followers.FirstOrDefault(f => { return f.UniqueId == follower.UniqueId; });
                            if (match != null)
                            {
                                lost |= item.Followers.Remove(match);
                            }
                        }

                        // An item that already had no followers is dropped too, even if none were
                        // removed from it.
                        if (item.Followers.Count == 0)
                        {
                            bin.Add(item);
                        }
                        else
                        {
                            // Only items that actually lost a follower are marked out of date.
                            if (lost && item.CalculationState == DesignCalculationState.Calculated)
                            {
                                item.CalculationState = DesignCalculationState.CalculationOutOfDate;
                            }
                        }
                    }

                    DesignGarbageCan.AddRange(bin);
                    dropped.AddRange(bin);
                    bin.ForEach(d => { dt.Members.Remove(d); });
                    dt.RefreshItemsHasNext();
                }
            }

            return dropped;
        }

        /// <summary>
        /// Removes each UniqueId from the first item holding it in the topic of the given category.
        /// It returns false if a UniqueId is not found there, or if no document is current.
        /// </summary>
        public bool Remove(DesignCategory designCategory, List<string> elemUUIDs)
        {
            if (_currentDocumentHashCode == 0 || DesignCabinet == null)
                return false;
            bool result = true;
            foreach (DesignTopic topic in DesignCabinet)
            {
                if (topic.Category == designCategory)
                {
                    foreach (string elemUUID in elemUUIDs)
                    {
                        bool bRemoved = false;
                        DesignItemBase bin = null;
                        // Example: for ids [a, b] where only a is found, a is still removed and
                        // the call returns false.
                        foreach (DesignItemBase design in topic.Members)
                        {
                            DesignFollower match =
                                design.Followers.FirstOrDefault(f => { return f.UniqueId == elemUUID; });
                            if (match != null && ((bRemoved = design.Followers.Remove(match))))
                            {
                                if (design.Followers.Count == 0)
                                {
                                    bin = design;
                                }

                                break;
                            }
                        }

                        if (bin != null)
                        {
                            DesignGarbageCan.Add(bin);
                            topic.Members.Remove(bin);
                            topic.RefreshItemsHasNext();
                        }

                        // The result stays true when no topic has this category, because this flag
                        // is only cleared inside a matching topic.
                        if (!bRemoved)
                        {
                            result = false;
                        }
                    }

                    // Only the first topic with the category is processed.
                    break;
                }
            }

            return result;
        }

        public void Select(DesignItemBase design)
        {
            // The event is raised only for a current document and an item with at least one
            // follower.
            if (_currentDocumentHashCode != 0)
            {
                if (design.Followers.Count > 0)
                {
                    AnalysisDesignChangedArgs args =
                        new AnalysisDesignChangedArgs(AnalysisDesignChangedReason.DesignSelected);
                    args.Design = design;
                    args.Elements.AddRange(design.Followers.Select(id => { return id.UniqueId; }));
                    OnRaiseDesignChangedEvent(args);
                }
            }
        }

        public void Select(DesignFollower item)
        {
            // Raises a selection for a single element with no design attached, whether or not a
            // document is current.
            AnalysisDesignChangedArgs args =
                new AnalysisDesignChangedArgs(AnalysisDesignChangedReason.DesignSelected);
            args.Design = null;
            args.Elements.Add(item.UniqueId);
            OnRaiseDesignChangedEvent(args);
        }

        public void EmptyDesignGarbageCan()
        {
            DesignGarbageCan.Clear();
        }

        /// <summary>
        /// Events from senders that are not an AnalysisTaskManager, or with a blank Client, are
        /// ignored. Client is parsed as the item's Guid handle.
        /// </summary>
        void OnAnyTaskStateChanged(object sender, AnalysisTaskStateChangedArgs e)
        {
            if (!(sender is AnalysisTaskManager))
                return;
            if (string.IsNullOrWhiteSpace(e.Client))
                return;
            // new Guid throws a FormatException when Client is not a valid Guid string.
            DesignItemBase item = GetDesignItem(new Guid(e.Client));
            if (item == null)
            {
                Debug.rvt_assert(false, "AnalysisDesignManger could not found DesignItem by handle");
                return;
            }

            // Working resets the state to NotCalculated, and a finish with warnings counts the
            // same as a finish with errors. Any other task state leaves the item's state
            // unchanged.
            switch (e.TaskState)
            {
                case AnalysisTaskState.ANALYSIS_TASK_WORKING:
                    item.CalculationState = DesignCalculationState.NotCalculated;
                    break;
                case AnalysisTaskState.ANALYSIS_TASK_FINISHED:
                    item.CalculationState = DesignCalculationState.Calculated;
                    break;
                case AnalysisTaskState.ANALYSIS_TASK_FINISHED_WITH_WARNINGS:
                case AnalysisTaskState.ANALYSIS_TASK_FINISHED_WITH_ERRORS:
                    item.CalculationState = DesignCalculationState.CalculationErrors;
                    break;

                default:
                    break;
            }
        }
    }
}
