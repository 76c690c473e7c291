/*
 * Builds sketch scene elements and a small preview brush for structural cross sections from a
 * CrossSectionDataProcessor. CreateCrossSectionDrawing returns an ordered list of elements: an
 * action that widens the sketch region, the filled outline, and then, depending on option flags,
 * rebar shapes, dimension lines, axes and a gravity-centre mark. CreateCrossSectionDimensioning
 * picks a dimension layout from the processor's runtime type. For polygonal shapes it hands off to
 * CreateBoundaryDimensionLines, which splits outline points at the gravity centre and relies on
 * PreparePoints to sort, deduplicate and thin them before chaining measurements.
 * DrawCoordinateSystem draws straight onto a SketchArea, changing its current pen state and
 * picking label anchors from static angle tables. CreateCrossSectionBrush scales the outline into
 * a 32-unit box for a WPF DrawingBrush, or falls back to a placeholder square.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using BrareRio.Analysis.Data;

using BrareRio.WPF;
using BrareRio.WPF.Math.Geo;
using BrareRio.WPF.Sketch;
using static BrareRio.WPF.Sketch.SketchArea;

namespace BrareRio.Analysis.UI
{
	using Geometry = System.Windows.Media.Geometry;
	using Point = System.Windows.Point;
	/// <summary>
	/// Stateless helper: its only static fields are the three angle tables read by
	/// DrawCoordinateSystem.
	/// </summary>
	public static class CrossSectionSketch
	{
		/// <summary>
		/// Bit flags that can be combined; each flag switches on one optional block in
		/// CreateCrossSectionDrawing.
		/// </summary>
		[Flags]
		public enum CrossSectionDrawingOptions
		{ 
			Rebars            = 0x01,
			Dimensioning      = 0x02,
			CoordinateSystem  = 0x04,
			GravityCenter     = 0x08
		}

		#region • Drawing methods


		/// <summary>
		/// Convenience overload that draws rebars, dimensioning and the coordinate system, but
		/// leaves out the gravity-centre mark.
		/// </summary>
		public static List< SceneElement > CreateCrossSectionDrawing(CrossSectionDataProcessor csdp, BoundingBox2D bigbox)
		{
			return CreateCrossSectionDrawing(csdp, bigbox, CrossSectionDrawingOptions.Rebars | 
			                                               CrossSectionDrawingOptions.Dimensioning | 
			                                               CrossSectionDrawingOptions.CoordinateSystem);
		}


		/// <summary>
		/// Returns an empty list, never null, when csdp is null or has no geometry. Elements are
		/// appended in a fixed order: region action, outline, rebars, dimensions, axes, gravity
		/// centre. The first SceneAction is built with true and the later ones with false; what
		/// that flag does is up to SceneAction.
		/// </summary>
		public static List<SceneElement> CreateCrossSectionDrawing(CrossSectionDataProcessor csdp, BoundingBox2D bigbox, CrossSectionDrawingOptions options)
		{
			List< SceneElement > elements  = new List< SceneElement >();
			if (csdp == null)
			{
				// AssertService is invoked with null-conditional syntax, so when no service is
				// registered the method just returns the empty list without any report.
				PublicResources.Instance.AssertService?.Invoke(false, "Missing Cross Section Specification!");
				return elements;
			}

			Geometry csgeometry = csdp.GetGeometry(0.0, 0.0);
			// A missing geometry yields an empty list without the assert call made for a null
			// processor.
			if (csgeometry == null) return elements;

			// set up a region that accommodates in any case the properly scaled diagram with the calculation 
			// points
			elements.Add(new SceneAction(delegate(SketchArea sketch)
			{
				if (bigbox != null)
				{
					// Evaluated when the sketch runs the action, not when the list is built, so it
					// uses the region in effect at that moment. Example: a region from x 0 to 2
					// gives offset 0.5, and bigbox is extended by 0.5 before being merged. Min/max
					// merging means the region can only grow.
					double offset = 0.25 * (sketch.Region.MaxX - sketch.Region.MinX);
					BoundingBox2D bbox = bigbox.Extended(offset);

					MinMaxValues roi = new MinMaxValues();
					roi.MinX = Math.Min(bbox.MinX, sketch.Region.MinX);
					roi.MaxX = Math.Max(bbox.MaxX, sketch.Region.MaxX);
				
					roi.MinY = Math.Min(bbox.MinY, sketch.Region.MinY);
					roi.MaxY = Math.Max(bbox.MaxY, sketch.Region.MaxY);

					sketch.Region = roi;
				}
			}, true));

			// The outline is appended before any rebar, dimension or marker element, so those
			// follow it in the list.
			elements.Add(new SceneGeometry(csgeometry).Fill(Brushes.LightGray)
			                                          .Stroke(Brushes.DarkGray)
			                                          .StrokeThickness(1.0));

			// Device-scaled line width; it is also captured by the gravity-centre delegate below.
			double thickness     = 1.0  * ResolutionAdapter.Instance.DpiFactor;

			if (options.HasFlag(CrossSectionDrawingOptions.Rebars))
			{
				if ((csdp is ReinforcedCrossSectionDataProcessor rein_csdp) && rein_csdp != null)
				{
					// Each rebar is read from the enumerator, and its geometry is taken at zero
					// offset, matching the outline.
					var reinit = rein_csdp.GetRebarCrossSectionDataProcessor();
					while (reinit.MoveNext())
					{
						elements.Add(new SceneGeometry(reinit.Current.GetGeometry(0.0, 0.0))
		                                               .Fill(Brushes.Blue)
		                                               .Stroke(Brushes.DarkBlue)
		                                               .StrokeThickness(thickness));
					}
				}
			}

			if (options.HasFlag(CrossSectionDrawingOptions.Dimensioning))
			{
				elements.AddRange(CreateCrossSectionDimensioning(csdp));
			}

			if (options.HasFlag(CrossSectionDrawingOptions.CoordinateSystem))
			{
				elements.Add(new SceneAction(
					delegate(SketchArea sketch)
					{
						// Axes are labelled y and z at the origin with angle PI, so the first axis
						// points toward negative x. The length is 20 text points converted to
						// sketch units, and the YZ style colours them green and blue.
						DrawCoordinateSystem(sketch, "y", "z", 0.0, 0.0, Angle.Angle_PI, 20.0 * sketch.TextPtUnitScaledY(), false, CoordinateSystemStyle.YZ);
					}, false));
			}

			if (options.HasFlag(CrossSectionDrawingOptions.GravityCenter))
			{
				// The gravity centre is read once here and captured by the delegate; later changes
				// to csdp do not move the mark.
				Point2D grav = csdp.GravityCenter;
				elements.Add(new SceneAction(
					delegate(SketchArea sketch)
					{
						// Symbol size is 10 text points in sketch units. A null fill leaves the
						// circle hollow. The label "c" sits on a baseline just above the centre
						// (0.15 of the symbol size).
						double symbol_size = 10.0 * sketch.TextPtUnitScaledY();

						sketch.CurrentDrawingStroke = Brushes.Black;
                        sketch.CurrentDrawingStrokeThickness = thickness;
                        sketch.CurrentDrawingFill = null;
						sketch.DrawEllipse(grav.X, grav.Y, symbol_size, symbol_size);
						sketch.DrawText("c", grav.X, grav.Y + 0.15 * symbol_size, 0.0, AnchorPointId.H_CENTER_BASELINE);
					}, false));
			}

			return elements;
		}


		/// <summary>
		/// Wraps a single geometry with the same blue fill, dark blue stroke and DPI-scaled
		/// thickness used for rebars in CreateCrossSectionDrawing.
		/// </summary>
		public static SceneElement CreateRebarSpotsDrawing(Geometry geometry)
		{
			List< SceneElement > elements  = new List< SceneElement >();
			double thickness               = ResolutionAdapter.Instance.DpiFactor;
				return new SceneGeometry(geometry).Fill(Brushes.Blue)
		                                          .Stroke(Brushes.DarkBlue)
		                                          .StrokeThickness(thickness);
		}

		/// <summary>
		/// The first matching type branch wins, so the order of the is-checks decides the layout
		/// for a processor that matches more than one. A type matching none of them, or a null
		/// processor, yields an empty list.
		/// </summary>
		public static List< SceneElement > CreateCrossSectionDimensioning(CrossSectionDataProcessor csdp)
		{
			List< SceneElement > elements  = new List< SceneElement >();
			if (csdp == null)
			{
				PublicResources.Instance.AssertService?.Invoke(false, "Missing Cross Section Specification!");
				return elements;
			}

			UnitHelper.ValueStringFormatter ToValueString = UnitHelper.Instance.ValueStringProvider;
			double thickness               = 1.0 * ResolutionAdapter.Instance.DpiFactor;
			double fontSize                = 12.0 * ResolutionAdapter.Instance.PtFactor;
			// Spacing in model units between the outline and its dimension lines. Nested lines are
			// placed at multiples of this value.
			double longoffset              = 0.16;


			
			if (csdp is TBeamCrossSectionDataProcessor tcsdp)
			{
				//
				// ->   H      B    --<
				//     --> S --<
				//
				// --<        W         >--
				//     --<     >---
				//
				// label texts - use the same precision for all dimension lines 

				string wplate_text = ToValueString(tcsdp.PlateWidth, "-s[");
				string width_text  = ToValueString(tcsdp.Width, "-s[");
				string height_text = ToValueString(tcsdp.Height, "-s[");
				string plate_text  = ToValueString(tcsdp.PlateThickness, "-s[");

				// -----------------------------------

				// the bounding box of the total cross section
				BoundingBox2D dims = tcsdp.GetBoundingBox();

				// Overall width line, one spacing above the top of the bounding box. It spans the
				// full box but is labelled with the plate width text.
				double ypos = dims.MaxY + longoffset;
				DimensionLine dimWide = new DimensionLine(dims.MinX, ypos, dims.MaxX, ypos, "ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
				elements.Add(new SceneDimensionLine(dimWide, wplate_text, SceneDimensionLine.LabelLocation.SmartInside)
										  .StrokeThickness(thickness).Stroke(Brushes.Black));

				// The height line sits at twice the spacing to the right, leaving room for the
				// plate-thickness line at one spacing. Example: with MaxX 0.5 the height line is
				// at x 0.82 and the plate line at 0.66.
				double xpos = dims.MaxX + longoffset + longoffset; 
				DimensionLine dimHigh = new DimensionLine(xpos, dims.MinY, xpos, dims.MaxY, "ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
				elements.Add(new SceneDimensionLine(dimHigh, height_text, SceneDimensionLine.LabelLocation.SmartInside));

				// The web width line sits 1.3 spacings below the bottom and is centred on the
				// bottom-centre x of the box. Example: centre 0 and width 0.3 give a line from
				// -0.15 to 0.15.
				ypos = dims.MinY - longoffset - 0.3 * longoffset;
				double yaxis = dims.X(BoundingBox2D.Origin.BOTTOM_CENTER);
				double xmin = yaxis - 0.5 * tcsdp.Width;
				double xmax = xmin + tcsdp.Width;
				DimensionLine dimGap = new DimensionLine(xmin, ypos, xmax, ypos, "ArrowheadRight", "ArrowheadLeft").WithReferenceLines().WithOverhangingLines();
				elements.Add(new SceneDimensionLine(dimGap, width_text, SceneDimensionLine.LabelLocation.SmartOutside));

				xpos = xpos - longoffset;
				// The plate-thickness line runs from MaxY minus the plate thickness up to MaxY.
				ypos = dims.MaxY - tcsdp.PlateThickness; //PlateThickness
				DimensionLine dimPlate = new DimensionLine(xpos, ypos, xpos, dims.MaxY, "ArrowheadRight", "ArrowheadLeft").WithReferenceLines().WithOverhangingLines();
				elements.Add(new SceneDimensionLine(dimPlate, plate_text, SceneDimensionLine.LabelLocation.SmartOutside));

			}
			else if (csdp is RectangularColumnCrossSectionDataProcessor rccsdp)
			{
				// Width and height are rounded to four decimals before formatting, so both labels
				// come from the same rounded values.
				double diag_width  = Math.Round(rccsdp.Width, 4);
				double diag_height = Math.Round(rccsdp.Height, 4);
				double offset0     = rccsdp.BoundaryOffset;

				// ->   H    >>--<
				//           xxxxx
				//      --<W >
				//
				// label texts - use the same precision for all dimension lines 
				string width_text  = ToValueString(diag_width, "-s[");
				string height_text = ToValueString(diag_height, "-s[");
				string offs_txt    = ToValueString(offset0, "-s[");

				// Width goes below MinY and height to the right of MaxX. The two boundary-offset
				// lines both start at the (MinX, MinY) corner: one along x above the section at
				// 0.7 spacing, one along y to its left.
				BoundingBox2D diav = rccsdp.GetBoundingBox(BoundingBox2D.Origin.TOP_LEFT);

				// dimension for the full with of the section 
				double ypos = diav.MinY - longoffset;
				DimensionLine dimWide = new DimensionLine(diav.MinX, ypos, diav.MaxX, ypos, "ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
				SceneDimensionLine scenewide_new = new SceneDimensionLine(dimWide, width_text, SceneDimensionLine.LabelLocation.SmartInside);
				elements.Add(scenewide_new.StrokeThickness(thickness).Stroke(Brushes.Black));

				// dimension for the full height of the section 
				double xpos = diav.MaxX + longoffset;
				DimensionLine dimHigh = new DimensionLine(xpos, diav.MinY, xpos, diav.MaxY, "ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
				elements.Add(new SceneDimensionLine(dimHigh, height_text, SceneDimensionLine.LabelLocation.SmartInside));


				// the boundary offset along the x axis
				ypos = diav.MaxY + 0.7*longoffset;
				DimensionLine dimOffsetX = new DimensionLine(diav.MinX, ypos, diav.MinX + offset0, ypos, "ArrowheadRight", "ArrowheadLeft").WithReferenceLines().WithOverhangingLines();
				elements.Add(new SceneDimensionLine(dimOffsetX, offs_txt, SceneDimensionLine.LabelLocation.SmartOutside));

				// the boundary offset along the y axis
				xpos = diav.MinX - longoffset;
				DimensionLine dimOffsetY = new DimensionLine(xpos, diav.MinY, xpos, diav.MinY + offset0, "ArrowheadRight", "ArrowheadLeft").WithReferenceLines().WithOverhangingLines();
				elements.Add(new SceneDimensionLine(dimOffsetY, offs_txt, SceneDimensionLine.LabelLocation.SmartOutside));
			}
			else if (csdp is RectangularBeamCrossSectionDataProcessor rbcsdp)
			{
				double diag_width  = Math.Round(rbcsdp.Width, 4);
				double diag_height = Math.Round(rbcsdp.Height, 4);
				// Upper offset is measured down from MaxY, and lower offset up from MinY. Both
				// lines are drawn at the same x, one spacing left of the section.
				double offset0     = rbcsdp.BoundaryOffsetUpper;
				double offset1     = rbcsdp.BoundaryOffsetLower;

				// ->   H    >>--<
				//           xxxxx
				//      --<W >
				//
				// label texts - use the same precision for all dimension lines 
				string width_text  = ToValueString(diag_width, "-s[");
				string height_text = ToValueString(diag_height, "-s[");
				string offup_txt   = ToValueString(offset0, "-s[");
				string offdn_txt   = ToValueString(offset1, "-s[");

				BoundingBox2D diav = rbcsdp.GetBoundingBox(BoundingBox2D.Origin.TOP_LEFT);

				// dimension for the full with of the section 
				double ypos = diav.MinY - longoffset;
				DimensionLine dimWide = new DimensionLine(diav.MinX, ypos, diav.MaxX, ypos, "ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
				elements.Add(new SceneDimensionLine(dimWide, width_text, SceneDimensionLine.LabelLocation.SmartInside)
                                              .StrokeThickness(thickness)
                                              .Stroke(Brushes.Black));

				// dimension for the full height of the section 
				double xpos = diav.MaxX + longoffset;
				DimensionLine dimHigh = new DimensionLine(xpos, diav.MinY, xpos, diav.MaxY, "ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
				elements.Add(new SceneDimensionLine(dimHigh, height_text, SceneDimensionLine.LabelLocation.SmartInside));


				// the boundary offset along the y-axis (upper)
				xpos = diav.MinX - longoffset;
				ypos = diav.MaxY - offset0;
				DimensionLine dimOffsetUp = new DimensionLine(xpos, ypos, xpos, diav.MaxY, "ArrowheadRight", "ArrowheadLeft").WithReferenceLines().WithOverhangingLines();
				elements.Add(new SceneDimensionLine(dimOffsetUp, offup_txt, SceneDimensionLine.LabelLocation.SmartOutside));

				// the boundary offset along the y-axis (lower)
				xpos = diav.MinX - longoffset;
				DimensionLine dimOffsetLo = new DimensionLine(xpos, diav.MinY, xpos, diav.MinY + offset1, "ArrowheadRight", "ArrowheadLeft").WithReferenceLines().WithOverhangingLines();
				elements.Add(new SceneDimensionLine(dimOffsetLo, offdn_txt, SceneDimensionLine.LabelLocation.SmartOutside));
			}
			else if (csdp is CircularCrossSectionDataProcessor ccsdp)
			{
				// Diameter is rounded to four decimals. The same value sets both the label and the
				// drawn line length.
				double diag_diameter = Math.Round(ccsdp.Radius * 2.0, 4);
				double offset0       = ccsdp.BoundaryOffset;

				string dia_text      = ToValueString(diag_diameter, "-s");

				// ->   H    >>--<
				//           xxxxx
				//      --<W >
				// label texts - use the same precision for all dimension lines 
				BoundingBox2D dims = csdp.GetBoundingBox(BoundingBox2D.Origin.TOP_LEFT);

				Vector2D mid = new Vector2D(
					0.5 * (dims.MinX + dims.MaxX),
					0.5 * (dims.MinY + dims.MaxY)
				);

				// The diameter line is tilted 37.7 degrees through the box centre. circ_vec is
				// half the diameter along that direction, so invec and outvc are opposite points
				// on the circle. Example: diameter 0.4 gives offsets of about ±(0.158, 0.122).
				Angle diag_angle = new Angle();
				diag_angle.Deg = 37.7;

				Vector2D circ_vec = new Vector2D(diag_angle.Cos, diag_angle.Sin);
				circ_vec.Scale(diag_diameter * 0.5);

				Vector2D invec = mid - circ_vec;
				Vector2D outvc = mid + circ_vec;

				// Unlike the other dimension lines here, the diameter line is built without
				// reference or overhanging lines.
				DimensionLine dimDiameter = new DimensionLine(invec.X, invec.Y, outvc.X, outvc.Y, "ArrowheadLeft", "ArrowheadRight");
				elements.Add(new SceneDimensionLine(dimDiameter, dia_text, SceneDimensionLine.LabelLocation.SmartInner)
                                              .StrokeThickness(thickness)
                                              .Stroke(Brushes.Black));

				// the boundary offset along the y axis
				DimensionLine dimOffset = new DimensionLine(dims.MinX - longoffset, dims.MinY, dims.MinX - longoffset, dims.MinY + offset0, "ArrowheadRight", "ArrowheadLeft").WithReferenceLines().WithOverhangingLines();
				elements.Add(new SceneDimensionLine(dimOffset, ToValueString(offset0, "-s["), SceneDimensionLine.LabelLocation.SmartOutside)); 
			}
			else if (csdp is ConcretePolygonalCrossSectionDataProcessor cpcsdp)
			{
				elements.AddRange(CreateDimensionLines(cpcsdp));
			}
			else if (csdp is PolygonalCrossSectionDataProcessor polycsdp)
			{
				elements.AddRange(CreateDimensionLines(polycsdp));
			}

			return elements;
		}


		private static List< SceneElement > CreateDimensionLines(PolygonalCrossSectionDataProcessor csdp)
		{
			// Null processor or empty outline gives an empty list. Otherwise only the outer
			// outline points are dimensioned.
			if (csdp == null) return new List< SceneElement >();

			List< Point2D > points = csdp.GetOutlinePoints(0.0, 0.0);
			if (points.Count == 0) return new List< SceneElement >();
		
			return CreateBoundaryDimensionLines(
				csdp.GetBoundingBox(BoundingBox2D.Origin.TOP_LEFT), 
				csdp.GravityCenter,
				points);
		}


		private static List< SceneElement > CreateDimensionLines(ConcretePolygonalCrossSectionDataProcessor csdp)
		{
			// Same guards as the polygonal overload. In addition, the points of every inner
			// boundary are collected into one list and dimensioned together with the outline.
			if (csdp == null) return new List< SceneElement >();

			List< Point2D > points = csdp.GetOutlinePoints(0.0, 0.0);
			if (points.Count == 0) return new List< SceneElement >();

			List< Point2D > inner_points = new List< Point2D >();
			var inneriter = csdp.GetInnerBoundaries();
            while (inneriter.MoveNext())
			{
				// get the boundary coordinates, as the tool (first argument) does not influence the point 
				// coordinates only the point count, we are perfectly fine with analyze the safe tool
				inner_points.AddRange(inneriter.Current.GetPoints(0.0, 0.0));
			}

			return CreateBoundaryDimensionLines(
				csdp.GetBoundingBox(BoundingBox2D.Origin.TOP_LEFT),
				csdp.GravityCenter, 
				points, 
				inner_points
			);
		}


		/// <summary>
		/// Builds up to four sides of measurements. Points above the gravity centre's Y are
		/// measured along x at the top, points below at the bottom. Points right of its X are
		/// measured along y on the right, points left on the left. Each side gets an overall line
		/// at maxoffset from the box, plus a chain of segment lines at the box edge. Top and left
		/// children are added with -1, bottom and right with 1.
		/// </summary>
		private static List< SceneElement > CreateBoundaryDimensionLines(BoundingBox2D bbox, Point2D GravityCenter, IEnumerable< Point2D > boundary_points, IEnumerable< Point2D > inner_boundary_points = null)
		{
			if (inner_boundary_points == null) inner_boundary_points = new List< Point2D >();

			List< SceneElement > lines     = new List< SceneElement >();

			UnitHelper.ValueStringFormatter ToValueString = UnitHelper.Instance.ValueStringProvider;
			double thickness               = 1.0 * ResolutionAdapter.Instance.DpiFactor;
			// Offset of the overall lines is 20% of the longer box side, clamped to [0.15, 0.4].
			// Examples: a side of 1.0 gives 0.2, a side of 3.0 gives 0.4, a side of 0.5 gives
			// 0.15.
			double vector_length           = Math.Max(bbox.MaxX - bbox.MinX, bbox.MaxY - bbox.MinY) * 0.2;
			double maxoffset               = Math.Max(0.15, Math.Min(vector_length, 0.4));
			double minoffset               = 0.07;

			//................................................................

			Point2DEqualityComparer eqcomp = new Point2DEqualityComparer(Point2DEqualityComparerMode.CompareY_X);

			// Strict comparison: points lying exactly at the gravity centre's Y belong to neither
			// the top set nor the bottom set.
			var GCy_points   = boundary_points.Where(delegate(Point2D p) { return p.Y > GravityCenter.Y; }).ToList();
			GCy_points.AddRange(inner_boundary_points.Where(delegate(Point2D p) { return p.Y > GravityCenter.Y; }));

			// Despite its name, GCyleft holds the upper points, sorted by X and thinned.
			Point2D[]  GCyleft = PreparePoints(GCy_points, eqcomp);

			//................................................................
			// top boundary line
			SceneDimensionLineBlock scene_right = null;
			// An overall span needs at least two distinct points; with fewer, the top side gets no
			// dimension at all.
			if (GCyleft.Length > 1)
			{
				string wtext = ToValueString(Math.Abs(GCyleft.Last().X - GCyleft[0].X), "-s[");
				double topy = bbox.MaxY + maxoffset;

				DimensionLine dim_right = new DimensionLine(GCyleft[0].X, topy,
				                                            GCyleft.Last().X, topy, 
				                                            "ArrowheadLeft", "ArrowheadRight").WithReferenceLines();

				scene_right = new SceneDimensionLineBlock(
					dim_right,
					wtext, SceneDimensionLine.LabelLocation.SmartInside);

				scene_right.StrokeThickness(thickness)
						   .Stroke(Brushes.Black);

				lines.Add(scene_right);
			}

			// Chaining starts at three points, since two points would only repeat the overall
			// span. Chain segments sit on bbox.MaxY and are attached to the overall block.
			if (GCyleft.Length > 2 && scene_right != null)
			{
				for (int i = 0, n = GCyleft.Length - 1; i < n; i++)
				{
					string text = ToValueString(Math.Abs(GCyleft[i+1].X - GCyleft[i].X), "-s[");

					DimensionLine chainDim = new DimensionLine(
						GCyleft[i].X, bbox.MaxY, 
						GCyleft[i+1].X, bbox.MaxY, 
						"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
					scene_right.AddChild(-1, chainDim, text, SceneDimensionLine.LabelLocation.SmartInside);
				}
			}

			//................................................................
			// bottom boundary line
			var GCy_points2  = boundary_points.Where(delegate(Point2D p) { return p.Y < GravityCenter.Y; }).ToList();
			GCy_points2.AddRange(inner_boundary_points.Where(delegate(Point2D p) { return p.Y < GravityCenter.Y; }));

			Point2D[]  GCyright = PreparePoints(GCy_points2, eqcomp);

			SceneDimensionLineBlock scene_base = null;
			if (GCyright.Length > 1)
			{
				// If the bottom set starts and ends at the same points as the top set under
				// eqcomp, the bottom overall line is skipped; the top line already gives that
				// span.
				bool fullspan = eqcomp.Equals(GCyright[0], GCyleft[0]) && 
				                eqcomp.Equals(GCyright.Last(), GCyleft.Last());

				if (!fullspan)
				{
					string wtext = ToValueString(Math.Abs(GCyright.Last().X - GCyright[0].X), "-s[");
					var bottomy  = bbox.MinY - maxoffset;

					// When a bottom chain will follow, the overall line moves out by a further
					// 0.07.
					if (GCyright.Length > 2) bottomy -= minoffset;

					DimensionLine dim_base = new DimensionLine(
						GCyright[0].X, bottomy,
						GCyright.Last().X, bottomy, 
						"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();

					scene_base = new SceneDimensionLineBlock(dim_base, wtext, SceneDimensionLine.LabelLocation.SmartInside);
					scene_base.StrokeThickness(thickness)
							  .Stroke(Brushes.Black);

					lines.Add(scene_base);
				}
			}

			// The bottom chain is suppressed only when both sets have the same length and match
			// point by point under eqcomp; any difference keeps it.
			if (GCyright.Length > 2)
			{
				bool differ = true;
				if (GCyright.Length == GCyleft.Length) 
				{
					differ = false;
					for (int i = 0, n = GCyright.Length; i < n; i++)
					{
						if (!eqcomp.Equals(GCyright[i], GCyleft[i]))
						{
							differ = true;
							break;
						}
					}

				}

				if (differ)
				{
					for (int i = 0, n = GCyright.Length - 1; i < n; i++)
					{
						string text = ToValueString(Math.Abs(GCyright[i+1].X - GCyright[i].X), "-s[");

						// With no bottom block (because of the full-span case), segments become
						// standalone lines at the overall-line position. Otherwise they are
						// children of the block, placed at bbox.MinY.
						if (scene_base == null) 
						{
							var vy = bbox.MinY - maxoffset;
							DimensionLine chainDim = new DimensionLine(
								GCyright[i].X, vy, 
								GCyright[i+1].X, vy, 
								"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
							lines.Add(new SceneDimensionLine(
								chainDim, 
								text, 
								SceneDimensionLine.LabelLocation.SmartInside
							).StrokeThickness(thickness)
							 .Stroke(Brushes.Black));
						}
						else
						{
							DimensionLine chainDim = new DimensionLine(
								GCyright[i].X, bbox.MinY, 
								GCyright[i+1].X, bbox.MinY, 
								"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
							scene_base.AddChild(1, chainDim, text, SceneDimensionLine.LabelLocation.SmartInside);
						}
					}
				}
			}

			//................................................................
			Point2DEqualityComparer txeqcomp = new Point2DEqualityComparer(3, Point2DEqualityComparerMode.CompareX_Y);

			// The left/right sides use a second comparer created with 3 and mode CompareX_Y.
			// PreparePoints then sorts these sets by Y instead of X.
			var GCx_points1  = boundary_points.Where(delegate(Point2D p) { return p.X > GravityCenter.X; }).ToList();
			GCx_points1.AddRange(inner_boundary_points.Where(delegate(Point2D p) { return p.X > GravityCenter.X; }));

			Point2D[]  GCxtop = PreparePoints(GCx_points1, txeqcomp);

			SceneDimensionLineBlock scene_tey = null;
			// Right-side overall line at maxoffset beyond MaxX, plus 0.07 when a chain follows, as
			// on the bottom side.
			if (GCxtop.Length > 1)
			{
				string wtext = ToValueString(Math.Abs(GCxtop.Last().Y - GCxtop[0].Y), "-s[");

				var left = bbox.MaxX + maxoffset;
				if (GCxtop.Length > 2) left += minoffset;

				DimensionLine dim_tey = new DimensionLine(
					left, GCxtop[0].Y, left, GCxtop.Last().Y,
					"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();

				scene_tey = new SceneDimensionLineBlock(
					dim_tey,
					wtext, SceneDimensionLine.LabelLocation.SmartInside);

				scene_tey.StrokeThickness(thickness)
					     .Stroke(Brushes.Black);

				lines.Add(scene_tey);
			}

			if (GCxtop.Length > 2)
			{
				for (int i = 0, n = GCxtop.Length - 1; i < n; i++)
				{
					string text = ToValueString(Math.Abs(GCxtop[i+1].Y - GCxtop[i].Y), "-s[");

					DimensionLine chainDim = new DimensionLine(
						bbox.MaxX, GCxtop[i].Y, 
						bbox.MaxX, GCxtop[i+1].Y, 
						"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();
					// scene_tey is never null here, because a length above 2 also passed the
					// length-above-1 check that created it.
					scene_tey.AddChild(1, chainDim, text, SceneDimensionLine.LabelLocation.SmartInside);
				}
			}

			//................................................................
			
			var GCx_points2  = boundary_points.Where(delegate(Point2D p) { return p.X < GravityCenter.X; }).ToList();
			GCx_points2.AddRange(inner_boundary_points.Where(delegate(Point2D p) { return p.X < GravityCenter.X; }));

			Point2D[]  GCxbase = PreparePoints(GCx_points2, txeqcomp);

			SceneDimensionLineBlock scene_bax = null;
			if (GCxbase.Length > 1)
			{
				// Same full-span rule as the bottom side: the left overall line is omitted when
				// its end points match the right side's.
				bool fullspan = txeqcomp.Equals(GCxbase[0], GCxtop[0]) && 
				                txeqcomp.Equals(GCxbase.Last(), GCxtop.Last());

				if (!fullspan)
				{
					string wtext = ToValueString(Math.Abs(GCxbase.Last().Y - GCxbase[0].Y), "-s[");

					var left = bbox.MinX - maxoffset;
					DimensionLine dim_bax = new DimensionLine(
						left, GCxbase[0].Y, left, GCxbase.Last().Y,
						"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();

					scene_bax = new SceneDimensionLineBlock(
						dim_bax,
						wtext, SceneDimensionLine.LabelLocation.SmartInside);

					scene_bax.StrokeThickness(thickness)
							 .Stroke(Brushes.Black);

					lines.Add(scene_bax);
				}
			}

			if (GCxbase.Length > 2)
			{
				bool differ = true;
				// Left chain suppression mirrors the bottom side, comparing with the right-side
				// set under txeqcomp.
				if (GCxbase.Length == GCxtop.Length) 
				{
					differ = false;
					for (int i = 0, n = GCxbase.Length; i < n; i++)
					{
						if (!txeqcomp.Equals(GCxbase[i], GCxtop[i]))
						{
							differ = true;
							break;
						}
					}

				}

				if (differ)
				{
					for (int i = 0, n = GCxbase.Length - 1; i < n; i++)
					{
						string text = ToValueString(Math.Abs(GCxbase[i+1].Y - GCxbase[i].Y), "-s[");

						// Without a left block, segments are standalone at bbox.MinX - maxoffset.
						// Otherwise they are children at bbox.MinX.
						if (scene_bax == null) 
						{
							var left = bbox.MinX - maxoffset;
							DimensionLine chainDim = new DimensionLine(
								left, GCxbase[i].Y, left, GCxbase[i+1].Y, 
								"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();

							lines.Add(
								new SceneDimensionLine(
									chainDim, 
									text, 
									SceneDimensionLine.LabelLocation.SmartInside
								).StrokeThickness(thickness)
							     .Stroke(Brushes.Black));
						}
						else
						{
							DimensionLine chainDim = new DimensionLine(
								bbox.MinX, GCxbase[i].Y, 
								bbox.MinX, GCxbase[i+1].Y, 
								"ArrowheadLeft", "ArrowheadRight").WithReferenceLines();

							scene_bax.AddChild(-1, chainDim, text, SceneDimensionLine.LabelLocation.SmartInside);
						}
					}
				}
			}

			return lines;
		}

		//................................................................


		private static Point2D[] PreparePoints(List< Point2D > points, Point2DEqualityComparer eqComparer)
		{ 
			// Sorts the caller's list in place: by X for CompareY_X, by Y otherwise. Values closer
			// than 1E-05 compare as equal, and List.Sort is unstable, so the order among such
			// points is not fixed. Duplicates are then removed with the given comparer, and the
			// result is thinned.
			if (eqComparer.CompareMode == Point2DEqualityComparerMode.CompareY_X) 
			{
				points.Sort(delegate(Point2D va, Point2D vb)
				{ 
					return (Math.Abs(vb.X - va.X) < 1E-05) ? 0 : (va.X < vb.X ? -1 : 1); 
				});
			}
			else
			{
				points.Sort(delegate(Point2D vc, Point2D vd)
				{ 
					return (Math.Abs(vd.Y - vc.Y) < 1E-05) ? 0 : (vc.Y < vd.Y ? -1 : 1); 
				});
			}

			var pts = points.Distinct(eqComparer).ToArray();
			// No input points gives an empty array, which callers treat as "no dimension on this
			// side".
			if (pts.Length == 0) return new Point2D[0];

			List< Point2D > filtered = new List< Point2D >();
			filtered.Add(pts[0]);

			// Example along X: 0, 0.003, 0.2, 0.204, 0.21 keeps 0, 0.2 and 0.21. 0.003 is dropped
			// against 0, 0.204 against 0.2, and 0.21 survives because it is 0.01 from 0.2.
			for (int i = 1, n = pts.Length; i < n; i++)
			{
				// A point within 0.005 of the last kept point along the sort axis is
				// dropped, so chains never get near-zero segments. The check is against the last
				// kept point, so a run of closely spaced points is thinned rather than collapsed.
				Point2D last = filtered[filtered.Count - 1];
				bool discard = eqComparer.CompareMode == Point2DEqualityComparerMode.CompareY_X ?
							   Math.Abs(pts[i].X - last.X) < 0.005 :
							   Math.Abs(pts[i].Y - last.Y) < 0.005;
				if (!discard) filtered.Add(pts[i]); 
			}

			return filtered.ToArray();
		}

		//................................................................

		public enum CoordinateSystemStyle { NONE, XY, XZ, YZ}

		/// <summary>
		/// Draws two perpendicular axes from (x0, y0). The first runs along angle. The second runs
		/// at angle+90° when unflipped, or angle-90° when flip is set. Example: angle PI unflipped
		/// sends the first axis to (x0 - len, y0) and the second to (x0, y0 - len). The style only
		/// picks axis colours; NONE keeps both black.
		/// </summary>
		public static void DrawCoordinateSystem(SketchArea sketch, string xtext, string ytext, double x0, double y0,  Angle angle, 
		                               double len_axis, bool flip, CoordinateSystemStyle style = CoordinateSystemStyle.NONE)
		{
			Brush xbrush = Brushes.Black;
			Brush ybrush = Brushes.Black;
			
			switch (style) 
				{
				case CoordinateSystemStyle.XY: xbrush = Brushes.Red; ybrush = Brushes.Green; break;
				case CoordinateSystemStyle.XZ: xbrush = Brushes.Red; ybrush = Brushes.Blue;  break;
				case CoordinateSystemStyle.YZ: xbrush = Brushes.Green; ybrush = Brushes.Blue; break;
				}

			double x1 = x0 + len_axis * angle.Cos;
			double y1 = y0 + len_axis * angle.Sin;

			//
			// draw x axis
			//
			sketch.CurrentDrawingStrokeThickness = 1.0 * ResolutionAdapter.Instance.DpiFactor;
			// Label gaps of 2 text points horizontally and 1 vertically, converted to sketch
			// units.
			double textoffx = 2.0 * sketch.TextPtUnitScaledX();
			double textoffy = 1.0 * sketch.TextPtUnitScaledY();

			sketch.CurrentDrawingStroke = xbrush;
			sketch.DrawLine(x0, y0, x1, y1);
			sketch.DrawSymbol("LittleArrowheadRight", x1, y1, angle.Deg, AnchorPointId.GLYPH_LOWER_LEFT);

			// The first-axis label anchor is chosen by comparing the angle with ascending
			// thresholds; angles at or above the last one fall to the final branch. Example: 180°
			// is not below 120° but is below 240°, so the label is centred above the tip.
			if (angle < _turning_angles_H[0])
			{
				sketch.DrawText(xtext, x1, y1 + textoffy, 0, AnchorPointId.H_CENTER_TOP);
			}
			else if (angle < _turning_angles_H[1])
			{
				sketch.DrawText(xtext, x1, y1 + textoffy, 0, AnchorPointId.H_CENTER_BOTTOM);
			}
			else if (angle < _turning_angles_H[2])
			{
				sketch.DrawText(xtext, x1 + textoffx, y1, 0, AnchorPointId.V_CENTER_LEFT);
			}
			else
			{
				sketch.DrawText(xtext, x1, y1 + textoffy, 0, AnchorPointId.H_CENTER_TOP);
			}

			double lglen = flip ? -len_axis : len_axis;
			// (-sin, cos) is the direction rotated +90° from the first axis; a negative length
			// under flip reverses it to -90°.
			x1 = x0 -1 * lglen * angle.Sin;
			y1 = y0 +     lglen * angle.Cos;

			//
			// draw y axis
			//
			double angle0    = angle.Rad;
			Angle  fieldangle, 
			       boxangle;

			Angle  turning = Angle.Angle_PI_2;
			// fieldangle is the first axis angle minus 90°. It rotates the second axis arrowhead
			// in both branches.
			fieldangle = new Angle(angle0 - turning.Rad);
			boxangle   = new Angle();
			boxangle.Deg = 95.0;
			
			sketch.CurrentDrawingStroke = ybrush;
			sketch.DrawLine(x0, y0, x1, y1);

			if (flip)
			{
				// Flipped, the second axis runs at angle-90°, the same direction as fieldangle, so
				// the right-pointing glyph is used.
				sketch.DrawSymbol("LittleArrowheadRight", x1, y1, fieldangle.Deg, AnchorPointId.GLYPH_LOWER_LEFT);

				if (angle < _turning_angles_VF[0])
				{
					sketch.DrawText(ytext, x1 + textoffx, y1, 0, AnchorPointId.V_CENTER_LEFT);
				}
				else if (angle < _turning_angles_VF[1])
				{
					sketch.DrawText(ytext, x1, y1 + textoffy, 0, AnchorPointId.H_CENTER_TOP);
				}
				else if (angle < _turning_angles_VF[2])
				{
					sketch.DrawText(ytext, x1, y1 + textoffy, 0, AnchorPointId.H_CENTER_BOTTOM);
				}
				else
				{
					sketch.DrawText(ytext, x1 + textoffx, y1, 0, AnchorPointId.V_CENTER_LEFT);
				}
			}
			else
			{
				// Unflipped, the axis runs opposite to fieldangle, so the left-pointing glyph is
				// drawn with the same rotation.
				sketch.DrawSymbol("LittleArrowheadLeft", x1, y1, fieldangle.Deg, AnchorPointId.GLYPH_LOWER_LEFT);


				// Example: 180° is not below 30° or 165°, but is below 205°, so the label is
				// right-anchored at its horizontal centre, left of the tip.
				if (angle < _turning_angles_V[0])
				{
					sketch.DrawText(ytext, x1 + textoffx, y1, 0, AnchorPointId.V_CENTER_RIGHT);
				}
                else if (angle < _turning_angles_V[1])
				{
					sketch.DrawText(ytext, x1 - textoffx, y1, 0, AnchorPointId.BASELINE_RIGHT);
				}
				else if (angle < _turning_angles_V[2])
				{
					sketch.DrawText(ytext, x1 - textoffx, y1, 0, AnchorPointId.H_CENTER_RIGHT);
				}
				else
				{
					sketch.DrawText(ytext, x1 + textoffx, y1, 0, AnchorPointId.V_CENTER_RIGHT);
				}
			}

			// Only the stroke colour is reset; the stroke thickness set above stays on the sketch.
			sketch.CurrentDrawingStroke = Brushes.Black;
		}

		//................................................................

		private static Angle[] _turning_angles_H = new Angle[]
		{
			new Angle() { Deg = 120.0 }, // upper right -> lower left
			new Angle() { Deg = 240.0 }, // upper left  -> lower right
			new Angle() { Deg = 330.0 }, // upper middle (alternate)
		};

		/// <summary>
		/// Ascending thresholds for placing the unflipped second-axis label; each is checked with
		/// Angle's less-than in order.
		/// </summary>
		private static Angle[] _turning_angles_V = new Angle[]
		{
			new Angle() { Deg = 30.0 },  //                      right up  ->      left down
			new Angle() { Deg = 165.0 }, //     right down (high) -> left (high)   left up
			new Angle() { Deg = 205.0 }, // right (high) up      -> left (high)   left down
		};

		/// <summary>
		/// Ascending thresholds for placing the second-axis label when flip is set.
		/// </summary>
		private static Angle[] _turning_angles_VF = new Angle[]
		{
			new Angle() { Deg = 60.0 },   // lower right -> upper left
			new Angle() { Deg = 240.0 },  // upper right -> lower left
			new Angle() { Deg = 330.0 },  // upper middle
		};

		#endregion

		/// <summary>
		/// Renders a thumbnail brush. The outline and rebars are scaled so the longer bounding-box
		/// side becomes 32 units, then Y is flipped and translated so the box's top-left lands at
		/// the origin. Example: a box 0.5 wide and 0.8 high gives fraction 40 and a translation of
		/// (0, 32).
		/// </summary>
		public static System.Windows.Media.DrawingBrush CreateCrossSectionBrush(int csId, BrareRio.Analysis.Data.CrossSection csData)
		{
			var funiform = CrossSectionDataProcessor.Create(csId, csData);

			DrawingGroup drawing = new DrawingGroup();
			if (funiform != null)
			{
				Geometry csgeometry = null;
				BoundingBox2D bbox  = funiform.GetBoundingBox();

				double longside = Math.Max(bbox.MaxX - bbox.MinX, bbox.MaxY - bbox.MinY);
				double fraction = 32.0 / longside;
				Transform2D fraction_transform = Transform2D.CreateScaleAndFlipY(fraction);
				fraction_transform.Translation = new Vector2D(-fraction * bbox.MinX, +fraction * bbox.MaxY);
			
				csgeometry = funiform.GetGeometry(fraction_transform);
				if (csgeometry != null)
				{
					drawing.Children.Add(
						new GeometryDrawing()
						{
							Brush    = PublicResources.GetBrush("CrossSectionFillingBrush"),
							Pen      = PublicResources.GetPen("CrossSectionDrawingPen"),
							Geometry = csgeometry
						});
					// Rebars are drawn black with a fixed 0.75 pen, after the outline; rebar
					// geometries that come back null are skipped.
					if (funiform is BrareRio.Analysis.UI.ReinforcedCrossSectionDataProcessor reinrec)
					{
						var reinit = reinrec.GetRebarCrossSectionDataProcessor();
						while (reinit.MoveNext())
						{
							Geometry sporegeo = reinit.Current.GetGeometry(fraction_transform);
							if (sporegeo != null)
							{
								drawing.Children.Add(
									new GeometryDrawing()
									{
										Brush    = Brushes.Black,
										Pen      = new Pen() { Brush = Brushes.Black, Thickness = 0.75},
										Geometry = sporegeo
									});
							}
						}
					}
				}
			}
			
			// Reached when the processor could not be created or produced no outline geometry. An
			// exact CrossSectionUnspecified type gets a 24-unit square; any other type, subclasses
			// included, gets a 16-unit warning square. Stretch None keeps the placeholder at its
			// own size, centred, while the normal path below uses Uniform to fill the target and
			// keep the aspect ratio.
			if (drawing.Children.Count == 0)
			{
				//....................................................................

				if (csData.GetType() == typeof(BrareRio.Analysis.Data.CrossSectionUnspecified))
				{
					drawing.Children.Add(
						new GeometryDrawing()
						{
							Brush    = PublicResources.GetBrush("UnspecifiedCrossSectionBrush"),
							Geometry = new RectangleGeometry(new Rect(new Point(0,0), new Point(24,24)))
						});
				}
				else
				{
					drawing.Children.Add(
						new GeometryDrawing()
						{
							Brush    = PublicResources.GetBrush("WarningSignBrush"),
							Geometry = new RectangleGeometry(new Rect(new Point(0,0), new Point(16,16)))
						});
				}

				//....................................................................
				return new DrawingBrush(drawing)
				{
					Stretch    = Stretch.None,
					TileMode   = TileMode.None,
					AlignmentX = AlignmentX.Center,
					AlignmentY = AlignmentY.Center
				};
			}

			return new DrawingBrush(drawing)
			{
				Stretch    = Stretch.Uniform,
				TileMode   = TileMode.None
			};
		}

	}
}
