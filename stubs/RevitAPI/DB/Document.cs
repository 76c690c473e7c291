// Stand-in for the Revit API (Autodesk.Revit.DB.Document): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A model held in memory: its elements by id.</summary>
    public class Document
    {
        private readonly Dictionary<int, Element> _elements = new Dictionary<int, Element>();
        private int _nextId = 1;

        public string Title { get; set; } = "";

        public bool IsValidObject { get; internal set; } = true;

        public Element GetElement(ElementId id)
        {
            if (id is null)
                return null;
            return _elements.TryGetValue(id.IntegerValue, out Element element) ? element : null;
        }

        /// <summary>Image export of views: the stand-in renders nothing, so no file is written.</summary>
        public void ExportImage(ImageExportOptions options)
        {
        }

        /// <summary>The stand-in's way to put an element into the model: it gets the next free id.</summary>
        public ElementId AddElement(Element element)
        {
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            element.UniqueId = Guid.NewGuid().ToString() + "-" + element.Id.IntegerValue.ToString("x8");
            _elements.Add(element.Id.IntegerValue, element);
            int addedId = element.Id.IntegerValue;
            RecordUndo(() => _elements.Remove(addedId), element.Id, true);
            return element.Id;
        }

        // Transactions, undo and the other document services used by the add-ins.

        private readonly List<(Action Undo, ElementId Changed, bool Added)> _undoLog = new List<(Action Undo, ElementId Changed, bool Added)>();

        internal int OpenTransactions { get; set; }

        internal int OpenGroups { get; set; }

        /// <summary>True while a transaction is open.</summary>
        public bool IsModifiable => OpenTransactions > 0;

        public bool IsReadOnly { get; set; }

        public bool IsFamilyDocument { get; set; }

        public bool IsWorkshared { get; set; }

        public bool IsLinked { get; set; }

        /// <summary>Empty until the model has been saved or opened from a file.</summary>
        public string PathName { get; set; } = "";

        public Autodesk.Revit.ApplicationServices.Application Application { get; set; }

        public View ActiveView { get; set; }

        private Units _units;

        /// <summary>The display units; lengths default to millimetres.</summary>
        public Units GetUnits() => _units ?? (_units = new Units(UnitSystem.Metric));

        public void SetUnits(Units units) => _units = units;

        public IEnumerable<Element> Elements => _elements.Values;

        /// <summary>The phases of the project in the order they were added.</summary>
        public PhaseArray Phases => new PhaseArray(_elements.Values.OfType<Phase>().OrderBy(p => p.Id.IntegerValue));

        /// <summary>Metric unless the document's lengths are shown in feet.</summary>
        public DisplayUnit DisplayUnitSystem => GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId() == UnitTypeId.Feet ? DisplayUnit.IMPERIAL : DisplayUnit.METRIC;

        internal int UndoMark => _undoLog.Count;

        /// <summary>Changes made while a transaction is open can be rolled back.</summary>
        internal void RecordUndo(Action undo, ElementId changed = null, bool added = false)
        {
            if (IsModifiable)
                _undoLog.Add((undo, changed, added));
        }

        /// <summary>Raises DocumentChanged with the elements added, changed and deleted since the mark.</summary>
        internal void RaiseDocumentChanged(int mark, string transactionName)
        {
            var changes = _undoLog.Skip(mark).Where(c => c.Changed != null).ToList();
            var added = changes.Where(c => c.Added).Select(c => c.Changed).Distinct().ToList();
            var touched = changes.Select(c => c.Changed).Distinct().Except(added).ToList();
            Application?.ControlledApplication?.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(this, UndoOperation.TransactionCommitted, new List<string> { transactionName },
                added.Where(id => GetElement(id) != null).ToList(), touched.Where(id => GetElement(id) != null).ToList(), touched.Where(id => GetElement(id) == null).ToList()));
        }

        internal void UndoTo(int mark)
        {
            for (int i = _undoLog.Count - 1; i >= mark; i--)
            {
                _undoLog[i].Undo();
                _undoLog.RemoveAt(i);
            }
        }

        internal void CheckModifiable()
        {
            if (!IsModifiable)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("The document can only be changed inside a transaction.");
        }

        public Element GetElement(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId))
                return null;
            return _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
        }

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            return Delete(new List<ElementId> { elementId });
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            CheckModifiable();
            var deleted = new List<ElementId>();
            foreach (ElementId id in elementIds)
            {
                if (id is null || !_elements.TryGetValue(id.IntegerValue, out Element element))
                    continue;
                _elements.Remove(id.IntegerValue);
                RecordUndo(() => _elements[element.Id.IntegerValue] = element, id);
                deleted.Add(id);
            }
            return deleted;
        }

        public void Regenerate()
        {
        }

        private readonly List<FailureMessage> _postedFailures = new List<FailureMessage>();

        /// <summary>The failures posted in transactions, as the failure processing would see them.</summary>
        public IList<FailureMessage> PostedFailures => _postedFailures.AsReadOnly();

        public void PostFailure(FailureMessage message)
        {
            CheckModifiable();
            _postedFailures.Add(message);
            RecordUndo(() => _postedFailures.Remove(message));
        }

        private BindingMap _parameterBindings;

        /// <summary>The parameters bound to categories of this document.</summary>
        public BindingMap ParameterBindings => _parameterBindings ?? (_parameterBindings = new BindingMap(this));

        private Settings _settings;

        public Settings Settings => _settings ?? (_settings = new Settings(this));

        private ProjectInfo _projectInformation;

        public ProjectInfo ProjectInformation
        {
            get
            {
                if (_projectInformation == null && !IsFamilyDocument)
                {
                    _projectInformation = new ProjectInfo();
                    AddElement(_projectInformation);
                    _projectInformation.Category = Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);
                }
                return _projectInformation;
            }
        }

        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        private ProjectLocation _activeProjectLocation;

        public ProjectLocation ActiveProjectLocation
        {
            get
            {
                if (_activeProjectLocation == null)
                {
                    _activeProjectLocation = new ProjectLocation { Name = "Internal" };
                    AddElement(_activeProjectLocation);
                }
                return _activeProjectLocation;
            }
            set { _activeProjectLocation = value; }
        }

        private Autodesk.Revit.Creation.Document _create;

        /// <summary>Creates elements in this document.</summary>
        public Autodesk.Revit.Creation.Document Create => _create ?? (_create = new Autodesk.Revit.Creation.Document(this));

        /// <summary>Family documents opened by path are not read by the stand-in: loading by path fails.</summary>
        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            family = null;
            return false;
        }

        public bool LoadFamilySymbol(string filename, string name, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol)
        {
            symbol = null;
            return false;
        }

        /// <summary>Loads this family document's family into the project.</summary>
        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
        {
            if (!IsFamilyDocument)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is not a family document.");
            var family = new Family { Name = Title };
            targetDocument.AddElement(family);
            return family;
        }

        public Document EditFamily(Family loadedFamily)
        {
            if (loadedFamily == null || !loadedFamily.IsEditable)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family cannot be edited.");
            return new Document { Application = Application, IsFamilyDocument = true, Title = loadedFamily.Name };
        }
    }
}
