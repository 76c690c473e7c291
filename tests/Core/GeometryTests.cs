using System.Collections.Generic;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using BrareRio.Utils;
using Xunit;
using Units = BrareRio.Utils.Units;

namespace BrareRio.Tests.Core
{
    public class GeometryTests
    {
        private static readonly List<XYZ> LShape = new List<XYZ>
        {
            new XYZ(0, 0, 2), new XYZ(4, 0, 2), new XYZ(4, 1, 2), new XYZ(1, 1, 2), new XYZ(1, 4, 2), new XYZ(0, 4, 2)
        };

        [Fact]
        public void PointInRegionTellsTheNotchOfAnLShapeFromItsInside()
        {
            Assert.True(CurveGeometryHelper.isPointInPlanarRegion(new XYZ(0.5, 3, 2), LShape));
            Assert.False(CurveGeometryHelper.isPointInPlanarRegion(new XYZ(3, 3, 2), LShape));
        }

        [Fact]
        public void CentreOfGravityOfAnLShapeIsWeightedByArea()
        {
            XYZ centre = GeometryHelper.calculateCenterOfGravityOfPolygon(LShape);

            // Two rectangles: 4 x 1 centred at (2, 0.5) and 1 x 3 centred at (0.5, 2.5).
            Assert.True(centre.IsAlmostEqualTo(new XYZ((4 * 2 + 3 * 0.5) / 7, (4 * 0.5 + 3 * 2.5) / 7, 2), 1e-9));
        }

        [Fact]
        public void ReversedCurvesAreChainedIntoOneLoop()
        {
            var curves = new List<Curve>
            {
                Line.CreateBound(new XYZ(0, 0, 0), new XYZ(1, 0, 0)),
                Line.CreateBound(new XYZ(1, 1, 0), new XYZ(1, 0, 0)),
                Line.CreateBound(new XYZ(1, 1, 0), new XYZ(0, 0, 0)),
            };

            IList<Curve> loop = CurveGeometryHelper.makeContiguous(curves);

            Assert.Equal(3, loop.Count);
            for (int i = 0; i < loop.Count; i++)
                Assert.True(loop[i].GetEndPoint(1).IsAlmostEqualTo(loop[(i + 1) % loop.Count].GetEndPoint(0)));
        }

        [Fact]
        public void UnitsConvertMetresAndDegreesToInternalUnits()
        {
            Assert.Equal(10.0, Units.m2ft(3.048), 9);
            Assert.Equal(3.048, Units.fromInternal(10.0, UnitTypeId.Meters), 9);
            Assert.Equal(System.Math.PI / 2, Units.deg2rad(90.0), 12);
            Assert.True(Units.pt2m(new XYZ(10, 0, -10)).IsAlmostEqualTo(new XYZ(3.048, 0, -3.048), 1e-12));
        }
    }
}
