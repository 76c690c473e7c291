/*
 * Keeps an axis-aligned 2D rectangle as min and max X and Y, and offers growing, padding,
 * squaring, anchor lookup and containment tests. The default constructor starts an empty box with
 * minima at Double.MaxValue and maxima at Double.MinValue, so the first Add sets both bounds of
 * each axis to that point. While the box is empty, Width and Height report 0. Init orders each
 * pair, so corners can be given in any order. Extend, ExtendToSquare and ExtendPercent change this
 * instance and return it for chaining, and Add does the same; the -ed variants return a new box
 * and leave this one untouched.
 */
using System;
using System.Linq;

namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// An axis-aligned bounding box. 
    /// dMinX should not be more, than dMaxX
    /// </summary>
    public class BoundingBox2D : ICloneable
    {
        /// <summary>
        /// Origin determines the base point of the bounding box.
        /// T - top B - bottom L - left R - right M - middle
        /// </summary>
        public enum Origin { BottomLeft, BottomCenter, BottomRight, RightCenter,
                             TopRight, TopCenter, TopLeft, LeftCenter, Center,
                             /// <summary>
                             /// The upper-case names are aliases with the same values as TopLeft
                             /// and BottomCenter, so X and Y treat them identically.
                             /// </summary>
                             TOP_LEFT = TopLeft, BOTTOM_CENTER = BottomCenter }

        private double _minX, _minY;
        private double _maxX, _maxY;

        public BoundingBox2D()
        {
            _minX = Double.MaxValue;
            _minY = Double.MaxValue;
            _maxX = Double.MinValue;
            _maxY = Double.MinValue;
        }

        public BoundingBox2D(double minX, double minY, double maxX, double maxY)
        {
            Init(minX, minY, maxX, maxY);
        }

        public BoundingBox2D(Point2D a, Point2D b)
        {
            Init(a.X, a.Y, b.X, b.Y);
        }


        /// <summary>
        /// Each pair is put in order, so Init(5, 0, 1, 3) yields MinX 1, MaxX 5, MinY 0, MaxY 3.
        /// </summary>
        public void Init(double minX, double minY, double maxX, double maxY)
        {
            _minX = System.Math.Min(minX, maxX);
            _minY = System.Math.Min(minY, maxY);
            _maxX = System.Math.Max(minX, maxX);
            _maxY = System.Math.Max(minY, maxY);
        }
        public object Clone()
        {
            return new BoundingBox2D(_minX, _minY, _maxX, _maxY);
        }

        public double MinX => _minX;

        public double MaxX => _maxX;

        public double MinY => _minY;

        public double MaxY => _maxY;

        /// <summary>
        /// The negated test returns 0 both for an empty box, where MaxX is below MinX, and for NaN
        /// bounds.
        /// </summary>
        public double Width => !(_maxX > _minX) ? 0.0 : _maxX - _minX;

        public double Height => !(_maxY > _minY) ? 0.0 : _maxY - _minY;

        public Point2D Center => new Point2D(0.5 * (_minX + _maxX), 0.5 * (_minY + _maxY));

        #region Add 

        /// <summary>
        /// Only ever widens the box; a point already inside changes nothing.
        /// </summary>
        public BoundingBox2D Add(double x, double y)
        {
            if (x > _maxX)
                _maxX = x;
            if (x < _minX)
                _minX = x;
            if (y > _maxY)
                _maxY = y;
            if (y < _minY)
                _minY = y;

            return this;
        }

        public BoundingBox2D Add(BoundingBox2D bb)
        {
            // Two opposite corners are enough to cover the whole other box.
            return Add(bb.MinX, bb.MinY).Add(bb.MaxX, bb.MaxY);
        }

        #endregion

        #region Extend

        /// <summary>
        /// Extend by a margin
        /// If dMargin is negative, the box is shrunk
        /// </summary>
        public BoundingBox2D Extend(double margin)
        {
            // The margin applies to every side, so the width grows by twice the margin. A negative
            // margin larger than half the width leaves MinX above MaxX, which Width then reports
            // as 0.
            _minX -= margin;
            _maxX += margin;
            _minY -= margin;
            _maxY += margin;

            return this;
        }

        public BoundingBox2D Extended(double margin)
        {
            // This goes through the constructor, so an over-shrunk result has its bounds swapped
            // back into order instead of being left inverted as Extend leaves them.
            return new BoundingBox2D(_minX - margin, _minY - margin,
                                     _maxX + margin, _maxY + margin);
        }

        public BoundingBox2D ExtendToSquare()
        {
            var xLen = System.Math.Abs(_maxX - _minX);
            var yLen = System.Math.Abs(_maxY - _minY);

            // The shorter side is padded equally at both ends to match the longer one, and the
            // center stays put. E.g. X 0..10 and Y 0..4 give dif 3, so Y becomes -3..7.
            if (xLen > yLen)
            {
                var dif = 0.5 * (xLen - yLen);

                _minY -= dif;
                _maxY += dif;
            }
            else if (yLen > xLen)
            {
                var dif = 0.5 * (yLen - xLen);

                _minX -= dif;
                _maxX += dif;
            }

            return this;
        }

        public BoundingBox2D ExtendedToSquare()
        {
            // Clone gives a fresh copy, so squaring it leaves this box unchanged.
            return (Clone() as BoundingBox2D).ExtendToSquare();
        }

        public BoundingBox2D ExtendPercent(double p)
        {
            // p is a percentage applied per side: p = 10 on a width of 20 adds 2 on each side,
            // giving a width of 24. Height is read after the X bounds change, but it depends only
            // on Y, so the order does not matter.
            var inc = Width * 0.01 * p;
            _minX -= inc;
            _maxX += inc;

            inc = Height * 0.01 * p;
            _minY -= inc;
            _maxY += inc;

            return this;
        }

        public BoundingBox2D ExtendedPercent(double p)
        {
            var incX = Width * 0.01 * p;
            var incY = Height * 0.01 * p;

            return new BoundingBox2D(_minX - incX, _minY - incY, _maxX + incX, _maxY + incY);
        }

        #endregion // Extend

        public double X(Origin location)
        {
            // Values outside the enum fall through the switch and yield 0.
            double result = 0;

            switch (location)
            {
                case Origin.BottomCenter:
                case Origin.TopCenter:
                case Origin.Center:
                result = 0.5 * (_minX + _maxX);
                break;
                case Origin.BottomLeft:
                case Origin.TopLeft:
                case Origin.LeftCenter:
                result = _minX;
                break;
                case Origin.BottomRight:
                case Origin.RightCenter:
                case Origin.TopRight:
                result = _maxX;
                break;
            }

            return result;
        }


        public double Y(Origin location)
        {
            // Along Y, the Bottom anchors pick MinY, the Top anchors pick MaxY, and the centered
            // ones take the midpoint.
            double result = 0;
            switch (location)
            {
                case Origin.RightCenter:
                case Origin.LeftCenter:
                case Origin.Center:
                result = 0.5 * (_minY + _maxY);
                break;
                case Origin.BottomLeft:
                case Origin.BottomCenter:
                case Origin.BottomRight:
                result = _minY;
                break;
                case Origin.TopRight:
                case Origin.TopCenter:
                case Origin.TopLeft:
                result = _maxY;
                break;
            }

            return result;
        }

        #region Contains

        public bool Contains(double x, double y)
        {
            // This is a strict interior test: points within Precision.DEps of any edge count as
            // outside, so a point exactly on the boundary returns false.
            if (x > _maxX - Precision.DEps)
                return false;
            if (x < _minX + Precision.DEps)
                return false;
            if (y > _maxY - Precision.DEps)
                return false;
            if (y < _minY + Precision.DEps)
                return false;

            return true;
        }

        public bool Contains(Point2D pnt)
        {
            return Contains(pnt.X, pnt.Y);
        }

        public bool Contains(Point2D[] pnt)
        {
            if (pnt == null)
                throw new System.ArgumentNullException("pnt");

            // The bounds are shrunk once up front, so each point gets the same inward tolerance as
            // in the single-point Contains. An empty array returns true.
            double maxX = _maxX - Precision.DEps;
            double minX = _minX + Precision.DEps;
            double maxY = _maxY - Precision.DEps;
            double minY = _minY + Precision.DEps;

            int n = pnt.Length;
            for (int i = 0; i < n; ++i)
            {
                if (pnt[i].X > maxX)
                    return false;
                if (pnt[i].X < minX)
                    return false;
                if (pnt[i].Y > maxY)
                    return false;
                if (pnt[i].Y < minY)
                    return false;
            }

            return true;
        }

        public bool Contains(BoundingBox2D other)
        {
            if (other == null)
                throw new System.ArgumentNullException("other");

            // Unlike the point tests, the tolerance here widens this box, so another box that
            // touches or equals this one counts as contained.
            if (other.MinX > _minX - Precision.DEps &&
                other.MaxX < _maxX + Precision.DEps &&
                other.MinY > _minY - Precision.DEps &&
                other.MaxY < _maxY + Precision.DEps)
                return true;
            else
                return false;
        }

        #endregion // Contains

    }
}
