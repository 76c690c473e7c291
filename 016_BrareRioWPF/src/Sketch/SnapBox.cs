/*
 * Holds snap geometries inside a fixed bounding region and answers point queries against them. Add
 * accepts only objects whose bounding box lies inside the region, and every query returns null for
 * a point outside it. GetNearest picks the closest stored object and returns it only when it lies
 * within the snap distance.
 */
using BrareRio.WPF.Math.Geo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.WPF.Sketch
{
    public class SnapBox
    {
        private readonly int _depth;
        private readonly BoundingBox2D _snapBox;
        private List<ISnapGeometry2D> _snapObjects = new List<ISnapGeometry2D>();

        /// <summary>
        /// Snap tolerance in region units. GetNearest widens it by 0.00001.
        /// </summary>
        private double _snapDistance = 0.01;

        private SnapBox(BoundingBox2D initial_area, int depth)
        {
            // Cloning keeps later changes to the caller's box from moving this region.
            _snapBox = initial_area.Clone() as BoundingBox2D;
            _depth = depth;
        }

        public static SnapBox Create(BoundingBox2D initial_area)
        {
            return new SnapBox(initial_area, 0);
        }

        public bool IsEmpty
        {
            get
            {
                return _snapObjects.Count == 0;
            }
        }

        /// <summary>
        /// Returns null for a rejected object and this for an accepted one, so callers can tell
        /// whether it was stored.
        /// </summary>
        public SnapBox Add(ISnapGeometry2D obj)
        {
            if (!_snapBox.Contains(obj.GetBoundingBox()))
            {
                return null;
            }
            _snapObjects.Add(obj);
            return this;
        }

        public object[] GetObjects(Point2D point, double distance)
        {
            if (!_snapBox.Contains(point))
            {
                return null;
            }
            // Matches objects whose distance equals the given value within 0.00001, not those
            // closer than it; a distance of 0 returns objects passing through the point.
            object[] arr = _snapObjects.Where((s) =>
            {
                return System.Math.Abs(s.Distance(point) - distance) < 0.00001;
            }).ToArray();
            return arr;
        }

        public ISnapGeometry2D GetNearest(Point2D point)
        {
            if (!_snapBox.Contains(point))
            {
                return null;
            }
            if (_snapObjects.Count == 0)
            {
                return null;
            }
            ISnapGeometry2D g = _snapObjects.First();
            double d = System.Math.Abs(g.Distance(point));
            foreach (ISnapGeometry2D h in _snapObjects.Skip(1))
            {
                double d1 = System.Math.Abs(h.Distance(point));
                // A later object wins only if it is closer by more than 0.00001, so near-ties keep
                // the earlier one.
                if (d1 + 0.00001 < d)
                {
                    g = h;
                    d = d1;
                }
            }
            // Example: a nearest distance of 0.008 returns the object, while 0.02 returns null.
            return (d < System.Math.Abs(_snapDistance) + 0.00001) ? g : null;
        }
    }
}
