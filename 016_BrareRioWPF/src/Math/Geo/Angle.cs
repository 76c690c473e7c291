using System;


namespace BrareRio.WPF.Math.Geo
{
/*****************************************************************************/

/// \brief struct Angle
///
/// Angles are implemented in radiant and all arithmetics are done based on this value.
/// However the Angle can be get or set in degrees.

public struct Angle
{
/// Constructors

public Angle( double val)
{
    _val = val;
}


/// static Standard Angles

public static Angle     Angle_0         { get { return _angle_0; } }
public static Angle     Angle_PI_4      { get { return _angle_PI_4; } }
public static Angle     Angle_PI_2      { get { return _angle_PI_2; } }
public static Angle     Angle_3PI_4     { get { return _angle_3PI_4; } }
public static Angle     Angle_PI        { get { return _angle_PI; } }
public static Angle     Angle_2PI       { get { return _angle_2PI; } }


/// value in degree (get/set)

public double Deg
{
    // Rounded to 4 decimals, so reading back after setting may not match exactly; for example, Rad
    // = 1 gives 57.2958.
    get { return System.Math.Round( _val * 180 / System.Math.PI, 4); }
    set { _val = value / 180 * System.Math.PI; }
}


/// value in radiant (get/set)

public double Rad
{
    get { return _val; }
    set { _val = value; }
}

/// value as sin = Opposite / Hypotenuse (get/set)

public double Sin
{
    get { return System.Math.Sin( _val); }
    // Math.Asin returns a value in [-π/2, π/2], or NaN when the input is outside [-1, 1].
    set { _val = System.Math.Asin( value); }
}

/// value as Cos = Adjacents / Hypotenuse (get/set)

public double Cos
{
    get { return System.Math.Cos( _val); }
    // Math.Acos returns a value in [0, π], or NaN when the input is outside [-1, 1].
    set { _val = System.Math.Acos( value); }
}

/// value as tan = Opposite / Adjacents (get/set)

public double Tan
{
    get { return System.Math.Tan( _val); }
    // Math.Atan returns a value in (-π/2, π/2), so the quadrant is lost.
    set { _val = System.Math.Atan( value); }
}

/// operators

public static Angle operator + (Angle a, Angle b)
{
    return new Angle( a._val + b._val);
}

public static Angle operator - (Angle a, Angle b)
{
    return new Angle( a._val - b._val);
}

/// <summary>
/// A product of two angles is not an angle, so this always throws.
/// </summary>
public static Angle operator * (Angle a, Angle b)
{
    throw new NotSupportedException();
}

public static Angle operator * (Angle a, double b)
{
    return new Angle( a._val * b);
}

public static Angle operator / (Angle a, Angle b)
{
    throw new NotSupportedException();
}

public static Angle operator / (Angle a, double b)
{
    // double.Epsilon is the smallest positive double, so only ±0 is rejected.
    if (System.Math.Abs(b) < double.Epsilon) { throw new ArgumentOutOfRangeException("Division by Zero"); }
    return new Angle( a._val / b);
}

public static bool operator < (Angle a, Angle b)
{
    // Strict only beyond Precision.TolAngle, so angles within tolerance are neither < nor >,
    // matching ==.
    return( a._val < b._val - Precision.TolAngle);
}

public static bool operator > (Angle a, Angle b)
{
    return (a._val > b._val + Precision.TolAngle);
}

public static bool operator == (Angle  a, Angle b)
{
    if (ReferenceEquals (a, b))          { return true; }
    if ((     (object) a == null) ||
        (     (object) b == null))       { return false; }
    if ( System.Math.Abs( a._val - b._val) > Precision.TolAngle) { return false; }
    return true;
}


public static bool operator != (Angle a, Angle b)
{
    return !(a == b);
}

public override bool Equals (object obj)
{
    if ((obj == null) || GetType() != obj.GetType()) { return false; }
    
    Angle? ang = obj as Angle?;

    return System.Math.Abs( _val - ang.Value._val) <= Precision.TolAngle;
}


public override int GetHashCode()
{
    int hash = 11;
    hash = hash * 23 + ((int)((_val) * 100000 + 0.5)).GetHashCode();
    return hash;
}


/// make the angle to a value between -PI and +PI (normalize / normalized)

public void Normalize() {_val = (_val %(2*System.Math.PI));
                         // In C#, % keeps the sign of the dividend, so the remainder lies in (-2π,
                         // 2π) and is folded into [-π, π]; for example, 3π/2 becomes -π/2.
                         if (_val>System.Math.PI) {_val= -(2*System.Math.PI-_val);}
                         else if (_val<-System.Math.PI) {_val = 2*System.Math.PI + _val;}}

public Angle Normalized() {var val = (_val %(2*System.Math.PI));
                         if (val>System.Math.PI) {val= -(2*System.Math.PI-val);}
                         else if (val<-System.Math.PI) {val = 2*System.Math.PI + val;}
                         return new Angle(val);}


/// make the angle to a value between 0 and 2PI or 0 and 360 (normalized_2Pi / normalized_2Pi)

public void Normalize_2Pi () { _val = _val %(System.Math.PI*2);
                                 // A negative remainder is shifted up by 2π; for example, -π/2
                                 // becomes 3π/2.
                                 if (_val < 0) { _val += System.Math.PI*2; }}

public Angle Normalized_2Pi () {var val = (_val %(System.Math.PI*2));
                                 if (val < 0) { return new Angle(val + System.Math.PI*2 ); } else { return new Angle(val); }}

/// negate an Angle (negate / negated)

public void  Negate() {_val=-_val;}
public Angle Negated () {return new Angle(-_val);}


public override string ToString()
{
    // Always in radians with 5 decimals, whichever unit was used to set the value.
    return string.Format("{0:F5} rad", _val);
}



/// private implementation

private double _val;

private static Angle _angle_0       = new Angle( 0);
private static Angle _angle_PI_4    = new Angle( System.Math.PI / 4 * 1);
private static Angle _angle_PI_2    = new Angle( System.Math.PI / 4 * 2);
private static Angle _angle_3PI_4   = new Angle( System.Math.PI / 4 * 3);
private static Angle _angle_PI      = new Angle( System.Math.PI);
private static Angle _angle_2PI     = new Angle( System.Math.PI * 2);

} // struct Angle
} // namespace BrareRio.WPF.Math.Geo
