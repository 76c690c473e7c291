using System;
using System.Collections;
using System.Collections.Generic;

namespace BrareRio.WPF.Math.Geo
{
  /// <summary>
  /// Creates a linear order of Point2D instances having a precision given  
  /// as constructor arguments. The sorting order is left/right, bottom/top  
  /// </summary>
  public sealed class Point2DComparer : IComparer<Point2D>
  {
    private readonly double _radius_2;

    public Point2DComparer()
    {
      // Tolerance is stored squared so comparisons avoid a square root.
      _radius_2 = Precision.DEps2;
    }

    public Point2DComparer(double radius)
    {
      _radius_2 = radius*radius;
    }

    public int Compare(Point2D a, Point2D b)
    {
      if (ReferenceEquals(a, b))
        return 0;

      // smaller points come first
      if (ReferenceEquals(a, null))
        return -1;

      if (ReferenceEquals(b, null))
        return 1;

      var dX = (b.X - a.X);
      var dY = (b.Y - a.Y);
      var dist2 = (dX * dX + dY * dY);

      // Points within the radius count as equal, so this order is not transitive across chains of
      // nearby points.
      if (dist2 < _radius_2)
      {
        return 0;
      }
      
      // points with higher x value are allways set after points with lower x values
      if (dX < 0.0 && System.Math.Abs(dX) >= Precision.DEps)
        return 1;

      // if the x value is equal then points with higher y values are set after points 
      // with lower y values
      if (System.Math.Abs(dX) < Precision.DEps && (dY < 0.0 || (dY == 0.0 && dX < 0.0)))
        return 1;

      // Also reached when a is left of b, or when x is equal and a is not above b.
      return -1;
    }
  }

  /// <summary>
  /// Equality comparer for Point2D instances comparing X, Y or XY within a precision
  /// </summary>
  public class Point2DEqualityComparer : IEqualityComparer<Point2D>
  {
    private Point2DEqualityComparerMode _mode;                    // X|Y|XY
    private double _eps = Precision.DEps;                         // allowed difference for comparison as a linear value
    private double _eps2 = Precision.DEps2;                       // allowed difference for comparison as an square value  

    #region constructor
    public Point2DEqualityComparer()
    {
    }

    /// <summary>
    /// precision of the comparer
    /// </summary>
    /// <param name="precision">Nummer of decimal places used for the comparison</param>
    public Point2DEqualityComparer(int precision)
    {
      // e.g. precision 3 gives _eps = 0.001 and _eps2 = 1e-6.
      _eps = System.Math.Pow(0.1, precision);
      _eps2 = _eps*_eps;
    }

    /// <summary>
    /// mode of the comparer
    /// </summary>
    /// <param name="mode">either X, Y or XY</param>
    public Point2DEqualityComparer(Point2DEqualityComparerMode mode)
    {
      _mode = mode;
    }

    /// <summary>
    /// Constructor combining <see cref="Point2DEqualityComparerMode"/> and a precision argument.
    /// </summary>
    public Point2DEqualityComparer(int precision, Point2DEqualityComparerMode mode) : this(precision)
    {
      _mode = mode;
    }
    #endregion constructor

    #region properties
    public Point2DEqualityComparerMode CompareMode => _mode; 
    #endregion properties
    
    #region interface IEqualityComparer
    public bool Equals(Point2D a, Point2D b)
    {
      if (ReferenceEquals(a, b))
        return true;

      // if either p1 or p2 is null, return false
      if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        return false;

      switch (_mode)
      {
        case Point2DEqualityComparerMode.XY:
          return ((b.X - a.X)*(b.X - a.X) + (b.Y - a.Y)*(b.Y - a.Y) <= _eps2);
        case Point2DEqualityComparerMode.X:
          return (System.Math.Abs(b.X - a.X) <= _eps);
        case Point2DEqualityComparerMode.Y:
          return (System.Math.Abs(b.Y - a.Y) <= _eps);
      }

      // Reached only for a mode value outside X, Y and XY.
      return false;
    }

    public int GetHashCode(Point2D p)
    {
      // Equality uses a tolerance, so no coordinate based hash stays consistent with it;
      // a constant hash keeps points that compare equal in the same bucket.
      return 0;
    }
    #endregion interface IEqualityComparer
  }
}
