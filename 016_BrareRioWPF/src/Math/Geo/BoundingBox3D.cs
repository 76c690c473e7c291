/*
 * Holds an axis-aligned 3D box as a mutable struct with a min and a max per axis, grown point by
 * point with Add after Collapse has emptied it. The constructor orders each min/max pair, so
 * corners may be given in any order. Because the type is a struct, methods that return this hand
 * back a copy. Chaining further calls on that returned value changes the copy, not the variable
 * the first call ran on.
 */
using System;

using System.Linq;

// ReSharper disable once CheckNamespace
namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// An axes-aligned bounding box.
    /// </summary>
    public struct BoundingBox3D
    {
        private double _minX, _minY, _minZ;
        private double _maxX, _maxY, _maxZ;

        public BoundingBox3D(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            _minX = System.Math.Min(minX, maxX);
            _minY = System.Math.Min(minY, maxY);
            _minZ = System.Math.Min(minZ, maxZ);
            _maxX = System.Math.Max(minX, maxX);
            _maxY = System.Math.Max(minY, maxY);
            _maxZ = System.Math.Max(minZ, maxZ);
        }

        public BoundingBox3D(Point3D a, Point3D b)
            : this(a.X, a.Y, a.Z, b.X, b.Y, b.Z)
        { }

        #region Properities
        public double MinX => _minX;

        public double MaxX => _maxX;

        public double MinY => _minY;

        public double MaxY => _maxY;

        public double MinZ => _minZ;

        public double MaxZ => _maxZ;
        #endregion // Properities

        /// <summary>
        /// Collapses the bounding box onto a single point. 
        /// Use this to start a scan algorithm.
        /// </summary>
        public void Collapse()
        {
            // Minima start at the largest double and maxima at the smallest, so the first Add sets
            // each bound to that point's coordinate.
            _minX = Double.MaxValue;
            _minY = Double.MaxValue;
            _minZ = Double.MaxValue;
            _maxX = Double.MinValue;
            _maxY = Double.MinValue;
            _maxZ = Double.MinValue;
        }

        public void UnboundZ()
        {
            // Opens the Z range to the whole double range, so Z no longer limits the box while the
            // X and Y bounds stay as they are.
            _minZ = Double.MinValue;
            _maxZ = Double.MaxValue;
        }

        public BoundingBox3D Add(Point3D p)
        {
            return Add(p.X, p.Y, p.Z);
        }

        public BoundingBox3D Add(double x, double y, double z)
        {
            if (x > _maxX)
                _maxX = x;
            if (x < _minX)
                _minX = x;

            if (y > _maxY)
                _maxY = y;
            if (y < _minY)
                _minY = y;

            if (z > _maxZ)
                _maxZ = z;
            if (z < _minZ)
                _minZ = z;

            return this;
        }


        /// <summary>
        /// Extend by a margin
        /// If dMargin is negative, the box is shrunk
        /// </summary>
        public BoundingBox3D Extend(double margin)
        {
            // A negative margin larger than half an extent leaves that axis inverted; only
            // Extended reorders the bounds, through the constructor.
            _minX -= margin;
            _maxX += margin;

            _minY -= margin;
            _maxY += margin;

            _minZ -= margin;
            _maxZ += margin;

            return this;
        }


        public BoundingBox3D Extended(double margin)
        {
            return new BoundingBox3D(_minX - margin, _minY - margin, _minZ - margin, 
                                     _maxX + margin, _maxY + margin, _maxZ + margin);
        }

        /// <summary>
        /// The extents are multiplied as they are, without the clamp at zero that the 2D Width
        /// applies.
        /// </summary>
        public double Volumne() => (_maxX - _minX) * (_maxY - _minY) * (_maxZ - _minZ);

        public double AreaXY() => (_maxX - _minX) * (_maxY - _minY);


    }
}
