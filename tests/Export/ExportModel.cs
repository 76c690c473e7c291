using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using BrareRio.Analysis.Properties;
using BrareRio.DB;

namespace BrareRio.Tests.Export
{
    /// <summary>
    /// A saved project in the stand-in document whose analysis database is set up (as the project
    /// resources dialog leaves it), and the structural elements the tests place in it, in metres.
    /// </summary>
    internal static class ExportModel
    {
        internal static double m(double v) => UnitUtils.ConvertToInternalUnits(v, UnitTypeId.Meters);

        internal static XYZ P(double x, double y, double z) => new XYZ(m(x), m(y), m(z));

        /// <summary>A saved project frame.rvt in a new folder, active in a new session, with an active 3D view.</summary>
        internal static Document NewProject(out UIApplication uiApp)
        {
            uiApp = BrareRio.Tests.Analysis.SubsystemTests.NewProject(out Document doc);
            uiApp.ActiveUIDocument.Application = uiApp;
            var view = new View3D { Name = "3D / system" };
            doc.AddElement(view);
            doc.ActiveView = view;
            ICdb cdb = BrarerioDB.Instance(doc).Work;
            new BrarerioCdbInitializer(cdb).Initialize(DesignCodeProvider.Create(DesignCodeCountry.Germany), GravityDirectionEnum.AxisZ, "Frame", 1000);
            return doc;
        }

        /// <summary>A material with a structural asset of the given class and strength (N/mm²).</summary>
        internal static Material AddMaterial(Document doc, string name, StructuralAssetClass assetClass, double strength)
        {
            var asset = new StructuralAsset(name, assetClass)
            {
                ConcreteCompression = UnitUtils.ConvertToInternalUnits(strength, UnitTypeId.NewtonsPerSquareMillimeter),
                MinimumYieldStress = UnitUtils.ConvertToInternalUnits(strength, UnitTypeId.NewtonsPerSquareMillimeter),
            };
            var set = new PropertySetElement(asset);
            doc.AddElement(set);
            var material = new Material { Name = name, StructuralAssetId = set.Id };
            doc.AddElement(material);
            return material;
        }

        private static void SetMaterial(Element e, Material material)
        {
            if (material != null)
                e.AddParameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, StorageType.ElementId, material.Id);
        }

        /// <summary>The analytical surface of an element: its outline as loose curves.</summary>
        private static void AddSurface(Document doc, Element e, params XYZ[] outline)
        {
            var am = new AnalyticalModelSurface(e.Id);
            doc.AddElement(am);
            for (int i = 0; i < outline.Length; i++)
            {
                Line edge = Line.CreateBound(outline[i], outline[(i + 1) % outline.Length]);
                edge.Reference = new Reference(am);
                am.GeometryObjects.Add(edge);
                am.Curves.Add(edge);
            }
        }

        private static void StoreAreaProperties(Element e, ESAreaProperties.AreaMemberType kind, double thickness)
        {
            using (var t = new Transaction(e.Document, "properties"))
            {
                t.Start();
                new PropertyManager(e.Document).StoreProperties(e, new ESAreaProperties { MemberType = kind, Thickness = m(thickness) });
                t.Commit();
            }
        }

        internal static Floor AddSlab(Document doc, Material material, double thickness, double z, params (double x, double y)[] corners)
        {
            var floor = new Floor();
            floor.AddParameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, StorageType.Integer, 1);
            SetMaterial(floor, material);
            doc.AddElement(floor);
            AddSurface(doc, floor, corners.Select(c => P(c.x, c.y, z)).ToArray());
            StoreAreaProperties(floor, ESAreaProperties.AreaMemberType.Slab, thickness);
            return floor;
        }

        internal static Wall AddWall(Document doc, Material material, double thickness, (double x, double y) a, (double x, double y) b, double bottom, double top)
        {
            var wall = new Wall { Location = new LocationCurve(Line.CreateBound(P(a.x, a.y, bottom), P(b.x, b.y, bottom))), Width = m(thickness) };
            SetMaterial(wall, material);
            doc.AddElement(wall);
            AddSurface(doc, wall, P(a.x, a.y, bottom), P(b.x, b.y, bottom), P(b.x, b.y, top), P(a.x, a.y, top));
            StoreAreaProperties(wall, ESAreaProperties.AreaMemberType.Wall, thickness);
            return wall;
        }

        /// <summary>A box solid over the rectangle around the point, from bottom to top.</summary>
        internal static Solid Box((double x, double y) at, double dx, double dy, double bottom, double top)
        {
            double hx = dx / 2, hy = dy / 2;
            var profile = CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(P(at.x - hx, at.y - hy, bottom), P(at.x + hx, at.y - hy, bottom)),
                Line.CreateBound(P(at.x + hx, at.y - hy, bottom), P(at.x + hx, at.y + hy, bottom)),
                Line.CreateBound(P(at.x + hx, at.y + hy, bottom), P(at.x - hx, at.y + hy, bottom)),
                Line.CreateBound(P(at.x - hx, at.y + hy, bottom), P(at.x - hx, at.y - hy, bottom)),
            });
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, XYZ.BasisZ, m(top - bottom));
        }

        /// <summary>A vertical column with a square section of the given width, as a solid of its own.</summary>
        internal static FamilyInstance AddColumn(Document doc, Material material, double width, (double x, double y) at, double bottom, double top)
        {
            var column = new FamilyInstance
            {
                StructuralType = StructuralType.Column,
                Location = new LocationPoint(P(at.x, at.y, bottom)),
                Symbol = new FamilySymbol { Name = "Column " + (int)(width * 100) },
            };
            SetMaterial(column, material);
            column.GeometryObjects.Add(Box(at, width, width, bottom, top));
            doc.AddElement(column);
            var am = new AnalyticalModelColumn(column.Id);
            am.Curves.Add(Line.CreateBound(P(at.x, at.y, bottom), P(at.x, at.y, top)));
            doc.AddElement(am);
            return column;
        }

        /// <summary>A uniform area load (kN/m², downward) over a rectangle at height z, in a new load case of the nature.</summary>
        internal static AreaLoad AddAreaLoad(Document doc, string nature, string loadCase, double kNm2, double z, double x0, double y0, double x1, double y1)
        {
            LoadNature ln = LoadNature.Create(doc, nature);
            // the load case and its subcategory, which the views show or hide
            Category sub = doc.Settings.Categories.NewSubcategory(doc.Settings.Categories.get_Item(BuiltInCategory.OST_LoadCases), loadCase);
            LoadCase lc = LoadCase.Create(doc, loadCase, ln.Id, sub.Id);
            XYZ[] c = { P(x0, y0, z), P(x1, y0, z), P(x1, y1, z), P(x0, y1, z) };
            var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(c[i], c[(i + 1) % 4])).ToList());
            XYZ force = new XYZ(0, 0, UnitUtils.ConvertToInternalUnits(-kNm2, UnitTypeId.KilonewtonsPerSquareMeter));
            // the same force at three corners
            AreaLoad load = AreaLoad.Create(doc, new List<CurveLoop> { loop }, new List<XYZ> { force, force, force }, new List<int> { 0, 1, 2 }, new List<int> { 0, 0, 0 }, null);
            load.LoadCaseId = lc.Id;
            return load;
        }
    }
}
