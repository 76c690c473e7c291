/*
 * Provides test code for a 3D preview context and several Revit test commands. TestPreview is a
 * singleton created on first access. Each NextScene call disposes the node it added last time,
 * then adds a newly generated node to the document scene, the global scene or a view scene, or
 * adds nothing. One command labels near-vertical rebars in the active view's scene and compares
 * their provided area with a required-area parameter. The other commands import results, or
 * extract a picked element's section geometry and cast rays up and down to find floors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;

using BrareRio.Analysis.Context3d;

namespace BrareRio.Analysis
{
	/// <summary>
	/// Singleton to test stuff
	/// </summary>
	public class TestPreview
	{
		/// <summary>
		/// Created lazily by the Instance getter, so every caller shares one scene index and one
		/// last-node record.
		/// </summary>
		private static TestPreview _instance = null;
		/// <summary>
		/// Cycles through 0 to 3. At 0 nothing is shown; at 1, 2 and 3 one generated node is on
		/// display.
		/// </summary>
		private int _sceneIdx = 0;

		/// <summary>
		/// Remembers the scene and node from the previous call so the next call can remove the node
		/// by name and dispose it.
		/// </summary>
		private Scene _lastScene = null;
		private Drawable _lastNode = null;
		
		public static TestPreview Instance
		{
			get
			{
				return _instance ?? (_instance = new TestPreview());
			}
		}

		private TestPreview()
		{
		}

		/// <summary>
		/// Advances the cycle. Tracing from 0, successive calls show the document scene, then the
		/// global scene, then the view scene, then nothing, because index 4 wraps back to 0.
		/// </summary>
		public void NextScene(View view)
		{
			//garbage collection
			if (_lastScene != null && _lastNode != null)
			{
				// Removal goes by Name, so each node's name must be set before it is added.
				_lastScene.Remove(_lastNode.Name);
				_lastNode.Dispose();
			}

			_sceneIdx++;
			if (_sceneIdx > 3) _sceneIdx = 0;

			if (_sceneIdx == 0)
			{
				// Clearing the references after cleanup keeps the next call from removing and
				// disposing the same node a second time.
				_lastScene = null;
				_lastNode = null;
			}

			if (_sceneIdx == 1)
			{
				//add new preview node
				var scene = Context3d.Context3d.Instance.GetDocumentScene(view.Document);
				var node = createExampleScene1();
				node.Name = "Node1";
				scene.Add(node);

				_lastScene = scene;
				_lastNode = node;
			}
			if (_sceneIdx == 2)
			{
				var scene = Context3d.Context3d.Instance.GetGlobalScene();
				var node = createExampleScene2();
				node.Name = "Node2";
				scene.Add(node);

				_lastScene = scene;
				_lastNode = node;
			}
			if (_sceneIdx == 3)
			{
				var scene = Context3d.Context3d.Instance.GetViewScene(view);
				var node = createExampleScene3();
				node.Name = "Node3";
				scene.Add(node);

				_lastScene = scene;
				_lastNode = node;
			}
		}


		/// <summary>
		/// Builds a 10×10×10 grid of 1000 drawables spaced 5 units apart. Each is a cube with
		/// probability 0.25, otherwise a random Arial glyph, with random rotation and scale.
		/// </summary>
		private DrawableNode createExampleScene1()
		{
			var node = new DrawableNode();
			var shape1 = BasicShapes.Cube();
			var shape2 = BasicShapes.Cube8();
			var shape3 = BasicShapes.Sphere();
			var shape4 = BasicShapes.Combined1();
			var font = FontServer.Instance.Get(BuildInFonts.Arial);

			int n = 10;
			double d = 5;
			var r = new Random();

			for (int x = 0; x < n; x++)
			{
				for (int y = 0; y < n; y++)
				{
					for (int z = 0; z < n; z++)
					{
						double f = r.NextDouble();
						var dr = new DrawableShape();

						if (f < 0.25)
						{
							dr.Shape = shape1;
						}
						else
						{
							// NextDouble lies in [0,1), so the cast gives 0 to 91, and adding 32
							// picks character codes 32 to 123.
							dr.Shape = font.GetShape((char)(32 + (int) (r.NextDouble() * 92)));
						}
						dr.Position = new XYZ(x*d, y*d, z*d);
						var trans1 = Transform.CreateRotation(XYZ.BasisX, r.NextDouble() * Math.PI * 2);
						var trans2 = Transform.CreateRotation(XYZ.BasisY, r.NextDouble() * Math.PI * 2);
						var trans3 = Transform.CreateRotation(XYZ.BasisZ, r.NextDouble() * Math.PI * 2);
						// Applied to a point, the rotation about X acts first, then Y, then Z.
						dr.Orientation = trans3 * trans2 * trans1;
						// Scale is drawn from [0,1), so glyphs and cubes are never larger than
						// their unscaled shape.
						dr.Scale = r.NextDouble();

						node.Add(dr);
					}
				}
			}

			// done
			return node;
		}

		/// <summary>
		/// Places a cube, a sphere and a combined shape, each doubled in size, at x = 0, 10 and 20.
		/// A blue multi-line label with umlauts and symbols is added above them.
		/// </summary>
		private DrawableNode createExampleScene2()
		{
			var node = new DrawableNode();
			var shape1 = BasicShapes.Cube();
			var shape2 = BasicShapes.Cube8();
			var shape3 = BasicShapes.Sphere();
			var shape4 = BasicShapes.Combined1();
			var dr1 = new DrawableShape(shape1);
			var dr2 = new DrawableShape(shape3);
			var dr3 = new DrawableShape(shape4);
			dr1.Scale = 2;
			dr2.Scale = 2;
			dr2.Position = new XYZ(10, 0, 0);
			dr3.Scale = 2;
			dr3.Position = new XYZ(20, 0, 0);

			string txt = "";
			txt += "Guten Morgen,\n";
			txt += "\n";
			txt += "Analysis & Design jetzt auch mit selbst gerenderten Texten.\n";
			txt += "Diese können auch Umlaute und Sonderzeichen enthalten, wie: äüöÄÜÖ!\"§$%&/()=? und ²³{[]}\\";
			var dr4 = new DrawableLabel(txt);
			dr4.Colors = new PhongColors(new Color(0, 0, 255), 0);
			// With basis vectors X and Z, the text lies in a vertical plane parallel to XZ, at
			// height 10.
			dr4.Plane = Plane.CreateByOriginAndBasis(new XYZ(0, 0, 10), new XYZ(1, 0, 0).Normalize(), new XYZ(0, 0, 1).Normalize());

			node.Add(dr1);
			node.Add(dr2);
			node.Add(dr3);
			node.Add(dr4);

			return node;
		}

		/// <summary>
		/// Tests label placement. It uses one label on an explicit diagonal plane, one
		/// camera-facing label scaled by 3, and two labels placed only by Position, one of them
		/// facing the camera. A cube is raised by one unit.
		/// </summary>
		private DrawableNode createExampleScene3()
		{
			var node = new DrawableNode();
			string txt = "";
			txt += "Guten Morgen,\n";
			txt += "\n";
			txt += "Wie sieht dieser Text denn aus?\n";
			txt += "dieser enthält auch Sonderzeichen wie: !\"§$%&/()=? und ²³{[]}\\";
			var dr4 = new DrawableLabel(txt, BuildInFonts.Arial);
			dr4.Colors = new PhongColors(new Color(255, 0, 0), 0);
			dr4.Plane = Plane.CreateByOriginAndBasis(new XYZ(5, 5, 5), new XYZ(1, -1, 0).Normalize(), new XYZ(0, 0, 1).Normalize());

			//yet another text
			txt = "";
			txt += "hallo, steht hier denn etwas, GROßE BUCHSTABEN und Zahlen: 1, 2, 3, 4, 5, 6, 7, 8, 9, 0";
			var dr5 = new DrawableLabel(txt);
			dr5.Colors = new PhongColors(new Color(0, 0, 255), 0.7);
			dr5.Plane = Plane.CreateByOriginAndBasis(new XYZ(5, 5, 10), new XYZ(1, 1, 0).Normalize(), new XYZ(0, 0, 1).Normalize());
			dr5.PointToCamera = true;
			dr5.Scale = 3;

			//and another text (for testing placements)
			txt = "abc bla ABC";
			var dr6 = new DrawableLabel(txt);
			dr6.Colors = new PhongColors(new Color(255, 0, 0), 0);
			dr6.Position = new XYZ(0, 0, 5);

			txt = "ABC";
			var dr7 = new DrawableLabel(txt, BuildInFonts.Arial);
			dr7.Colors = new PhongColors(new Color(0, 0, 255), 0.7);
			dr7.Position = new XYZ(0, 0, 10);
			dr7.PointToCamera = true;

			//box with updated position
			var shapeBox = BasicShapes.Cube();
			var drawableBox = new DrawableShape(shapeBox);
			// += moves the box relative to its default position instead of replacing that
			// position.
			drawableBox.Position += new XYZ(0, 0, 1);

			//done
			node.Add(drawableBox);
			node.Add(dr4);
			node.Add(dr5);
			node.Add(dr6);
			node.Add(dr7);
			return node;
		}
	}






	[Transaction(TransactionMode.Manual)]
	public class TestDisplayRebarPropertiesCmd : NoLicCommand
	{
		protected override Result subExecute(ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet element_set)
		{
			UIDocument revitUi = cmdData.Application.ActiveUIDocument;
			Document doc = revitUi.Document;
			View activeView = revitUi.ActiveGraphicalView;

			if (activeView == null) return Result.Failed;
			// Removing the old "RebarProperties" node first means repeated runs replace the labels
			// instead of stacking them.
			var scene = Context3d.Context3d.Instance.GetViewScene(activeView);

			//create a scene
			scene.Remove("RebarProperties");
			var topNode = new DrawableNode();
			topNode.Name = "RebarProperties";

			//collect rebars
			var filter = new ElementClassFilter(typeof(Rebar));
			// Collects rebar instances only; element types are excluded.
			IList<Autodesk.Revit.DB.Element> elements = new FilteredElementCollector(doc).WherePasses(filter).WhereElementIsNotElementType().ToElements();

			foreach (Rebar item in elements)
			{
				var bt = doc.GetElement(item.GetTypeId()) as RebarBarType;

				//display diameter in section view
				if (bt != null)
				{
					// The label normal defaults to X. It becomes the wall's orientation only when
					// the host is a Wall.
					XYZ normal = XYZ.BasisX;

					//get orientation
					var host = doc.GetElement(item.GetHostId());
					if (host is Wall)
					{
						var wall = host as Wall;
						normal = wall.Orientation;
					}
					XYZ viewNormal = normal;

					//get geometry
					int numberOfBars = item.NumberOfBarPositions;
					// Takes the centerline curves of the first bar position (index 0) and the last
					// bar position (index count − 1). pt1/pt2 are the start and end of the first
					// bar, and pt3/pt4 are the same for the last bar.
					var firstCurves = item.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
					var lastCurves = item.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, numberOfBars - 1);

					XYZ pt1 = firstCurves.First().GetEndPoint(0);
					XYZ pt2 = firstCurves.Last().GetEndPoint(1);
					XYZ pt3 = lastCurves.First().GetEndPoint(0);
					XYZ pt4 = lastCurves.Last().GetEndPoint(1);

					// Skips bars shorter than 0.001 so that Normalize below has a direction to
					// work with.
					if (pt2.Subtract(pt1).GetLength() < 0.001) continue;
					// Only near-vertical bars are labelled: |cos| ≥ 0.9 means within about 25.8°
					// of the Z axis.
					if (Math.Abs(pt2.Subtract(pt1).Normalize().DotProduct(XYZ.BasisZ)) >= 0.9)
					{
						//if view is a plan
						if (activeView is ViewPlan)
						{
							ViewPlan plan = activeView as ViewPlan;
							var plane = plan.SketchPlane?.GetPlane();
							if (plane != null)
							{
								// In a plan with a sketch plane, both bars collapse to points 0.5
								// below the plane's origin height, shifted 0.5 along the normal.
								// The text is then viewed from above (−Z).
								pt1 = pt2 = new XYZ(pt1.X, pt1.Y, plane.Origin.Z - 0.5) + normal * 0.5;
								pt3 = pt4 = new XYZ(pt3.X, pt3.Y, plane.Origin.Z - 0.5) + normal * 0.5;
							}
							viewNormal = XYZ.BasisZ.Negate();
						}

						//get required data from revit
						var area_param = item.GetParameters("ELBENOR.RequiredReinforcement").FirstOrDefault();
						// A missing or empty parameter yields 0, so the label stays black.
						// sqft2sqm followed by ×10000 gives cm².
						double area = (area_param?.HasValue != true) ? 0 : BrareRio.Utils.Units.sqft2sqm(area_param.AsDouble()) * 10000;

						//node to store the results
						var node = new DrawableNode();
						string id = item.Id.ToString();
						topNode.Add(node);

						//area
						double numberOfBarsInCm2 = Math.Pow(0.5 * BrareRio.Utils.Units.ft2cm(bt.BarDiameter), 2) * Math.PI * numberOfBars;
						string txt1 = string.Format("{0}: {1:F2} cm^2", bt.Name, numberOfBarsInCm2);
						// Centres the label on the average of the four endpoints, pushed 0.2 along
						// the normal.
						var pos1 = 0.25 * (pt1 + pt2 + pt3 + pt4) + normal * 0.2;

						// Black when the provided area meets the required area, red when it falls
						// short.
						Color col = (numberOfBarsInCm2 >= area) ? new Color(0, 0, 0) : new Color(255, 0, 0);
						// Horizontal text direction perpendicular to the normal. For a normal of
						// X, X×Z = −Y, and negating gives +Y.
						XYZ dir = normal.CrossProduct(XYZ.BasisZ).Negate();

						var label1 = new DrawableLabel(txt1);
						label1.Colors = new PhongColors(col, 0);
						label1.Plane = Plane.CreateByOriginAndBasis(pos1, dir, dir.CrossProduct(viewNormal));
						label1.PointToCamera = true;
						label1.Scale = 0.3;

						node.Add(label1);

						//zone name
						string zone = (bt.BarDiameter > 0.06) ? "Edge Zone" : "Inner Zone";
						var label2 = new DrawableLabel(zone);
						label2.Colors = new PhongColors(new Color(0, 0, 255), 0);
						XYZ dir2 = normal.CrossProduct(XYZ.BasisZ).Negate();
						// Places the zone name 0.5 above the end of the first bar.
						XYZ pos2 = pt2 + 0.5 * XYZ.BasisZ;

						label2.Plane = Plane.CreateByOriginAndBasis(pos2, dir2, XYZ.BasisZ);
						label2.PointToCamera = false;
						label2.Scale = 0.3;

						node.Add(label2);
					}
				}
			}
			// The top node is added even if no rebar qualified, so an empty node still replaces
			// earlier labels.
			scene.Add(topNode);
			return Result.Succeeded;
		}
	}


	[Transaction(TransactionMode.Manual)]
	public class TestResultPackages : NoLicCommand
	{
		/// <summary>
		/// Any exception from the import is caught and dropped. Once a graphical view exists, the
		/// command returns Succeeded.
		/// </summary>
		protected override Result subExecute(ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet element_set)
		{
			UIApplication uiApp = cmdData.Application;
			UIDocument revitUi = uiApp.ActiveUIDocument;
			Document doc = revitUi.Document;
			View activeView = revitUi.ActiveGraphicalView;

			if (activeView == null) return Result.Failed;

			try
			{
				ResultsImporter.ImportResults(doc);
			}
			catch (Exception) { }

			return Result.Succeeded;
		}
	}


	[Transaction(TransactionMode.Manual)]
	public class TestSectionMappingCmd : AnalysisCommand
	{
		/// <summary>
		/// Uses the current selection or, if it is empty, asks for a single pick. Cancelling the
		/// pick returns Cancelled, and only the first selected element is examined.
		/// </summary>
		protected override Result subExecute(ExternalCommandData cmdData, ref string message, Autodesk.Revit.DB.ElementSet element_set)
		{
			List<ElementId> selElementIds = RevitUIDocument.Selection.GetElementIds().ToList();

			if (selElementIds.Count == 0)
			{
				try
				{
					Reference r = RevitUIDocument.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, "Pick Elements");
					selElementIds.Add(r.ElementId);
				}
				catch (Autodesk.Revit.Exceptions.OperationCanceledException) { selElementIds.Clear(); }
			}

			if (selElementIds.Count == 0) return Result.Cancelled;

			var host = RevitDocument.GetElement(selElementIds.First()) as FamilyInstance;
			if (host == null) return Result.Failed;

			var result = SectionGeometryExtractor.ExtractSectionGeometry(host);

			// Any extraction state other than Ok stops the command with an exception naming that
			// state.
			if (result.State != SectionGeometryExtractor.ExtractionResultState.Ok)
				throw new Exception("Extraction of Geometry failed: " + result.State.ToString());


			if (host.Location is LocationCurve)
			{
				LocationCurve lc = host.Location as LocationCurve;
				// The normalized parameter 0.5 gives the curve midpoint, and the ray origin is
				// lowered by 0.1 from it.
				XYZ start = lc.Curve.Evaluate(0.5, true);
				start -= new XYZ(0, 0, 0.1);

				// Ray casting runs only when the active view is 3D; otherwise no message appears.
				View3D view3d = RevitDocument.ActiveView as View3D;
				if (view3d != null)
				{
					var catfilter = new ElementCategoryFilter(BuiltInCategory.OST_Floors);
					// Limits hits to faces of floor elements, then finds the nearest hit straight
					// up and straight down.
					var refIntersector = new ReferenceIntersector(catfilter, FindReferenceTarget.Face, view3d);
					var wcUp = refIntersector.FindNearest(start, XYZ.BasisZ);
					var wcDown = refIntersector.FindNearest(start, XYZ.BasisZ.Negate());

					var sb = new StringBuilder();
					if (wcUp != null)
					{
						Element hitWall = RevitDocument.GetElement(wcUp.GetReference());
						if (hitWall != null) sb.AppendFormat("Found upper element: {0} at d = {1:F4}\n", hitWall.ToString(), wcUp.Proximity.ToString());
					}
					if (wcDown != null)
					{
						Element hitWall = RevitDocument.GetElement(wcDown.GetReference());
						if (hitWall != null) sb.AppendFormat("Found lower element: {0} at d = {1:F4}\n", hitWall.ToString(), wcDown.Proximity.ToString());
					}
					// The notification appears even when neither ray hit anything, in which case
					// its text is empty.
					MessageBox.notification("Intersections found:", sb.ToString());
				}
			}

			return Result.Succeeded;
		}
	}
}
