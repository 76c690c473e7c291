namespace BrareRio.WPF.Math.Geo
{
    /// <summary>
    /// A bounded straight line: Start, a unit Direction and a Length. A value type, so the
    /// in-place members (TrimStart, TrimEnd, Length) change only the copy they are called on.
    /// </summary>
    public struct Line2D
    {
        public Point2D Start;
        public Vector2D Direction;
        public double Length;

        public Line2D(Point2D start, Point2D end)
        {
            Start = start;
            Direction = new Vector2D(start, end);
            Length = Direction.Length;
            Direction.Normalize();
        }

        public Line2D(double x1, double y1, double x2, double y2)
            : this(new Point2D(x1, y1), new Point2D(x2, y2))
        { }

        public Line2D(Point2D start, Vector2D direction, double length)
        {
            Start = start;
            Direction = direction.Normalized();
            Length = length;
        }

        /// <summary>
        /// 0 gives the start, any other index the end point.
        /// </summary>
        public Point2D GetEndPoint(int index)
        {
            return index == 0 ? Start : GetPoint(Length);
        }

        /// <summary>
        /// The point at distance s from the start along the direction.
        /// </summary>
        public Point2D GetPoint(double s)
        {
            return new Point2D(Start.X + Direction.X * s, Start.Y + Direction.Y * s);
        }

        /// <summary>
        /// Moves the start by d towards the end; a negative d extends the line at its start.
        /// </summary>
        public void TrimStart(double d)
        {
            Start = GetPoint(d);
            Length -= d;
        }

        /// <summary>
        /// Shortens the line by d at its end; a negative d extends it.
        /// </summary>
        public void TrimEnd(double d)
        {
            Length -= d;
        }

        public Line2D TrimmedAtStart(double d)
        {
            var l = this;
            l.TrimStart(d);
            return l;
        }

        public Line2D TrimmedAtEnd(double d)
        {
            var l = this;
            l.TrimEnd(d);
            return l;
        }

        public Line2D Reverted()
        {
            return new Line2D(GetEndPoint(1), Direction.Reversed(), Length);
        }

        public Line2D Moved(Vector2D move)
        {
            return new Line2D(new Point2D(Start.X + move.X, Start.Y + move.Y), Direction, Length);
        }

        public override string ToString()
        {
            return Start + " -> " + GetEndPoint(1);
        }
    }
}
