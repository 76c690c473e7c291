using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Analysis;
using BrareRio.Analysis.Data;
using BrareRio.Analysis.Exportables;
using Xunit;
using static BrareRio.Tests.Export.ExportModel;

namespace BrareRio.Tests.Export
{
    /// <summary>
    /// The design element of a wall core (walls 3 m high on one level, assigned to one core as the
    /// wall export reads it from the walls) and the section geometry built at its base, as the
    /// section mapping and the export take them, with the experimental line reinforcement or the
    /// default peripheral one.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class DesignElementExportablesFactoryTests
    {
        private static SectionGeometry CoreSection(bool experimental, double thickness, params ((double x, double y) a, (double x, double y) b)[] walls)
        {
            Document doc = NewProject(out _);
            Autodesk.Revit.DB.Material concrete = AddMaterial(doc, "C30/37", StructuralAssetClass.Concrete, 30);
            Level level = Level.Create(doc, 0);
            foreach (var w in walls)
            {
                Wall wall = AddWall(doc, concrete, thickness, w.a, w.b, 0, 3);
                wall.LevelId = level.Id;
                wall.AddParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, StorageType.Double, m(3));
            }
            ICollection<IExportable> exportables = new StructuralExportablesFactory(doc).createExportables(new MainSystemElementCollector(doc, true, false).collectElements());
            foreach (StructuralWallExportable wxe in exportables.OfType<StructuralWallExportable>())
                wxe.CoreWallAssignment = "Core 1";

            // the experimental mode is read once from the registry; the test sets it and puts it back
            FieldInfo mode = typeof(DesignElementExportablesFactory).GetField("_experimentalModeEnabled", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = mode.GetValue(null);
            mode.SetValue(null, (bool?)experimental);
            try
            {
                return new DesignElementExportablesFactory(doc).CreateExportables(exportables).OfType<DesignElementCoreExportable>().Single().SectionGeometryAtStart;
            }
            finally
            {
                mode.SetValue(null, saved);
            }
        }

        [Fact]
        public void TheWallReinforcementAreaIsThatOfRoundBarsPerMetre()
        {
            SectionGeometry section = CoreSection(false, 0.25, ((0, 0), (4, 0)));

            // bars of 12 mm every 15 cm: pi * 0.012² / 4 / 0.15 = 7.54 cm²/m
            CrossSectionPeriphericReinforcement bars = section.PeripheralReinforcements.First();
            Assert.Equal(Math.PI * 0.012 * 0.012 / 4 / 0.15, bars.As, 9);
        }

        [Fact]
        public void EachLoopOfACoreSectionIsClosedByItsOwnReinforcementLine()
        {
            // a wall on its own, then an L of a wall along x and one along y: two loops, the first
            // starting at the wall's end, the second at the L's corner
            SectionGeometry section = CoreSection(true, 0.25, ((0, 5), (4, 5)), ((0, 0), (4, 0)), ((4, 0), (4, 3)));

            List<CrossSectionLineReinforcement> lines = section.LineReinforcements.Where(l => l.LayerId == 0).ToList();
            // no line runs across from the lone wall to the L, and the L's wall along y (constant
            // local Z) carries a line on each face, the last closing the L's loop
            Assert.All(lines, l => Assert.True(Math.Abs(l.YA - l.YE) < 1e-6 || Math.Abs(l.ZA - l.ZE) < 1e-6));
            Assert.Equal(2, lines.Count(l => Math.Abs(l.ZA - l.ZE) < 1e-6));
        }

        [Fact]
        public void AStraightWallIsReinforcedAlongBothFaces()
        {
            SectionGeometry section = CoreSection(true, 0.25, ((0, 0), (4, 0)));

            // the loop runs round the wall from its end: one line on each face, 5 cm inside it
            List<CrossSectionLineReinforcement> lines = section.LineReinforcements.Where(l => l.LayerId == 0).ToList();
            Assert.Equal(new[] { -0.075, 0.075 }, lines.Select(l => Math.Round(l.YA, 6)).OrderBy(y => y));
        }

        [Fact]
        public void EveryBarPointOfAThickCoreIsReinforcedOnce()
        {
            // an L of two 0.9 m walls: at the inner corner the line reaches the corner without an
            // end piece, at the free ends it gets one
            SectionGeometry section = CoreSection(true, 0.9, ((0, 0), (4, 0)), ((4, 0), (4, 3)));

            var points = new List<(double, double)>();
            foreach (CrossSectionLineReinforcement l in section.LineReinforcements)
            {
                if ((l.DistributionType & CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedFromStart) != 0)
                    points.Add((Math.Round(l.YA, 3), Math.Round(l.ZA, 3)));
                if ((l.DistributionType & CrossSectionReinforcementLayout.DistributionTypeEnum.ActuallyReinforcedToEnd) != 0)
                    points.Add((Math.Round(l.YE, 3), Math.Round(l.ZE, 3)));
            }
            // each bar point once, the inner corner (x 3.60 m, y 0.40 m: 0.243 m, 0.743 m from the
            // section's centroid) among them
            Assert.Equal(points.Distinct().Count(), points.Count);
            Assert.Contains((0.243, 0.743), points);
        }
    }
}
