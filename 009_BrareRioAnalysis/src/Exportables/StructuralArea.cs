using Autodesk.Revit.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrareRio.DBUtils;
using BrareRio.Analysis.Properties;

namespace BrareRio.Analysis.Exportables
{
    /// <summary>
    /// Exports a boundary of a structural area.
    /// </summary>
    class StructuralAreaBoundary : ExportableBase2
    {
        private Autodesk.Revit.DB.Element m_element;
        public override Autodesk.Revit.DB.Element Element { get { return m_element; } }

        private List<StructuralAreaBoundaryCurve> m_sarbs = new List<StructuralAreaBoundaryCurve>();
        /// <summary>
        /// Returns the boundary curves belonging to this area boundary.
        /// </summary>
        public IEnumerable<IExportable> Curves { get { return m_sarbs; } }

        /// <summary>
        /// Creates a structural boundary exportable from Revit <see cref="Curve"/>.
        /// </summary>
        /// <param name="elem">Element the boundary curve is parallel to.</param>
        /// <param name="curve">The Revit curve determining the boundary.</param>
        /// <param name="isOuter">If true, this boundary curve is the outer boundary.</param>
        public StructuralAreaBoundary(Autodesk.Revit.DB.Element elem, Curve curve, bool isOuter, ESAreaEdgeProperties eprops = null)
        {
            // Both arguments are required, because the element is stored and its id is used in the
            // error.
            if (elem == null || curve == null)
            {
                throw new System.ArgumentNullException();
            }
            m_element = elem;
            try
            {
                IExportable ex = CurveExportableCreator.createCurveExportable(curve);
                Debug.rvt_assert(ex != null);
                // An unsupported curve type adds no boundary curve, so Curves can end up empty.
                if (ex != null)
                    m_sarbs.Add(new StructuralAreaBoundaryCurve(ex, isOuter, eprops));
            }
            catch (Exception x)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("Failed to create structural area boundary exportable.", x);
                // Any failure is logged and then rethrown as an ExportableException that carries
                // the element id.
                throw new ExportableException("Failed to create structural area boundary.", elem.Id);
            }
        }
    }

    public class StructuralAreaBoundaryCurve : ExportableBase2
    {
        private IExportable m_geometryExportable;
        public IExportable Geometry { get { return m_geometryExportable; } }

        public bool IsOuter = true;

        public ESAreaEdgeProperties EdgeProperties;

        public StructuralAreaBoundaryCurve(IExportable geometry, bool isOuter, ESAreaEdgeProperties edge_properties = null)
        {
            // Element delegates to the geometry, so a null geometry is refused here.
            if (geometry == null)
            {
                throw new System.ArgumentNullException();
            }
            m_geometryExportable = geometry;
            IsOuter = isOuter;
            EdgeProperties = edge_properties;
        }

        public override Autodesk.Revit.DB.Element Element { get { return m_geometryExportable.Element; } }
    }
}
