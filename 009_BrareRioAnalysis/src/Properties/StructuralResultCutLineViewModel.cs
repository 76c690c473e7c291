/*
 * Holds the designation of one or more selected result cut lines for an editing view. collect is
 * called once per element after base.collect. The first element's designation is taken as is, and
 * later ones are merged so that any disagreement leaves the shared varies text. update writes the
 * designation back only when it does not vary.
 */
using Autodesk.Revit.DB;
using BrareRio.ExtensionMethods;


namespace BrareRio.Analysis.Properties
{
    public class StructuralResultCutLineViewModel:StructuralElementViewModelBase
    {
        private string _designation;
        private double _depth;
        
        
        public string Designation
        {
            get { return _designation; }
            set
            {
            if (value == _designation) return;
                _designation = value;
                NotifyPropertyChanged("Designation");
            }
        }
        
        public double Depth
        {
            get
            {
                return _depth;
            }
            set
            {
                if (value != _depth)
                {
                    _depth = value;
                    NotifyPropertyChanged("Depth");
                }
            }
        }

        public void collect(ElementId eid, ESResultCutLineProperties cutLineProps)
        {
            if (cutLineProps == null)
            {
                return;
            }
            base.collect(eid, cutLineProps);
            // A single element takes its designation directly; otherwise the new value is merged
            // with the current one, e.g. "A" then "B" gives the varies text.
            if (Elements.Count == 1)
            {
                _designation = cutLineProps.Designation;
            }
            else
            {
                _designation = _designation.Collect(cutLineProps.Designation);
            }
        }

        public new void update(ESResultCutLineProperties cutLineProps)
        {
            base.update(cutLineProps);
            _designation.Update(ref cutLineProps.Designation);
        }
    }
}
