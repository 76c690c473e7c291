/*
 * Gathers the shared base values of the selected loads and their load-distribution-area switch.
 * The switch is folded across the elements in collect and written back in update, like the base
 * values.
 */
namespace BrareRio.Analysis.Properties
{
    /// <summary>View model of a load's structural properties.</summary>
    public class StructuralLoadViewModel : StructuralElementViewModelBase
    {
        private bool? _useLoadDistributionArea = false;

        public bool? UseLoadDistributionArea
        {
            get { return _useLoadDistributionArea; }
            set { if (value == _useLoadDistributionArea) return; _useLoadDistributionArea = value; NotifyPropertyChanged("UseLoadDistributionArea"); }
        }

        public void collect(Autodesk.Revit.DB.ElementId eid, ESLoadProperties loadProps)
        {
            base.collect(eid, loadProps);
            // The first element's value is taken as is; each later one is folded in with Collect.
            // update then writes it only when it does not vary.
            _useLoadDistributionArea = Elements.Count == 1 ? loadProps.UseLoadDistributionArea
                                                           : _useLoadDistributionArea.Collect(loadProps.UseLoadDistributionArea);
        }

        public void update(ESLoadProperties loadProps)
        {
            base.update(loadProps);
            _useLoadDistributionArea.Update(ref loadProps.UseLoadDistributionArea);
        }
    }
}
