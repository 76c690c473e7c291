using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;


namespace BrareRio.Analysis.Properties
{
    /// <summary>
    /// View model of the structural properties palette: the properties every element has
    /// (number, group, name, design), collected over the selected elements; a value that differs
    /// between them holds its VariousValue marker, and update writes back only the others.
    /// </summary>
    public class StructuralElementViewModelBase : INotifyPropertyChanged
    {
        /// <summary>Text shown for the number of an element that is numbered automatically (0).</summary>
        public static string IdStringAuto { get { return LocalResources.Instance.GetString("STR_AUTO"); } }

        private int _id;
        private int _primaryGroup;
        private string _name = string.Empty;
        private string _design = string.Empty;

        /// <summary>The elements collected, in the order collected.</summary>
        public List<ElementId> Elements { get; } = new List<ElementId>();

        /// <summary>Set by the palette's controls when the user edits any value.</summary>
        public bool AnyPropertyChanged { get; set; }

        public int Id
        {
            get { return _id; }
            set { if (value == _id) return; _id = value; NotifyPropertyChanged("Id"); }
        }

        public int PrimaryGroup
        {
            get { return _primaryGroup; }
            set { if (value == _primaryGroup) return; _primaryGroup = value; NotifyPropertyChanged("PrimaryGroup"); }
        }

        public string Name
        {
            get { return _name; }
            set { if (value == _name) return; _name = value; NotifyPropertyChanged("Name"); }
        }

        public string Design
        {
            get { return _design; }
            set { if (value == _design) return; _design = value; NotifyPropertyChanged("Design"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Adds the element: the first one sets the values, each further one folds its values in.
        /// </summary>
        public void collect(ElementId eid, ESProperties props)
        {
            Elements.Add(eid);
            if (Elements.Count == 1)
            {
                _id = props.Id;
                _primaryGroup = props.PrimaryGroup;
                _name = props.Name;
                _design = props.Design;
            }
            else
            {
                _id = _id.Collect(props.Id);
                _primaryGroup = _primaryGroup.Collect(props.PrimaryGroup);
                _name = _name.Collect(props.Name);
                _design = _design.Collect(props.Design);
            }
        }

        /// <summary>Writes the values that do not vary into the element's properties.</summary>
        public void update(ESProperties props)
        {
            _id.Update(ref props.Id);
            _primaryGroup.Update(ref props.PrimaryGroup);
            _name.Update(ref props.Name);
            _design.Update(ref props.Design);
        }

        /// <summary>
        /// The palette's view model for the elements: each element's stored properties (or the
        /// defaults of its kind) collected into the view model of that kind. Null when the
        /// elements are of different kinds or none has structural properties.
        /// </summary>
        public static StructuralElementViewModelBase Create(Document doc, IEnumerable<ElementId> ids)
        {
            PropertyManager manager = new PropertyManager(doc);
            StructuralElementViewModelBase vm = null;
            foreach (ElementId id in ids)
            {
                ESProperties props = manager.getProperties(doc.GetElement(id));
                StructuralElementViewModelBase next = vm;
                switch (props)
                {
                    case ESAreaProperties area:
                        next = vm ?? new StructuralAreaViewModel();
                        (next as StructuralAreaViewModel)?.collect(id, area);
                        break;
                    case ESLineProperties line:
                        next = vm ?? new StructuralLineViewModel();
                        (next as StructuralLineViewModel)?.collect(id, line);
                        break;
                    case ESLoadProperties load:
                        next = vm ?? new StructuralLoadViewModel();
                        (next as StructuralLoadViewModel)?.collect(id, load);
                        break;
                    case ESResultCutLineProperties cutLine:
                        next = vm ?? new StructuralResultCutLineViewModel();
                        (next as StructuralResultCutLineViewModel)?.collect(id, cutLine);
                        break;
                    case null:
                        return null;
                    default:
                        next = vm ?? new StructuralElementViewModelBase();
                        if (next.GetType() == typeof(StructuralElementViewModelBase))
                            next.collect(id, props);
                        break;
                }
                // A kind other than the first one's is not collected: the selection is mixed.
                if (next.Elements.Count == 0 || !next.Elements.Contains(id))
                    return null;
                vm = next;
            }
            return vm;
        }
    }
}
