/*
 * Converts Revit structural loads into load objects and writes them as text records to a
 * DatStreamWriter. PointLoad.create and LineLoad.create turn a Revit load into LoadPoint lists,
 * scale its vectors by 0.001, set a LoadReference to a host analytical element when one applies,
 * and may rotate the vectors into host or work-plane axes. The exporters each take one load
 * object. Their export methods step through coordinate systems and axes, and a nested Component
 * struct checks one component for a nonzero value before writing its record. LoadExportableBase
 * fixes the title and the coordinate-system and projection flags at construction; the exporters
 * read those flags later.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;
using BrareRio.Utils;
using Application = BrareRio.Application;
using ES = BrareRio.Analysis.Properties;
using FailureHandler = BrareRio.Revit.Supplements.FailureHandler;
using Math = System.Math;
#endregion

#pragma warning disable 1591

namespace BrareRio.Analysis.Export
{
  /// <summary>
  /// Writes each nonzero axis component of a LineLoad as its own LINE or CURV record; export
  /// returns true when at least one record was written.
  /// </summary>
  internal class LineLoadExporter : LoadExporterBase
  {
    internal readonly LineLoad m_load;

    public LineLoadExporter(DatStreamWriter writer, LineLoad load) : base(writer)
    {
      m_load = load;
    }

    public override bool export()
    {
      if (m_load == null)
        return false;
      var atLeastOneComponentExported = false;
      // Both systems are tried, but exportOneComponent drops the one that does not match the load,
      // so at most six components (three force, three moment) reach print.
      foreach (LoadType ltCoord in new LoadType[] { LoadType.Global, LoadType.Local })
      {
        foreach (LoadType ltType in new LoadType[] { LoadType.Force, LoadType.Moment })
        {
          exportOneComponent(ltCoord | ltType | LoadType.X, ref atLeastOneComponentExported);
          exportOneComponent(ltCoord | ltType | LoadType.Y, ref atLeastOneComponentExported);
          exportOneComponent(ltCoord | ltType | LoadType.Z, ref atLeastOneComponentExported);
        }
      }
      return atLeastOneComponentExported;
    }

    private void exportOneComponent(LoadType type, ref bool atLeastOneComponentExported)
    {
      // A load in the local system skips every type carrying Global; any other load skips every
      // type carrying Local.
      if (m_load.UseLocalCoordinateSystem ? (type & LoadType.Global) == LoadType.Global : (type & LoadType.Local) == LoadType.Local)
        return;
      // Only global components of a projected Revit load get the Projected flag.
      if (type.HasFlag(LoadType.Global) && m_load.IsProjectedLoad)
        type |= LoadType.Projected;
      var component = new Component(this, type);
      bool exportedComponent = component.print();
      // Once true the flag stays true, so a later component that prints nothing cannot reset it.
      if (!atLeastOneComponentExported)
        atLeastOneComponentExported = exportedComponent;
    }

    /// <summary>
    /// Holds one LoadType and reaches the load, writer and transforms through the owning exporter.
    /// </summary>
    private struct Component
    {
      private readonly LoadType m_type;
      private LineLoadExporter m_o;

      public Component(LineLoadExporter outer, LoadType type)
      {
        m_o = outer;
        m_type = type;
      }

      public bool print()
      {
        // Fewer than two points cannot describe a line, so nothing is written.
        if (m_o.m_load.LoadPoints.Count < 2)
          return false;
        var loadValuesList = new List<double>();
        foreach (LoadPoint lp in m_o.m_load.LoadPoints)
          loadValuesList.Add(getLoadValue(lp));
        // Only the first and last values go through the writer's isZeroString test; if both pass,
        // no record is written.
        if (m_o.Writer.isZeroString(loadValuesList.First()) && m_o.Writer.isZeroString(loadValuesList.Last()))
        {
          return false;
        }

        var transformedPoints = new List<XYZ>();
        foreach (LoadPoint lp in m_o.m_load.LoadPoints)
        {
          // Points are moved into the export system first; slab export then drops Z to 0.
          XYZ vec = m_o.Transform.OfPoint(lp.Coordinates);
          if (m_o.ExportToSlabSystem)
            vec = new XYZ(vec.X, vec.Y, 0);
          transformedPoints.Add(vec);
        }

        if (m_o.ExportToSlabSystem)
        {
          // After flattening, a line whose ends coincide within 0.001 (a vertical line) cannot
          // carry a PZZ load in slab export, so a failure message and log entry are written
          // instead of a record.
          if (m_type == LoadType.PZZ)
          {
            if (Math.Abs(transformedPoints.First().DistanceTo(transformedPoints.Last())) <
                0.001)
            {
              FailureHandler.AddMessage(FailureHandler.FailureCode.wrong_exported_lineload, m_o.m_load.Element.Id);
              Application.Instance.logMessage(
                $"Export of Planar System does not consider vertical loads projected on a vertical line see LineLoad.Element.Id {m_o.m_load.Element.Id}");
              return false;
            }
          }

          // In slab export, PXX, PYY and MZZ components are rejected with a failure message; other
          // types continue.
          List<LoadType> wrongLineloadTypes = new List<LoadType>
            {LoadType.PXX, LoadType.PYY, LoadType.MZZ};
          if (wrongLineloadTypes.Contains(m_type))
          {
            FailureHandler.AddMessage(FailureHandler.FailureCode.wrong_exported_lineload_maybe_pzz,
              m_o.m_load.Element.Id);
            Application.Instance.logMessage(
              $"Export of Planar System does not consider these horizontal loadings see LineLoad.Element.Id {m_o.m_load.Element.Id}");
            return false;
          }
        }

        // The default LoadReference is AUTO with number 0, so a load counts as referenced only
        // when a typed reference with a positive number was set.
        bool referencing = m_o.m_load.Reference.TypeOfElement != LoadReference.ElementType.AUTO &&
                           m_o.m_load.Reference.ReferencedElementNumber > 0;
        bool linelistExists = loadValuesList.Count > 2;

        // CURV is used only for unreferenced loads with more than two points; referenced loads
        // always write LINE.
        m_o.Writer.Write(" {0}", (!referencing & linelistExists) ? "CURV" : "LINE");
        if (referencing)
          m_o.Writer.Write(" REF {0} NO {1}", m_o.m_load.Reference.TypeOfElement, m_o.m_load.Reference.ReferencedElementNumber);
        if (!String.IsNullOrWhiteSpace(m_o.m_load.Title))
          m_o.Writer.Write(" TITL {0}", m_o.m_load.Title);
        m_o.Writer.Write(" TYPE {0}", m_type);


        if (referencing)
        {
          // A referenced record carries only the first and last value/point pair, even when the
          // load has more points.
          m_o.Writer.Write(" P1 {0} X1 {1} {2} {3}", loadValuesList.First(), transformedPoints.First().X, transformedPoints.First().Y, transformedPoints.First().Z);
          m_o.Writer.Write(" P2 {0} X2 {1} {2} {3}", loadValuesList.Last(), transformedPoints.Last().X, transformedPoints.Last().Y, transformedPoints.Last().Z);
        }
        else
        {
          // n numbers the points within one record. After the fourth point, if more remain, the
          // line ends and a TYPE CONT record restarts at P1. For example, 9 points give P1–P4,
          // P1–P4 and P1.
          int n = 0;
          for (int i = 0; i < loadValuesList.Count; i++)
          {
            double Pz = loadValuesList[i];
            var point = transformedPoints[i];
            n++;
            m_o.Writer.Write(" P{0:D1} {1} X{2:D1} {3} {4} {5}", n, Pz, n, point.X, point.Y, point.Z);
            if ((n >= 4) && (i < loadValuesList.Count - 1))
            {
              n = 0;
              m_o.Writer.WriteLine();
              m_o.Writer.Write("            TYPE CONT");
            }
          }
        }
        m_o.Writer.WriteLine( );

        return true;
      }

      private double getLoadValue(LoadPoint lp)
      {
        // Local types rotate the vector with LocalSystem and the others with Transform; OfVector
        // ignores the origin, so only the axes matter.
        if (isForceType(m_type))
        {
          XYZ forceVector = ((m_type & LoadType.Local) == LoadType.Local) ? m_o.LocalSystem.OfVector(lp.ForceVector) :
                                                                         m_o.Transform.OfVector(lp.ForceVector);
          return getLoadComponent(m_type, forceVector);
        }
        
        XYZ momentumVector = ((m_type & LoadType.Local) == LoadType.Local) ? m_o.LocalSystem.OfVector(lp.MomentumVector) :
                                                                             m_o.Transform.OfVector(lp.MomentumVector);
        return getLoadComponent(m_type, momentumVector);
      }
    }
  }

  /// <summary>
  /// Like the line exporter, but only the three force axes are written; moments are never exported
  /// for area loads.
  /// </summary>
  internal class AreaLoadExporter : LoadExporterBase
  {
    internal readonly AreaLoad m_load;

    public AreaLoadExporter(DatStreamWriter writer, AreaLoad load) : base(writer)
    {
      m_load = load;
    }

    public override bool export()
    {
      if (m_load == null)
        return false;
      var atLeastOneComponentExported = false;
      foreach (LoadType ltCoord in new LoadType[] { LoadType.Global, LoadType.Local })
      {
        exportOneComponent(ltCoord | LoadType.Force | LoadType.X, ref atLeastOneComponentExported);
        exportOneComponent(ltCoord | LoadType.Force | LoadType.Y, ref atLeastOneComponentExported);
        exportOneComponent(ltCoord | LoadType.Force | LoadType.Z, ref atLeastOneComponentExported);
      }
      return atLeastOneComponentExported;
    }

    private void exportOneComponent(LoadType type, ref bool atLeastOneComponentExported)
    {
        // For loads in the local system, types without Local are skipped; for the others, types
        // with Local are skipped.
        if (m_load.UseLocalCoordinateSystem ? (type & LoadType.Local) == 0 : (type & LoadType.Local) == LoadType.Local)
        return;
      if (type.HasFlag(LoadType.Global) && m_load.IsProjectedLoad)
        type |= LoadType.Projected;
      var component = new Component(this, type);
      bool exportedComponent = component.print();
      if (!atLeastOneComponentExported)
        atLeastOneComponentExported = exportedComponent;
    }

    private struct Component
    {
      private readonly LoadType m_type;
      private AreaLoadExporter m_o;

      public Component(AreaLoadExporter outer, LoadType type)
      {
        m_o = outer;
        m_type = type;
      }

      public bool print()
      {
        // A record is written only if at least one loop point has a force value that the writer
        // does not treat as zero.
        if (!hasForce())
          return false;

        m_o.Writer.WriteLine();
        // A load hosted on a SAR writes one AREA REF record that uses the value at the first loop
        // point only.
        if (m_o.m_load.Reference.TypeOfElement == LoadReference.ElementType.SAR)
        {
          Debug.rvt_assert(m_o.m_load.Reference.ReferencedElementNumber > 0, "Hosted Area Load: missing reference to SAR id");
          Debug.rvt_assert(m_o.m_load.LoadLoop.Count() > 0, "Hosted Area Load: no Load value given");

          m_o.Writer.Write(" AREA REF {0} NO {1} ", m_o.m_load.Reference.TypeOfElement, m_o.m_load.Reference.ReferencedElementNumber);
          m_o.Writer.Write("TYPE {0} P1 {1} ", m_type, getLoadValue(m_o.m_load.LoadLoop.First()));
          if (!String.IsNullOrWhiteSpace(m_o.m_load.Title))
            m_o.Writer.Write("TITL {0} ", m_o.m_load.Title);
        }
        else
        {
          m_o.Writer.Write(" AREA TYPE {0} ", m_type);
          if (!String.IsNullOrWhiteSpace(m_o.m_load.Title))
            m_o.Writer.Write("TITL {0} ", m_o.m_load.Title);
          // pID cycles 1–6. Each point is preceded by " $$" and an indented line, except every
          // seventh, which opens a TYPE CONT record instead. For example, 8 points give P1–P6,
          // then P1–P2.
          int nPoints = 0, pID = 0;
          foreach (LoadPoint lp in m_o.m_load.LoadLoop)
          {
            nPoints++;
            pID = (pID % 6) + 1;
            bool isNewRecord = (pID == 1) && (nPoints > 1);
            if (isNewRecord)
            {
              m_o.Writer.WriteLine();
              m_o.Writer.Write("TYPE CONT ");
            }
            else
            {
              m_o.Writer.WriteLine(" $$");
              m_o.Writer.Write("          ");
            }
            // A point without a force value still writes its coordinates, so its P column is
            // padded with blanks.
            double? pLoad = getLoadValue(lp);
            if (pLoad.HasValue)
              m_o.Writer.Write("P{0} {1} \t", pID, pLoad.Value);
            else //somehow one line needs to be fill to avoid error
              m_o.Writer.Write("          \t");

            var pt = m_o.Transform.OfPoint(lp.Coordinates);
            // Slab export forces Z to 0; X and Y keep the transformed values.
            double x = pt.X, y = pt.Y, z = m_o.ExportToSlabSystem ? 0 : pt.Z;
            m_o.Writer.Write("X{0} {1}\t", pID, x);
            m_o.Writer.Write("Y{0} {1}\t", pID, y);
            m_o.Writer.Write("Z{0} {1}", pID, z);
          }
        }

        m_o.Writer.WriteLine();
        return true;
      }

      private bool hasForce()
      {
        foreach (LoadPoint lp in m_o.m_load.LoadLoop)
        {
          double? pLoad = getLoadValue(lp);
          if (pLoad.HasValue && !m_o.Writer.isZeroString(pLoad.Value))
            return true;
        }
        return false;
      }

      /// <summary>
      /// Returns null when the point has no force vector; hasForce and print treat that as no value
      /// rather than zero.
      /// </summary>
      private double? getLoadValue(LoadPoint lp)
      {
        if (lp.ForceVector == null)
          return null;
        XYZ forceVector = ((m_type & LoadType.Local) == LoadType.Local) ? m_o.LocalSystem.OfVector(lp.ForceVector) :
                                                                       m_o.Transform.OfVector(lp.ForceVector);
        return getLoadComponent(m_type, forceVector);
      }
    }
  }

  /// <summary>
  /// Writes one LAR record with the area's number and its transformed outline points.
  /// </summary>
  internal class LoadDistributionAreaExporter : LoadExporterBase
  {
    internal readonly LoadDistributionArea m_lar;

    public LoadDistributionAreaExporter(DatStreamWriter writer, LoadDistributionArea lar) : base(writer)
    {
      m_lar = lar;
    }

    public override bool export()
    {
      if (m_lar == null)
        return false;
      // A null area yields false, but a non-positive number throws, stopping the export.
      if (m_lar.SarNumber <= 0) 
        throw new Exception("LAR has invalid number.");

      Writer.WriteLine();
      Writer.Write("LAR NO {0} ", m_lar.SarNumber);

      // Points are numbered 1, 2, 3… without limit and joined by " $$" line breaks; unlike area
      // loads, no TYPE CONT records are started.
      var nPoints = 0;
      foreach (XYZ pt in m_lar.Points)
      {
        nPoints++;
        XYZ trPt = Transform.OfPoint(pt);
        if (nPoints > 1)
        {
          Writer.WriteLine(" $$");
          Writer.Write("         ");
        }

        double x = trPt.X, y = trPt.Y, z = ExportToSlabSystem ? 0 : trPt.Z;
        Writer.Write("X{0} {1} ", nPoints, x);
        Writer.Write("Y{0} {1} ", nPoints, y);
        Writer.Write("Z{0} {1}", nPoints, z);
      }
      Writer.WriteLine();
      return true;
    }


  }

  /// <summary>
  /// An immutable element type and number pair; the parameterless constructor leaves AUTO and 0,
  /// which the exporters read as no reference.
  /// </summary>
  internal class LoadReference
  {
    public enum ElementType
    {
      AUTO,
      LAR,
      SLN,
      SAR,
      NODE
    }
    private readonly ElementType m_type;
    private readonly int m_number;
    public ElementType TypeOfElement { get { return m_type; } }
    public int ReferencedElementNumber { get { return m_number; } }

    public LoadReference() { }
    public LoadReference(ElementType type, int referenceNo) { m_type = type; m_number = referenceNo; }
  }

  internal class LoadPoint
  {
    /// <summary>
    /// Coordinates start at XYZ.Zero and reject null. Force and moment may stay null, which
    /// AreaLoadExporter reads as a missing value.
    /// </summary>
    private XYZ m_coordinates = XYZ.Zero;
    private XYZ m_forceVector;
    private XYZ m_momentumVector;

    public LoadPoint() { }
    public LoadPoint(XYZ coordinates) { Coordinates = coordinates; }
    public LoadPoint(XYZ coordinates, XYZ forceVector, XYZ momentumVector)
    {
      Coordinates = coordinates;
      ForceVector = forceVector;
      MomentumVector = momentumVector;
    }

    public XYZ Coordinates
    {
      get { return m_coordinates; }
      set
      {
        if (value == null)
          throw new ArgumentNullException();
        m_coordinates = value;
      }
    }
    public XYZ ForceVector
    {
      get { return m_forceVector; }
      set { m_forceVector = value; }
    }
    public XYZ MomentumVector
    {
      get { return m_momentumVector; }
      set { m_momentumVector = value; }
    }
  }

  internal abstract class LoadExportableBase : ExportableBase2, ILoadExportable
  {
    /// <summary>
    /// Starts unreferenced; the create methods replace it when a host element qualifies.
    /// </summary>
    protected LoadReference m_reference = new LoadReference();
    private readonly LoadBase _loadElement;

    protected LoadExportableBase(LoadBase loadElement)
    {
      _loadElement = loadElement;
      // The element id wrapped in double quotes becomes the title written after TITL.
      Title = "\"" + _loadElement.Id.ToString() + "\"";
      // The three flags are read once here from the Revit element, and the create methods and
      // exporters rely on them afterwards.
      UseLocalCoordinateSystem = BoundaryConditionsExportManager.usesHostCoordinateSystem( ( loadElement));
      IsProjectedLoad = isProjectedLoad(loadElement);
      UseWorkPlaneCoordinateSystem = isOrientedToWorkPlane(loadElement);
    }

    public bool UseLocalCoordinateSystem { get; set; }
    public bool IsProjectedLoad { get; private set; }
    public bool UseWorkPlaneCoordinateSystem { get;private set; }

    public LoadReference Reference
    {
      get { return m_reference; }
      set { m_reference = value; }
    }

    public LoadCase LoadCase
    {
      get { return _loadElement.LoadCase; }
    }

    public override Element Element
    {
      get { return _loadElement; }
    }

    /// <summary>
    /// Only Revit line and area loads can be projected, following their IsProjected; point loads
    /// and other elements give false.
    /// </summary>
    protected static bool isProjectedLoad(Element loadElement)
    {
      if (loadElement is Autodesk.Revit.DB.Structure.PointLoad)
        return false;
      if (loadElement is Autodesk.Revit.DB.Structure.LineLoad)
        return (loadElement as Autodesk.Revit.DB.Structure.LineLoad).IsProjected;
      if (loadElement is Autodesk.Revit.DB.Structure.AreaLoad)
        return (loadElement as Autodesk.Revit.DB.Structure.AreaLoad).IsProjected;
      return false;
    }

    protected static bool isOrientedToWorkPlane(Element loadElement)
    {
      if (!(loadElement is LoadBase loadBase))
        return false;
      return loadBase.OrientTo == LoadOrientTo.WorkPlane;
    }

    /// <summary>
    /// Returns null when the element is not a LoadBase, has no work plane id, or the plane is not
    /// found. Otherwise it builds a transform from the plane's X, Y, normal and origin; callers
    /// apply only OfVector, so the origin does not affect their results.
    /// </summary>
    protected static Transform getWorkPlaneCoordinateSystem(Element loadElement)
    {
      if (!(loadElement is LoadBase loadBase) || loadBase.WorkPlaneId == ElementId.InvalidElementId)
        return null;
      SketchPlane workPlane = DocumentHelper.getElement<SketchPlane>(loadBase.Document, loadBase.WorkPlaneId);
      if (workPlane == null)
        return null;
      var testPlane = workPlane.GetPlane();
      Transform localSystem = Transform.Identity;
      localSystem.BasisX = testPlane.XVec;
      localSystem.BasisY = testPlane.YVec;
      localSystem.BasisZ = testPlane.Normal;
      localSystem.Origin = testPlane.Origin;
      return localSystem;
    }
  }

  internal sealed class PointLoad : LoadExportableBase
  {
    private readonly LoadPoint m_loadPoint;

    private PointLoad(LoadPoint lp, LoadBase loadElement) : base(loadElement)
    {
      m_loadPoint = lp;
    }

    public LoadPoint LoadPoint
    {
      get { return m_loadPoint; }
    }

    /// <summary>
    /// Builds one LoadPoint with vectors scaled by 0.001, then sets a reference from the host's
    /// properties. Beam line properties give SLN and point properties give NODE, each only for a
    /// positive number. A non-beam line host in the local system adds a failure message and leaves
    /// the load unreferenced.
    /// </summary>
    public static PointLoad create(Autodesk.Revit.DB.Structure.PointLoad load, ES.PropertyManager pManager, StructuralNumberProvider sIdProvider)
    {
      if (load == null)
        throw new ExportableException("PointLoad is null");

      var lp = new LoadPoint();
      lp.Coordinates = load.Point.pt2m();
      lp.ForceVector = load.ForceVector.pt2m() * 0.001;
      lp.MomentumVector = load.MomentVector.pt2m().pt2m() * 0.001;
      var tmpLoad = new PointLoad(lp, load);

      if (load.HostElement != null)
        {
          var propertyBase = pManager.getProperties(load.HostElement);
          if (propertyBase is ES.ESLineProperties)
          {
            ES.ESLineProperties lineProperty = (propertyBase as ES.ESLineProperties);
            if (lineProperty.AnalysisElementType == ES.ESLineProperties.ElementStiffnessType.Beam)
            {
              var analysisElementId = sIdProvider.GetStructuralLineId(load.HostElementId);
              if (analysisElementId > 0)
                tmpLoad.m_reference = new LoadReference(LoadReference.ElementType.SLN, analysisElementId);
            }
            else if (tmpLoad.UseLocalCoordinateSystem)
            {
              FailureHandler.AddMessage(FailureHandler.FailureCode.wrong_point_load_set, load.Id);
            }
          }
          else if (propertyBase is ES.ESPointProperties)
          {
            var analysisElementId = sIdProvider.GetStructuralPointId(load.HostElement.Id);
            if (analysisElementId > 0)
              tmpLoad.m_reference = new LoadReference(LoadReference.ElementType.NODE, analysisElementId);
          }
        }

        // Runs after referencing; work-plane loads have their force and moment rotated by the
        // plane axes, and without a plane they stay unchanged.
        if (tmpLoad.UseWorkPlaneCoordinateSystem)
      {
               Transform localSystem = getWorkPlaneCoordinateSystem(load);
                if (localSystem != null)
                {
                    lp.ForceVector = localSystem.OfVector(lp.ForceVector);
                    lp.MomentumVector = localSystem.OfVector(lp.MomentumVector);
                }
      }
      
      return tmpLoad;
    }
  }

  internal sealed class LineLoad : LoadExportableBase
  {
    public List<LoadPoint> LoadPoints { get; private set; } = new List<LoadPoint>();

    private LineLoad(LoadBase loadElement) : base (loadElement)
    {

    }

    /// <summary>
    /// Samples the Revit line load into LoadPoints, sets a beam reference or bakes in the slab
    /// axes, then applies work-plane rotation.
    /// </summary>
    public static LineLoad create(Autodesk.Revit.DB.Structure.LineLoad load, StructuralNumberProvider sIdProvider)
    {
      if (load == null)
        throw new ExportableException("LineLoad is null");

      LineLoad tmpLoad = new LineLoad(load);

      Curve loadCurve = load.GetCurve();
      // A straight line needs only its two end points with the end force and moment vectors.
      if (loadCurve is Line)
      {
        tmpLoad.LoadPoints.Add(new LoadPoint
        {
          Coordinates = load.StartPoint.pt2m(),
          ForceVector = load.ForceVector1 * 0.001,
          MomentumVector = load.MomentVector1.pt2m() * 0.001
        });
        tmpLoad.LoadPoints.Add(new LoadPoint
        {
          Coordinates = load.EndPoint.pt2m(),
          ForceVector = load.ForceVector2 * 0.001,
          MomentumVector = load.MomentVector2.pt2m() * 0.001
        });
      }
      else
      {
        // The turning angle comes from the end tangents: atan2 of |d1×d2| and d1·d2 gives 0..π
        // whatever the tangent lengths. Above 0.001 rad, segments = max(2, ceil(12·angle/π)); for
        // example, a quarter arc gives ceil(6) = 6 segments and 7 points. A half circle gives the
        // maximum of 12.
        const int MAX_SEGMENTS = 12;
        Transform t1 = loadCurve.ComputeDerivatives(0, true);
        Transform t2 = loadCurve.ComputeDerivatives(1, true);
        XYZ d1 = t1.OfVector(XYZ.BasisX);
        XYZ d2 = t2.OfVector(XYZ.BasisX);
        double cos = d1.DotProduct(d2);
        double sin = d1.CrossProduct(d2).GetLength();
        double angle = Math.Atan2(sin, cos);
        int segments = 1;
        if (Math.Abs(angle) > 0.001)
          segments = Math.Max(2, (int)Math.Ceiling(MAX_SEGMENTS * angle / Math.PI));
        for (int i = 0; i < segments + 1; i++)
        {
          // t runs over the normalized parameter 0..1, and force and moment are blended linearly
          // between the end vectors by that same t.
          double t = (double)i / segments;
          XYZ coor = loadCurve.Evaluate(t, true);
          XYZ force = (1 - t) * load.ForceVector1 + t * load.ForceVector2;
          XYZ moment = (1 - t) * load.MomentVector1 + t * load.MomentVector2;
          tmpLoad.LoadPoints.Add(new LoadPoint
          {
            Coordinates = coor.pt2m(),
            ForceVector = force * 0.001,
            MomentumVector = moment.pt2m() * 0.001
          });
        }
      }

      if (load.HostElement != null)
      {
        // Stick hosts get an SLN reference whatever number is returned; the exporter treats a
        // number of 0 or less as unreferenced.
        if (load.HostElement is AnalyticalModelStick)//linear load hosted to beam
        {
          var referenceNumber = sIdProvider.GetStructuralLineId(load.HostElementId);
          tmpLoad.m_reference = new LoadReference(LoadReference.ElementType.SLN, referenceNumber);
        }
        else if (load.HostElement is AnalyticalModelSurface && tmpLoad.UseLocalCoordinateSystem) // Linear load hosted to slab
        {
          // For slab hosts in the local system, the vectors are rotated into the host axes here
          // and the flag is cleared, so the exporter then handles them as global components.
          Transform localSystem = load.HostElement.GetLocalCoordinateSystem();
          foreach (LoadPoint lp in tmpLoad.LoadPoints)
          {
            lp.ForceVector = localSystem.OfVector(lp.ForceVector);
            lp.MomentumVector = localSystem.OfVector(lp.MomentumVector);
          }
          tmpLoad.UseLocalCoordinateSystem = false;
        }
      }

      // Work-plane rotation runs after the host rotation, so both can apply to the same points;
      // without a plane the vectors stay unchanged.
      if (tmpLoad.UseWorkPlaneCoordinateSystem)
      {
                Transform localSystem = getWorkPlaneCoordinateSystem(load);
                if (localSystem != null)
                {
                    foreach (LoadPoint lp in tmpLoad.LoadPoints)
                    {
                        lp.ForceVector = localSystem.OfVector(lp.ForceVector);
                        lp.MomentumVector = localSystem.OfVector(lp.MomentumVector);
                    }
                }
      }

      return tmpLoad;
    }

  }
}
