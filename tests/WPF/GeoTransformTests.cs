/*
 * Tests the 2D and 3D transform and geometry types: the order in which composed transforms apply,
 * rotation about a fixed point, vector rotation and cross product, plane distances and
 * projections, projection of extruded solids, bounding boxes, and the tolerance-based point
 * comparers.
 */
using System.Linq;
using BrareRio.WPF.Math.Geo;
using Xunit;

namespace BrareRio.Tests.WPF
{
    public class GeoTransformTests
    {
        [Fact]
        public void Transform2DProductAppliesTheRightOperandFirst()
        {
            // The right operand acts first: (1, 0) is turned a quarter to (0, 1) and then moved 10
            // in X to (10, 1), where the other order would give (0, 11).
            var t = Transform2D.CreateTranslation(10, 0) * Transform2D.CreateRotation(Angle.Angle_PI_2);

            var p = t.Transformed(new Point2D(1, 0));
            Assert.Equal(10.0, p.X, 9);
            Assert.Equal(1.0, p.Y, 9);
            Assert.Equal(2.0, Transform2D.CreateScale(2).Transform(1.0), 9);
        }

        [Fact]
        public void Transform3DRotationAboutAFixedPointMapsOneBasisOntoTheOther()
        {
            // The rotation turns the first pair of axes onto the second about (1, 1, 0), so the
            // offset (1, 0, 0) of (2, 1, 0) becomes (0, 1, 0), landing at (1, 2, 0).
            var t = Transform3D.CreateRotation(new Point3D(1, 1, 0), Vector3D.BasisX, Vector3D.BasisY, Vector3D.BasisY, Vector3D.BasisX.Reversed());

            var fix = t.OfPoint(new Point3D(1, 1, 0));
            Assert.True(fix == new Point3D(1, 1, 0));
            var p = t.OfPoint(new Point3D(2, 1, 0));
            Assert.Equal(1.0, p.X, 9);
            Assert.Equal(2.0, p.Y, 9);
            // A zero axis cannot define a rotation, so none is made.
            Assert.Null(Transform3D.CreateRotation(new Point3D(), new Vector3D(0, 0, 0), Vector3D.BasisY, Vector3D.BasisY, Vector3D.BasisX));
            Assert.Equal(1.0, Transform3D.CreateRotationZ(Angle.Angle_PI_2).Rotation.M(1, 0), 9);
        }

        [Fact]
        public void VectorsRotateCounterclockwiseAndReportTheirAngle()
        {
            var v = new Vector2D(1, 0);
            v.Rotate(Angle.Angle_3PI_4);

            Assert.Equal(135.0, v.Angle.Deg, 3);
            Assert.Equal(Vector2D.SenseOfRotation.Clockwise, v.RotationalDirection(new Vector2D(1, 0)));
            // The * operator on 3D vectors is the cross product: X × Y = Z.
            var w = Vector3D.BasisX * Vector3D.BasisY;
            Assert.True(w == Vector3D.BasisZ);
            // The second input (1, 3, 0) loses its part along (2, 0, 0) and is normalized to +Y,
            // and the remaining axis comes out as +Z.
            var b = Basis3D.CreateOrthonormalBasis(new Vector3D(2, 0, 0), new Vector3D(1, 3, 0));
            Assert.True(b.V == Vector3D.BasisY);
            Assert.True(b.W == Vector3D.BasisZ);
        }

        [Fact]
        public void PlaneGivesSignedDistanceAndFootPoint()
        {
            var plane = Plane3D.Create(new Vector3D(0, 0, 2), 1.0);
            var foot = new Point3D();

            // The normal (0, 0, 2) with offset 1 gives the plane z = 1, so from (3, 4, 5) the
            // signed distance is 1 − 5 = −4 and the foot keeps x and y.
            double d = plane.Distance(new Point3D(3, 4, 5), ref foot);
            Assert.Equal(-4.0, d, 9);
            Assert.True(foot == new Point3D(3, 4, 1));
            // Projecting onto the YZ plane drops X, so (7, 2, 3) gives (2, 3).
            var uv = Plane3D.CreateYZ().GetProjectionPointUV(new Point3D(7, 2, 3));
            Assert.Equal(2.0, uv.X, 9);
            Assert.Equal(3.0, uv.Y, 9);
        }

        [Fact]
        public void ExtrudedSectionProjectsBackToItsOutline()
        {
            var section = new[] { new Point2D(0, 0), new Point2D(2, 0), new Point2D(2, 1), new Point2D(0, 1) };
            var solid = Model3D.CreateExtrudedSolid(10, section);
            // The section maps onto the YZ plane, so a shift along X leaves the projected faces
            // unchanged, point for point in the section's order.
            solid.Transform(Transform3D.CreateTranslation(5, 0, 0));

            var faces = solid.Project(Plane3D.CreateYZ());
            Assert.NotEmpty(faces);
            Assert.All(faces, f => Assert.True(f.SequenceEqual(section)));
            Assert.Null(Model3D.CreateExtrudedSolid(10, new Point2D[0]));
        }

        [Fact]
        public void ExtrudedSolidShowsItsFarCapToAPlaneFacingIt()
        {
            // Wound like the cuboid's section, so the near cap faces -X and the far cap +X.
            var section = new[] { new Point2D(0, 0), new Point2D(0, 1), new Point2D(2, 1), new Point2D(2, 0) };
            var solid = Model3D.CreateExtrudedSolid(10, section);

            var faces = solid.Project(Plane3D.CreateYZ());
            // Reversed winding leaves only the far cap facing the plane, and it is compared
            // without regard to point order.
            Assert.Single(faces);
            Assert.Equal(section.OrderBy(p => p.X).ThenBy(p => p.Y), faces[0].OrderBy(p => p.X).ThenBy(p => p.Y));
        }

        [Fact]
        public void BoundingBoxesGrowByPointsAndMargins()
        {
            var box = new BoundingBox2D(new Point2D(0, 0), new Point2D(10, 4));

            Assert.True(box.Contains(new Point2D(9, 3)));
            // The upper edge is excluded, so x = 10 lies outside the box 0..10.
            Assert.False(box.Contains(new Point2D(10, 3)));
            var square = box.ExtendedToSquare();
            // The 10 × 4 box grows to 10 × 10 about its centre y = 2, so Y runs from −3 to 7.
            Assert.Equal(-3.0, square.MinY, 9);
            Assert.True(box.Extended(1).Contains(new Point2D(10, 3)));
            var box3 = new BoundingBox3D(new Point3D(0, 0, 0), new Point3D(1, 1, 1)).Add(new Point3D(2, 3, 4));
            // Adding (2, 3, 4) stretches the unit box to 2 × 3 × 4 = 24.
            Assert.Equal(24.0, box3.Volumne(), 9);
        }

        [Fact]
        public void PointComparersOrderLeftToRightAndCompareWithinTheirPrecision()
        {
            var sorted = new[] { new Point2D(2, 0), new Point2D(1, 5), new Point2D(1, 1) }.OrderBy(p => p, new Point2DComparer()).ToList();

            Assert.True(sorted[0] == new Point2D(1, 1));
            Assert.True(sorted[2] == new Point2D(2, 0));
            // Points 0.05 apart compare equal within the precision 0.1.
            Assert.Equal(0, new Point2DComparer(0.1).Compare(new Point2D(0, 0), new Point2D(0.05, 0)));
            Assert.True(new Point2DEqualityComparer().Equals(new Point2D(1, 1), new Point2D(1, 1.000001)));
            Assert.False(new Point2DEqualityComparer().Equals(new Point2D(1, 1), new Point2D(1, 2)));
            // Mode X compares only X, so points with different Y values still match.
            Assert.True(new Point2DEqualityComparer(Point2DEqualityComparerMode.X).Equals(new Point2D(1, 1), new Point2D(1, 2)));
            Assert.False(new Point2DEqualityComparer(2, Point2DEqualityComparerMode.Y).Equals(new Point2D(1, 1), new Point2D(1, 1.02)));
        }

        [Fact]
        public void EqualityComparersMergeTheValuesTheyCallEqual()
        {
            // Wall thicknesses within 1 cm count as one section thickness.
            Assert.Equal(2, new[] { 0.2, 0.205, 0.3 }.Distinct(new BrareRio.WPF.Math.LengthEqualityComparer(1e-2)).Count());
            Assert.Single(new[] { new Point2D(1, 1), new Point2D(1, 2) }.Distinct(new Point2DEqualityComparer(Point2DEqualityComparerMode.X)));
        }
    }
}
