/*
 * Builds the shape of a polygonal concrete cross-section from its outer boundary and any hole
 * loops. Each loop is kept as a PolygonalCrossSectionGeometry in _geoProxies, with the outer
 * boundary first and holes after it. The constructor fills that list only when the outer boundary
 * has points, then gives the base class its path geometry and bounding box from the first entry.
 * Drawing delegates the outer shape to the base class and removes the holes with Xor. The
 * inner-boundary accessors expose every entry after the first.
 */
using System.Collections.Generic;
using System.Linq;
using BrareRio.Analysis.Data;
using BrareRio.WPF.Math.Geo;
using System.Windows.Media;

namespace BrareRio.Analysis.UI;

/// <summary>
/// Used for traditional concrete polygon-based cross-sections. May have multiple inner boundaries.
/// </summary>
public class ConcretePolygonalCrossSectionDataProcessor : ReinforcedCrossSectionDataProcessor
{
    /// <summary>
    /// Index 0 is the outer boundary and later entries are holes. Every method below relies on that
    /// order through FirstOrDefault and Skip(1).
    /// </summary>
    private List<PolygonalCrossSectionGeometry> _geoProxies;

    public ConcretePolygonalCrossSectionDataProcessor()
        : base()
    {
    }

    public ConcretePolygonalCrossSectionDataProcessor(int crossSectionId, CrossSection csData, IReinforcementPolicies policies)
        : base(crossSectionId, csData, policies)
    {
        // Outer boundary polygon
        List<CrossSectionPolygonPoint> pList = csData.GetOuterBoundaryPoints();
        if ((pList?.Count ?? 0) > 0)
        {
            _geoProxies = new List<PolygonalCrossSectionGeometry>{ CreatePolygonalCrossSectionGeometry(pList), };

            // Create geometries for interior loops (type hole)
            var loops = csData.GetBoundaries();
            if (loops.Count > 0)
            {
                // Only loops of type Hole that have points are added, so no empty figure enters
                // the list.
                foreach (CrossSectionBoundaryLoop l in loops.Where(l => l.Type == CrossSectionBoundaryLoop.LoopType.Hole))
                {
                    if (l.Points.Count == 0) continue;
                    _geoProxies.Add(CreatePolygonalCrossSectionGeometry(l.Points));
                }
            }
        }
        
        // Bounding box
        if (_geoProxies != null)
        {
            // If the outer boundary was empty, _geoProxies stays null. The base path geometry and
            // bounding box are then left as the base constructor set them.
            var proxy = _geoProxies.FirstOrDefault();
            _pathGeometry = proxy?.GetPathGeometry();
            _boundingBox  = proxy?.BoundingBox;
        }
    }

    public override List<CrossSectionRebarDataProcessor> InitializeRebarDataProcessors(CrossSection csData)
    {
        var rebarDataProcessors = new List<CrossSectionRebarDataProcessor>();
        // A single rebar processor covers all reinforcement points, and none is created when there
        // are none.
        if (csData.GetAllReinforcementPoints().Count > 0)
        {
            rebarDataProcessors.Add(new CrossSectionRebarDataProcessor(ElbenorId, csData));
        }
        return rebarDataProcessors;
    }

    public override List<Point2D> GetOutlinePoints(double dx = 0.0, double dy=0.0)
    {
        // Returns an empty list rather than null when there is no outline.
        return _geoProxies?.FirstOrDefault()?.GetPoints(dx, dy) ?? new List<Point2D>();
    }

    public override bool HasInnerBoundaryAbility => true;

    public override List<List<Point2D>> GetInnerBoundariesPoints(double dx = 0.0, double dy=0.0)
    {
         // Returns null rather than an empty list when there are no holes, so callers must check
         // for null.
         if ((_geoProxies?.Count ?? 0) < 2) return null;

         var listInner = new List<List<Point2D>>(1);

         foreach (var ib in _geoProxies.Skip(1))
         {
             listInner.Add(ib.GetPoints(dx, dy));
         }
         return listInner;
    }

    public override System.Windows.Media.Geometry GetGeometry(double dx = 0.0, double dy=0.0)
    {
         if ((_geoProxies?.Count ?? 0) == 0) return null;

         // With only an outer boundary, the base class result is returned unchanged.
         if (_geoProxies.Count == 1) return base.GetGeometry(dx, dy);

         var outer = base.GetGeometry(dx, dy);
         var holeGroup = new GeometryGroup();
         foreach (var ib in _geoProxies.Skip(1))
         {
             // Holes are moved by dx, dy the same way as the outer boundary.
             holeGroup.Children.Add(ib.GetPathGeometry(dx, dy));
         }
         // All holes are grouped and combined with the outer shape by Xor. For holes lying inside
         // the outer boundary, this cuts their area out of it.
         return new CombinedGeometry(GeometryCombineMode.Xor, outer, holeGroup);
    }

    public override System.Windows.Media.Geometry GetGeometry(Transform2D tf2D)
    {
            if ((_geoProxies?.Count ?? 0) == 0) return null;

            if (_geoProxies.Count == 1) return base.GetGeometry(tf2D);

            var outer = base.GetGeometry(tf2D);
            var holeGroup = new GeometryGroup();
            foreach (var ib in _geoProxies.Skip(1))
            {
                // Holes go through the same tf2D as the outer shape, so both stay aligned.
                holeGroup.Children.Add(ib.GetPathGeometry(tf2D));
            }
            return new CombinedGeometry(GeometryCombineMode.Xor, outer, holeGroup);
    }

    public IEnumerator<PolygonalCrossSectionGeometry> GetInnerBoundaries()
    {
        if (_geoProxies == null) return new List<PolygonalCrossSectionGeometry>(0).GetEnumerator();

        // ToList makes a copy, so later changes to _geoProxies do not affect this enumeration.
        // With no proxies, the enumerator is empty.
        return _geoProxies.Skip(1).ToList().GetEnumerator();
    }

}
