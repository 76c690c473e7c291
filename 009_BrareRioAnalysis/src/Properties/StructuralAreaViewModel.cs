/*
 * Gathers the area properties of the selected elements into one editable set. collect folds each
 * element's thickness and mesh density into the shared values, update writes the values that do
 * not vary back, and updateEdges writes the per-edge releases. Edges come only from the first
 * element collected, so updateEdges writes that element's edges, by key, into every target passed
 * to it.
 */
using System.Collections.Generic;

namespace BrareRio.Analysis.Properties
{
    /// <summary>
    /// View model of an area element's (slab, wall) structural properties; the edges are those of
    /// the first element collected.
    /// </summary>
    public class StructuralAreaViewModel : StructuralElementViewModelBase
    {
        private double _thickness;
        private double _meshDensity;

        /// <summary>
        /// Null until the first collect. Keyed by edge reference, with one view model per edge.
        /// </summary>
        public Dictionary<string, StructuralAreaEdgesViewModel> edges = null;

        public double Thickness
        {
            get { return _thickness; }
            set { if (value == _thickness) return; _thickness = value; NotifyPropertyChanged("Thickness"); }
        }

        public double MeshDensity
        {
            get { return _meshDensity; }
            set { if (value == _meshDensity) return; _meshDensity = value; NotifyPropertyChanged("MeshDensity"); }
        }

        public void collect(Autodesk.Revit.DB.ElementId eid, ESAreaProperties areaProps)
        {
            base.collect(eid, areaProps);
            // base.collect has already added eid, so a count of one means this is the first
            // element. Its values are taken as they are, without change notifications.
            if (Elements.Count == 1)
            {
                _thickness = areaProps.Thickness;
                _meshDensity = areaProps.MeshDensity;
                edges = new Dictionary<string, StructuralAreaEdgesViewModel>();
                foreach (KeyValuePair<string, ESAreaEdgeProperties> edge in areaProps.edges)
                    edges.Add(edge.Key, new StructuralAreaEdgesViewModel(edge.Key, edge.Value));
            }
            else
            {
                // Later elements are folded in by Collect. Per the base class, a value that
                // differs becomes its VariousValue marker; for example, thicknesses 0.2 then 0.3
                // leave the marker.
                _thickness = _thickness.Collect(areaProps.Thickness);
                _meshDensity = _meshDensity.Collect(areaProps.MeshDensity);
            }
        }

        public void update(ESAreaProperties areaProps)
        {
            base.update(areaProps);
            // A value holding the VariousValue marker is not written, so each element keeps its
            // own thickness when they differ.
            _thickness.Update(ref areaProps.Thickness);
            _meshDensity.Update(ref areaProps.MeshDensity);
        }

        /// <summary>Writes the edges' releases into the element's edges, adding the ones it lacks.</summary>
        public void updateEdges(ref Dictionary<string, ESAreaEdgeProperties> target)
        {
            // Null when nothing was collected, so there is nothing to write.
            if (edges == null) return;
            foreach (KeyValuePair<string, StructuralAreaEdgesViewModel> edge in edges)
            {
                // An edge reference the target lacks is added with default edge properties before
                // the release and spring values are written into it.
                if (!target.TryGetValue(edge.Key, out ESAreaEdgeProperties props))
                    target.Add(edge.Key, props = new ESAreaEdgeProperties());
                edge.Value.update(props);
            }
        }
    }
}
