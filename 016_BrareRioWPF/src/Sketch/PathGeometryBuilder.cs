/*
 * Accumulates points into a single WPF PathFigure made of straight line segments while tracking
 * their bounding box, then wraps that figure in a PathGeometry. The first point added becomes the
 * start point and every later point appends a LineSegment, whether the points come one at a time
 * or in batches. The Add overloads return the builder, so calls can be chained.
 */
using BrareRio.WPF.Math.Geo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BrareRio.WPF.Sketch
{
    public class PathGeometryBuilder
    {
        BoundingBox2D _boundingBox;
        PathFigure _pathFigure = new PathFigure();
        int _count;
        /// <summary>
        /// No shown member changes this, so every segment is stroked.
        /// </summary>
        bool _isStroked = true;
        public PathGeometryBuilder()
        {
            _boundingBox = new BoundingBox2D();
        }
        public PathGeometryBuilder(IEnumerable<Point2D> pnts)
        {
            _boundingBox = new BoundingBox2D();
            this.Add(pnts);
        }

        public PathGeometryBuilder Add(double x, double y)
        {
            _boundingBox.Add(x, y);
            // _count counts points, not segments. The pre-increment sends only the very first
            // point into the start-point branch.
            if (++_count == 1)
            {
                _pathFigure.StartPoint = new System.Windows.Point(x, y);
            }
            else
            {
                _pathFigure.Segments.Add(new LineSegment(new System.Windows.Point(x, y), _isStroked));
            }
            return this;
        }

        public PathGeometryBuilder Add(IEnumerable<Point2D> pnts)
        {
            foreach (var p in pnts)
            {
                _boundingBox.Add(p.X, p.Y);
                if (++_count == 1)
                {
                    _pathFigure.StartPoint = new System.Windows.Point(p.X, p.Y);
                }
                else
                {
                    _pathFigure.Segments.Add(new LineSegment(new System.Windows.Point(p.X, p.Y), _isStroked));
                }
            }
            // Only the size of this batch decides closing: three points of a triangle close back
            // to the start, while a two-point batch added after single points stays open. pnts is
            // enumerated again here.
            if (pnts.Count() > 2) _pathFigure.IsClosed = true;
            return this;
        }

        public void Close()
        {
            _pathFigure.IsClosed = true;
        }

        /// <summary>
        /// Three points give two segments, and zero or one point gives zero. The closing edge of a
        /// closed figure is not counted.
        /// </summary>
        public int SegmentCount
        {
            get
            {
                return System.Math.Max(_count - 1, 0);
            }
        }

        /// <summary>
        /// Returns a fresh copy, so callers cannot alter the internal box.
        /// </summary>
        public BoundingBox2D GetBoundingBox()
        {
            return new BoundingBox2D(_boundingBox.MinX, _boundingBox.MinY, _boundingBox.MaxX, _boundingBox.MaxY);
        }

        /// <summary>
        /// Each call wraps the same PathFigure object, so points added later also appear in
        /// geometries returned earlier.
        /// </summary>
        public PathGeometry GetPathGeometry()
        {
            PathGeometry result = new PathGeometry();
            result.Figures.Add(_pathFigure);
            return result;
        }
    }
}
