using System;
using System.Collections.Generic;
using System.Linq;
using BrareRio.WPF.Math.Geo;
namespace BrareRio.WPF.Sketch
{
	/// <summary>
	/// This classes implements a quad tree to organize spacial pick points. It
	/// supperts the unique (hash) code scheme. Use the "GetObject" method to
	/// retrieve objects gthat belong to a single pick point.
	/// </summary>
	public class SnapPointPool
	{
		/// <summary>
		/// The time base is created lazily on first use, so every timestamp counts milliseconds
		/// from the first access in this process and not from the start of the program.
		/// </summary>
		private static DateTime? _timeBase = null;
		private readonly Cell _root;

		/// <summary>
		/// Time reference (point zero)
		/// </summary>
		private static DateTime TimeBase
		{
			get
			{
				if (!_timeBase.HasValue)
					_timeBase = new DateTime(DateTime.Now.Ticks);
				return _timeBase.Value;
			}
		}

		/// <summary>
		/// Current timestamp 
		/// </summary>
		public static int CurrentTimestamp
		{
			get
			{
				var delta = new TimeSpan(DateTime.Now.Ticks - TimeBase.Ticks);
				// The cast to int wraps once more than int.MaxValue milliseconds, about 24.8 days,
				// have passed since the time base was set.
				return (int) delta.TotalMilliseconds;
			}
		}
		/// <summary>
		/// Instantiate 
		/// </summary>
		/// <param name="initial_area">Maximum pickable area</param>
		public SnapPointPool(BoundingBox2D initial_area)
		{
			_root = Cell.CreateRoot(initial_area);
		}

		public void Add(double x, double y, object obj)
		{
			_root.Add(new SnapPointObject(x, y, obj));
		}

		public void Add(Point2D point, object obj)
		{
			_root.Add(new SnapPointObject(point.X, point.Y, obj));
		}

		public void Add(IEnumerable<SnapPointObject> snappoints)
		{
			if (snappoints != null)
			{
				foreach (var snappoint in snappoints)
				{
					_root.Add(snappoint);
				}
			}
		}

		/// <summary>
		/// Returns an array of objects located on a pick point. All pick point
		/// are checked if they are located within OverlapTol.
		/// </summary>
		/// <param name="point">point to look for</param>
		/// <returns>array of objects or null</returns>
		public object[] GetObjects(Point2D point)
		{
			return _root.GetObjects(point, new Point2DComparer());
		}

		/// <summary>
		/// Returns an array of objects located on a pick point. All pick point
		/// are checked if they are located within OverlapTol.
		/// </summary>
		/// <param name="point">point to look for</param>
		/// <returns>array of objects or null</returns>
		public object[] GetObjects(Point2D point, Point2DComparer comparer)
		{
			if (comparer == null) { throw new ArgumentNullException("comparer"); }

			return _root.GetObjects(point, comparer);
		}

		public SnapPointObject[] GetPointObjects(Point2D point, Point2DComparer comparer)
		{
			if (comparer == null) { throw new ArgumentNullException("comparer"); }

			return _root.GetPointObjects(point, comparer);
		}

		public List<SnapPointObject> ToList()
		{
			var snappoints = new HashSet<SnapPointObject>();
			_root.PointObjectsToList(snappoints);

			return snappoints.ToList();
		}

		/// <summary>
		/// Remove objects that matches a given point.
		/// </summary>
		/// <param name="point">point to remove objects</param>
		/// <param name="refobj">reference object</param>
		/// <param name="comparer">compares two geometries</param>
		public void Remove(Point2D point, object refobj, Point2DComparer comparer)
		{
			if (comparer == null) { throw new ArgumentNullException("comparer"); }

			_root.Remove(point, refobj, comparer);
		}

		/// <summary>
		/// Remove objects that matches a given reference object.
		/// </summary>
		/// <param name="refobj">reference object</param>
		/// <param name="comparer">compares two objects</param>
		public void Remove(object refobj, IEqualityComparer<object> comparer)
		{
			if (comparer == null) { throw new ArgumentNullException("comparer"); }

			_root.Remove(refobj, comparer);
		}

		/// <summary>
		/// Remove all objects
		/// </summary>
		public void RemoveAll()
		{
			_root.RemoveAll();
		}

		/// <summary>
		/// Returns true if there are pick points
		/// </summary>
		public bool HasItems
		{
			// The root is assigned once in the constructor and is never null. Child cells may
			// remain after all points are removed, so the stored pick points are counted.
			get { return _root != null && ToList().Count > 0; }
		}

		/// <summary>
		/// internal representation of a pick point with timestamp and order
		/// </summary>
		public class SnapPointObject
		{
			/// <summary>
			/// 2D point the pick points are based on.
			/// </summary>
			private readonly Point2D _point;
			/// <summary>
			/// Reference object.
			/// </summary>
			private readonly object _object = null;
			/// <summary>
			/// Timestamp when the pick point was last touched (re- added)
			/// </summary>
			private int _timestamp;

			/// <summary>
			/// 2D point the pick points are based on.
			/// </summary>
			public Point2D Point
			{
				get { return _point; }
			}

			/// <summary>
			/// Reference object.
			/// </summary>
			public object Object
			{
				get { return _object; }
			}

			/// <summary>
			/// Order. Used to force diaplay order (pick finalizer uses depths
			/// subtraction to overwrites values set here)
			/// </summary>
			public int Order { get; set; } = 0;

			/// <summary>
			/// Timestamp when the pick point was last touched (re- added)
			/// </summary>
			public int Timestamp
			{
				get { return _timestamp; }
			}

			/// <summary>
			/// Set timestamp to current date.
			/// </summary>
			public void Touch()
			{
				_timestamp = CurrentTimestamp;
			}

			/// <summary>
			/// Instantiate a new pick point with the given details.
			/// </summary>
			/// <param name="point"></param>
			/// <param name="obj"></param>
			public SnapPointObject(Point2D point, object obj)
			{
				this._point = point;
				this._object = obj;
				this._timestamp = CurrentTimestamp;
			}

			/// <summary>
			/// Instantiate a new pick point with the given details.
			/// </summary>
			/// <param name="x"></param>
			/// <param name="y"></param>
			/// <param name="obj"></param>
			public SnapPointObject(double x, double y, object obj)
			{
				// The point is assigned field by field, which only works because Point2D is a
				// struct whose X and Y can be set. A readonly field may still be written inside a
				// constructor.
				this._point.X = x;
				this._point.Y = y;
				this._object = obj;
				this._timestamp = CurrentTimestamp;
			}
		}

        /// <summary>
        /// A cell holds either snap points (a leaf) or exactly four child cells, never a mix. The
        /// type of the first entry decides which case applies.
        /// </summary>
        public class Cell
        {
            /// <summary>
            /// Pick points and/or cell.
            /// </summary>
            private List<object> _objects = new List<object>();

            /// <summary>
            /// Depth in QuadTree
            /// </summary>
            private readonly int _depth;

            /// <summary>
            /// Boundary of this section.
            /// </summary>
            private readonly BoundingBox2D _box;

            /// <summary>
            /// Private constructor
            /// </summary>
            /// <param name="initial_area">boundary of this section</param>
            /// <param name="depth">depth of this cell in the quad tree</param>
            private Cell(BoundingBox2D initial_area, int depth)
            {
                _box = initial_area.Clone() as BoundingBox2D;
                _depth = depth;
            }

            /// <summary>
            /// Create a new root cell
            /// </summary>
            /// <param name="initial_area">Pick points must be located within the
            /// given boundary.</param>
            /// <returns>new root cell</returns>
            public static Cell CreateRoot(BoundingBox2D initial_area)
            {
                return new Cell(initial_area, 0);
            }

            public bool IsEmpty
            {
                get { return _objects.Count == 0; }
            }

            public bool ContainsPickPoints
            {
                // An empty cell counts as not holding pick points, so callers treat it as having
                // no children, and the child loops run over nothing.
                get { return _objects.FirstOrDefault() is SnapPointObject; }
            }

            /// <summary>
            /// Add a new point. If pick point lays on this cell it will be added.
            /// </summary>
            /// <param name="obj">picking point</param>
            /// <returns>cell to which the picking point was added.</returns>
            public Cell Add(SnapPointObject obj)
            {
                // Points outside this cell's box are rejected here. A point outside the root's
                // initial area is silently dropped and never stored.
                if (!_box.Contains(obj.Point))
                    return null;

                if (_objects.Count == 0 || ContainsPickPoints)
                {
                    _objects.Add(obj);

                    // A leaf splits once it holds more than 50 points. At depth 10 it never splits
                    // again, so many points at one spot cannot cause endless splitting.
                    if (_objects.Count > 50 && _depth < 10)
                    {
                        // The children overlap by DEps, so a point near a split line lands in
                        // every child whose box contains it. That is why a point can be stored
                        // more than once.
                        Quarter(Precision.DEps);
                    }

                    return this;
                }

                var added = false;
                foreach (Cell child in _objects.Cast<Cell>())
                {
                    // The loop offers the point to all four children without stopping at the first
                    // match, because the boxes overlap and a border point belongs to each of them.
                    added |= child.Add(obj) != null;
                }

                return added ? this : null;
            }

            private void Quarter(double overlap)
            {
                if (this.ContainsPickPoints)
                {
                    // The parent box is widened by the overlap, then each half is widened again at
                    // the middle line. For a box from 0 to 10 with overlap 1e-5, the left child
                    // spans -1e-5 to 5.00001.
                    var minX = _box.MinX - overlap;
                    var minY = _box.MinY - overlap;
                    var maxX = _box.MaxX + overlap;
                    var maxY = _box.MaxY + overlap;

                    var x3 = 0.5 * (minX + maxX);
                    var y3 = 0.5 * (minY + maxY);
                    var depth = _depth + 1;

                    // The points are copied before clearing the list, because the list is reused
                    // to hold the four new child cells.
                    var old = _objects.ToList();

                    _objects.Clear();
                    _objects.Capacity = 4;

                    _objects.Add(new Cell(new BoundingBox2D(minX, minY, x3 + overlap, y3 + overlap), depth));
                    _objects.Add(new Cell(new BoundingBox2D(x3 - overlap, minY, maxX, y3 + overlap), depth));
                    _objects.Add(new Cell(new BoundingBox2D(x3 - overlap, y3 - overlap, maxX, maxY), depth));
                    _objects.Add(new Cell(new BoundingBox2D(minX, y3 - overlap, x3 + overlap, maxY), depth));

                    foreach (SnapPointObject po in old.Cast<SnapPointObject>())
                    {
                        foreach (Cell child in _objects.Cast<Cell>())
                        {
                            child.Add(po);
                        }
                    }
                }
            }

            /// <summary>
            /// True if the point lies inside this box or the comparer matches it with the box's
            /// nearest point, so a point stored here may match it.
            /// </summary>
            private bool IsWithinReach(Point2D point, Point2DComparer comparer)
            {
                return _box.Contains(point) || comparer.Compare(new Point2D(
                    System.Math.Min(System.Math.Max(point.X, _box.MinX), _box.MaxX),
                    System.Math.Min(System.Math.Max(point.Y, _box.MinY), _box.MaxY)), point) == 0;
            }

            /// <summary>
            /// Get an array of objects on a given point.
            /// </summary>
            /// <param name="point">point to find objects</param>
            /// <returns>array of objects or null</returns>
            public object[] GetObjects(Point2D point, Point2DComparer comparer)
            {
                // The query point must lie inside this box or within the comparer's radius of it.
                if (!IsWithinReach(point, comparer))
                    return null;

                if (ContainsPickPoints)
                {
                    return _objects.Cast<SnapPointObject>()
                        .Where(ppo => comparer.Compare(ppo.Point, point) == 0).Select(ppo => ppo.Object)
                        .ToArray();
                }

                // Every child within reach is searched: a radius wider than the small overlap can
                // match points that only the neighbouring child holds. Copies held by several
                // children count once.
                object[] found = null;
                foreach (Cell child in _objects.Cast<Cell>())
                {
                    var result = child.GetObjects(point, comparer);
                    if (result != null) { found = found == null ? result : found.Union(result).ToArray(); }
                }

                return found;
            }

            /// <summary>
            /// Get an array of objects on a given point.
            /// </summary>
            /// <param name="point">point to find objects</param>
            /// <returns>array of objects or null</returns>
            public object[] GetObjects(Point2D point)
            {
                return GetObjects(point, new Point2DComparer());
            }

            /// <summary>
            /// Get an array of pick points on a given point.
            /// </summary>
            /// <param name="point">point to find objects</param>
            /// <returns>array of pick points or null</returns>
            public SnapPointObject[] GetPointObjects(Point2D point, Point2DComparer comparer)
            {
                if (!IsWithinReach(point, comparer))
                    return null;

                if (ContainsPickPoints)
                {
                    return _objects.Cast<SnapPointObject>().Where(ppo => (comparer.Compare(ppo.Point, point) == 0)).ToArray();
                }

                SnapPointObject[] found = null;
                foreach (Cell child in _objects.Cast<Cell>())
                {
                    var result = child.GetPointObjects(point, comparer);
                    if (result != null) { found = found == null ? result : found.Union(result).ToArray(); }
                }

                return found;
            }

            /// <summary>
            /// The result is a HashSet, so points stored in several overlapping children appear
            /// only once. This relies on SnapPointObject using reference equality.
            /// </summary>
            public void PointObjectsToList(HashSet<SnapPointObject> snappoints)
            {
                if (ContainsPickPoints)
                {
                    _objects.ForEach(o => snappoints.Add(o as SnapPointObject));
                    return;
                }

                foreach (Cell child in _objects.Cast<Cell>())
                {
                    child.PointObjectsToList(snappoints);
                }
            }

            /// <summary>
            /// Remove objects that matches a given point.
            /// </summary>
            /// <param name="point">point to remove objects</param>
            /// <param name="refobj">reference object</param>
            /// <param name="comparer">compares two geometries</param>
            public void Remove(Point2D point, object refobj, Point2DComparer comparer)
            {
                // The reach check limits removal to the matching branch. Every child within reach is
                // visited, so duplicate copies are removed too.
                if (!IsWithinReach(point, comparer))
                    return;

                if (ContainsPickPoints)
                {
                    // When refobj is null, all points matching the location are removed, whatever
                    // object they refer to.
                    if (refobj != null)
                    {
                        _objects.RemoveAll(obj => (obj is SnapPointObject) &&
                            (comparer.Compare(((SnapPointObject)obj).Point, point) == 0) && refobj.Equals(((SnapPointObject)obj).Object));
                    }
                    else
                    {
                        _objects.RemoveAll(obj => (obj is SnapPointObject) &&
                            (comparer.Compare(((SnapPointObject)obj).Point, point) == 0));
                    }

                    return;
                }

                foreach (Cell child in _objects.Cast<Cell>())
                {
                    child.Remove(point, refobj, comparer);
                }
            }

            /// <summary>
            /// Remove objects that matches a given reference object.
            /// </summary>
            /// <param name="refobj">reference object</param>
            /// <param name="comparer">compares two objects</param>
            public void Remove(object refobj, IEqualityComparer<object> comparer)
            {
                // A null reference object removes nothing. Unlike removal by point, this walks
                // every cell, because the object could be stored anywhere.
                if (refobj == null) { return; }

                if (ContainsPickPoints)
                {
                    _objects.RemoveAll(obj =>
                        (obj is SnapPointObject) &&
                            (comparer.Equals(((SnapPointObject)obj).Object, refobj)));
                    return;
                }

                foreach (Cell child in _objects.Cast<Cell>())
                {
                    child.Remove(refobj, comparer);
                }
            }

            /// <summary>
            /// Remove all objects from thios cell and clear it.
            /// </summary>
            public void RemoveAll()
            {
                // Only leaves are cleared. The child cells stay in place, so the tree keeps its
                // shape after all points are removed.
                if (ContainsPickPoints)
                {
                    _objects.Clear();
                    return;
                }

                foreach (Cell child in _objects.Cast<Cell>())
                {
                    child.RemoveAll();
                }
            }
        }
    }
}
