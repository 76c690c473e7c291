/*
 * Gathers the line properties of the selected elements: the shared base values, effective width,
 * mesh density, and three releases (start, end, connections). Each is folded across the elements
 * in collect and written back in update, where values that differ are left as each element has
 * them.
 */
namespace BrareRio.Analysis.Properties
{
    /// <summary>View model of a line element's (beam, column) structural properties.</summary>
    public class StructuralLineViewModel : StructuralElementViewModelBase
    {
        private double _effectiveWidth;
        private double _meshDensity;

        public StructuralLineReleaseViewModel releaseAtStart = new StructuralLineReleaseViewModel();
        public StructuralLineReleaseViewModel releaseAtEnd = new StructuralLineReleaseViewModel();
        public StructuralLineReleaseViewModel releaseAtConnections = new StructuralLineReleaseViewModel();

        public double EffectiveWidth
        {
            get { return _effectiveWidth; }
            set { if (value == _effectiveWidth) return; _effectiveWidth = value; NotifyPropertyChanged("EffectiveWidth"); }
        }

        public double MeshDensity
        {
            get { return _meshDensity; }
            set { if (value == _meshDensity) return; _meshDensity = value; NotifyPropertyChanged("MeshDensity"); }
        }

        public void collect(Autodesk.Revit.DB.ElementId eid, ESLineProperties lineProps)
        {
            base.collect(eid, lineProps);
            // Must follow base.collect, which adds eid: a count of one marks the first element,
            // whose values are taken as they are.
            bool isFirst = Elements.Count == 1;
            _effectiveWidth = isFirst ? lineProps.EffectiveWidth : _effectiveWidth.Collect(lineProps.EffectiveWidth);
            _meshDensity = isFirst ? lineProps.MeshDensity : _meshDensity.Collect(lineProps.MeshDensity);
            // Each release folds its mask with CollectIndex and its work law with Collect, so a
            // mask that differs between elements becomes VariousValue.ComboVaries.
            releaseAtStart.collect(lineProps.releaseAtStart, isFirst);
            releaseAtEnd.collect(lineProps.releaseAtEnd, isFirst);
            releaseAtConnections.collect(lineProps.releaseAtConnections, isFirst);
        }

        public void update(ESLineProperties lineProps)
        {
            base.update(lineProps);
            _effectiveWidth.Update(ref lineProps.EffectiveWidth);
            _meshDensity.Update(ref lineProps.MeshDensity);
            // The release objects are written in place, through the references lineProps holds.
            releaseAtStart.update(lineProps.releaseAtStart);
            releaseAtEnd.update(lineProps.releaseAtEnd);
            releaseAtConnections.update(lineProps.releaseAtConnections);
        }
    }
}
