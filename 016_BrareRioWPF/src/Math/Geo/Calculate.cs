using System;

namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// Utility functions.
    /// </summary>
    public static class Calculate
    {
        #region DropPerpendicular

        /// <summary>
        /// Determine the parameter the line to place the foot of a perpendicular
        /// from the given opposite corner - point A.
        /// </summary>
        /// <param name="xA">x-coordinate of the point</param>
        /// <param name="yA">y-coordinate of the point</param>
        /// <param name="x0">x-coordinate of a line's start point</param>
        /// <param name="y0">y-coordinate of a line's start point</param>
        /// <param name="xV">directional vector x-portion</param>
        /// <param name="yV">directional vector y-portion</param>
        public static double DropPerpendicular(double xA, double yA, double x0, double y0, double xV, double yV)
        {
            double t = 0;
            // The formula divides by the larger usable component of the direction vector. Both
            // forms solve (A - P0 - t*V)·V = 0.
            if (System.Math.Abs(xV) > 1e-07)
            {
                // For P0 (0,0), V (1,1) and A (2,0), this gives t = (2 - 0)/(1 + 1) = 1, so the
                // foot is at (1,1).
                t = ((xA - x0) / xV - (y0 - yA) * yV / (xV * xV)) / (1 + yV * yV / (xV * xV));
            }
            else if (System.Math.Abs(yV) > 1e-07)
            {
                t = ((yA - y0) / yV - (x0 - xA) * xV / (yV * yV)) / (1 + xV * xV / (yV * yV));
            }

            // A direction vector with both components at or below 1e-7 returns 0, which is the
            // line's start point.
            return t;
        }

        #endregion  // DropPerpendicular

        #region IntersectionPoint

        /// <summary>
        /// Calculates de point of intersection of two infinite lines
        /// </summary>
        /// <param name="x1">x coordinate of first point of first line</param>
        /// <param name="y1">y coordinate of first point of first line</param>
        /// <param name="x2">x coordinate of second point of first line</param>
        /// <param name="y2">y coordinate of second point of first line</param>
        /// <param name="x3">x coordinate of first point of second line</param>
        /// <param name="y3">y coordinate of first point of second line</param>
        /// <param name="x4">x coordinate of second point of second line</param>
        /// <param name="y4">y coordinate of second point of second line</param>
        /// <param name="xs">x-coordinate of point of intersection of the two lines</param>
        /// <param name="ys">y-coordinate of point of intersection of the two lines</param>
        /// <returns>if the operation was completed succesfully</returns>
        public static bool IntersectionPoint(
            double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, out double xs, out double ys)
        {
            xs = x1;
            ys = y1;

            double denominator = (y4 - y3) * (x2 - x1) - (y2 - y1) * (x4 - x3);
            // A near-zero denominator means the lines are parallel or one of them has no length.
            // xs and ys then keep the first point (x1, y1).
            if (System.Math.Abs(denominator) < (1.0E-15))
            {
                return false;
            }

            xs = ((x4 - x3) * (x2 * y1 - x1 * y2) - (x2 - x1) * (x4 * y3 - x3 * y4)) / denominator;
            ys = ((y1 - y2) * (x4 * y3 - x3 * y4) - (y3 - y4) * (x2 * y1 - x1 * y2)) / denominator;

            return true;
        } // IntersectionPoint

        #endregion  // IntersectionPoint

        #region Normalize

        /// <summary>
        /// Normalizes a vector
        /// </summary>
        /// <param name="x">x coordinate of vector</param>
        /// <param name="y">y coordinate of vector</param>
        public static bool Normalize(ref double x, ref double y)
        {
            double normdist = System.Math.Sqrt(x * x + y * y);
            // A vector no longer than 1e-15 is left unchanged and the method returns false.
            if (normdist > 1.0E-15)
            {
                x = x / normdist;
                y = y / normdist;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion  // Normalize

        #region Distance

        /// <summary>
        /// calculates tthe distance between two points
        /// </summary>
        /// <param name="x1">the x coordinate of the first point</param>
        /// <param name="y1">the y coordinate of the first point</param>
        /// <param name="x2">the x coordinate of the second point</param>
        /// <param name="y2">the y coordinate of the second point</param>
        /// <returns>the distance between two points</returns>
        public static double Distance(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;

            return System.Math.Sqrt(dx * dx + dy * dy);
        } // Distance

        #endregion  // Distance

        #region Scale

        /// <summary>
        /// calculates a vector of given length parallel to the given vectory
        /// </summary>
        /// <param name="x">the x coordinate of the given vector</param>
        /// <param name="y">the y coordinate of the given vector</param>
        /// <param name="length">the length of the resulting vector</param>
        /// <returns>if the operation was succesfll or not</returns>
        public static bool Scale(ref double x, ref double y, double length)
        {
            double normdist = System.Math.Sqrt(x * x + y * y);

            if (normdist > 1.0E-15)
            {
                x = x / normdist;        //normalizes the vector
                x = x * length;
                y = y / normdist;
                y = y * length;

                return true;
            }
            else
            {
                return false;
            }
        } // Scale

        #endregion  // Scale

        #region OrthogonalVector

        /// <summary>
        /// Calculates the orthogonal vector to the given one
        /// </summary>
        /// <param name="x">x coordinate of the input vector</param>
        /// <param name="y">y coordinate of the input vector</param>
        /// <param name="xO">x coordinate of the output vector</param>
        /// <param name="yO">Y coordinate of the output vector</param>
        /// 
        public static void OrthogonalVector(double x, double y, out double xO, out double yO)
        {
            // The input is rotated by +90 degrees. For example, (1,0) becomes (0,1).
            double t = x;

            xO = -y;
            yO = t;
        } // OrthogonalVector

        #endregion  // OrthogonalVector

        #region ExtendLine

        /// <summary>
        /// Extends the given line in both directions (start and end by the given distance)
        /// </summary>
        /// <param name="x1">x coordinate of the startpoint of the input line</param>
        /// <param name="y1">y coordinate of the startpoint of the input line</param>
        /// <param name="x2">x coordinate of the startpoint of the input line</param>
        /// <param name="y2">y coordinate of the startpoint of the input line</param>
        /// <param name="extension">the distance by which the vector is extended</param>
        public static void ExtendLine(ref double x1, ref double y1, ref double x2, ref double y2, double extension)
        {
            double deltax = x2 - x1;
            double deltay = y2 - y1;

            // A line of zero length makes length 0, so the division gives NaN or infinity.
            double length = System.Math.Sqrt(deltax * deltax + deltay * deltay);

            deltax = deltax * extension / length;
            deltay = deltay * extension / length;

            // Each end moves outward by the extension along the line. For (0,0)-(10,0) extended by
            // 1, the line becomes (-1,0)-(11,0).
            x1 = x1 - deltax;
            x2 = x2 + deltax;
            y1 = y1 - deltay;
            y2 = y2 + deltay;
        }

        #endregion  // ExtendLine

        #region Mirror

        /// <summary>
        /// Mirrors the given point vector at the given mirroring vector.
        /// </summary>
        /// <param name="x">x coordinate of the point</param>
        /// <param name="y">y coordinate of the point</param>
        /// <param name="vx">x coordinate of the mirroring vector</param>
        /// <param name="vy">y coordinate of the mirroring vector</param>
        public static void Mirror(ref double x, ref double y, double vx, double vy)
        {
            // A mirroring vector of length below 1e-15 leaves the point unchanged.
            double n = System.Math.Sqrt(vx * vx + vy * vy);
            if (n < 1.0E-15)
            {
                return;
            }

            vx = vx / n;
            vy = vy / n;

            // This is the Householder reflection I - 2vvᵀ, which reflects across the line
            // perpendicular to v. For v (1,0), the point (3,4) becomes (-3,4).
            double nx = x * (1 - 2 * vx * vx) - y * (2 * vx * vy);
            double ny = x * (-2 * vx * vy) + y * (1 - 2 * vy * vy);

            x = nx;
            y = ny;
        }

        #endregion  // Mirror
    }
}
