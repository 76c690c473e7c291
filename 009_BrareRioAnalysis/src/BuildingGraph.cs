// The building graph of a system: written from its callers (BuildingManager, the isolate / support /
// transfer-load / storey / check-model commands and the JSON export); the first commit lacks it.
using BrareRio.DB;

using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis
{
  /// <summary>
  /// The structural members of a system (nodes) and how they bear on each other (relations with
  /// their connectors), read from the system's result database.
  /// </summary>
  /// <remarks>
  /// CDB record layout (every value an 8-byte double, ids stored as whole numbers):
  /// <list type="bullet">
  /// <item>kwh <see cref="NodeKwh"/>, kwl = node number 1..n: [0] Revit element id, [1] MemberTypeEnum,
  /// [2] member kind (0 none, 1 line, 2 area), [3] structural id, [4] cross section id,
  /// [5] material id, [6] length (internal units), [7] constant thickness (m),
  /// [8..19] coordinate system: origin, basis x, basis y, basis z.</item>
  /// <item>kwh <see cref="RelationKwh"/>, kwl = relation number: [0] node number of the supported
  /// member, [1] node number of the supporting member.</item>
  /// <item>kwh <see cref="ConnectorKwh"/>, kwl = connector unique id: [0] relation number,
  /// [1] kind (1 point, 2 linear), [2] structural element id, [3] start point id, [4] end point id,
  /// [5..7] point or start point, [8..10] end point (internal units).</item>
  /// </list>
  /// Each stored relation gives two: the supported member gets one to its supporting member
  /// (ToSupportingElement, Down), the supporting member one to the supported member (ToActingElement, Up),
  /// both with the same connectors.
  /// </remarks>
  public class BuildingGraph
  {
    public const int NodeKwh = 7700;
    public const int RelationKwh = 7701;
    public const int ConnectorKwh = 7702;

    Autodesk.Revit.DB.Document m_document;
    Dictionary<Autodesk.Revit.DB.ElementId, Node> m_nodes = new Dictionary<Autodesk.Revit.DB.ElementId, Node>();

    public BuildingGraph(Autodesk.Revit.DB.Document doc)
    {
      m_document = doc;
    }

    public int CountNodes { get { return m_nodes.Count; } }

    /// <summary>Replaces the graph by the one the database holds.</summary>
    public void UpdateFrom(ICdb cdb)
    {
      m_nodes.Clear();
      var by_number = new Dictionary<int, Node>();
      foreach (int kwl in cdb.GetKeysForKwh(NodeKwh).OrderBy(k => k))
      {
        double[] r = ReadRecord(cdb, NodeKwh, kwl);
        if (r == null || r.Length < 8)
          continue;
        var node = new Node(new Autodesk.Revit.DB.ElementId((int)r[0]), (Node.MemberTypeEnum)(int)r[1]);
        if ((int)r[2] == 1)
          node.StructuralMember = new StructuralLineMember
          {
            StructuralId = (int)r[3],
            CrossSectionId = (int)r[4],
            Length = r[6],
            CoordinateSystem = ReadTransform(r, 8)
          };
        else if ((int)r[2] == 2)
          node.StructuralMember = new StructuralAreaMember { MaterialId = (int)r[5], ThicknessConstant = r[7] };
        by_number[kwl] = node;
        m_nodes[node.Member] = node;
      }

      var connectors = new Dictionary<int, List<Connector>>();
      foreach (int kwl in cdb.GetKeysForKwh(ConnectorKwh).OrderBy(k => k))
      {
        double[] r = ReadRecord(cdb, ConnectorKwh, kwl);
        if (r == null || r.Length < 8)
          continue;
        var p0 = new Autodesk.Revit.DB.XYZ(r[5], r[6], r[7]);
        Connector c;
        if ((int)r[1] == 2 && r.Length >= 11)
          c = new ConnectorLinear
          {
            Geometry = Autodesk.Revit.DB.Line.CreateBound(p0, new Autodesk.Revit.DB.XYZ(r[8], r[9], r[10])),
            StartPointId = (int)r[3],
            EndPointId = (int)r[4]
          };
        else
          c = new ConnectorPoint { Geometry = Autodesk.Revit.DB.Point.Create(p0) };
        c.UniqueId = kwl;
        c.StructuralElementId = (int)r[2];
        List<Connector> list;
        if (!connectors.TryGetValue((int)r[0], out list))
          connectors[(int)r[0]] = list = new List<Connector>();
        list.Add(c);
      }

      foreach (int kwl in cdb.GetKeysForKwh(RelationKwh).OrderBy(k => k))
      {
        double[] r = ReadRecord(cdb, RelationKwh, kwl);
        Node supported, supporting;
        if (r == null || r.Length < 2 || !by_number.TryGetValue((int)r[0], out supported) || !by_number.TryGetValue((int)r[1], out supporting))
          continue;
        List<Connector> list;
        if (!connectors.TryGetValue(kwl, out list))
          list = new List<Connector>();
        supported.Relations.Add(new Relation(supported, supporting, Relation.TypeEnum.ToSupportingElement, Relation.DirectionEnum.Down, list));
        supporting.Relations.Add(new Relation(supporting, supported, Relation.TypeEnum.ToActingElement, Relation.DirectionEnum.Up, list));
      }
    }

    static unsafe double[] ReadRecord(ICdb cdb, int kwh, int kwl)
    {
      var buffer = new double[64];
      ulong len = (ulong)(buffer.Length * sizeof(double));
      fixed (double* p = buffer)
      {
        if (cdb.read(kwh, kwl, p, &len, CdbReadWriteMode.kNew) != CdbError.NONE)
          return null;
      }
      Array.Resize(ref buffer, (int)(len / sizeof(double)));
      return buffer;
    }

    static Autodesk.Revit.DB.Transform ReadTransform(double[] r, int i)
    {
      var t = Autodesk.Revit.DB.Transform.Identity;
      if (r.Length < i + 12)
        return t;
      t.Origin = new Autodesk.Revit.DB.XYZ(r[i], r[i + 1], r[i + 2]);
      t.BasisX = new Autodesk.Revit.DB.XYZ(r[i + 3], r[i + 4], r[i + 5]);
      t.BasisY = new Autodesk.Revit.DB.XYZ(r[i + 6], r[i + 7], r[i + 8]);
      t.BasisZ = new Autodesk.Revit.DB.XYZ(r[i + 9], r[i + 10], r[i + 11]);
      return t;
    }

    public void ForEachNode(Action<Node> action)
    {
      foreach (var node in m_nodes.Values.ToList())
        action(node);
    }

    /// <summary>The node of a (physical) element, or null.</summary>
    public Node FindNode(Autodesk.Revit.DB.ElementId id)
    {
      Node node = null;
      if (id != null)
        m_nodes.TryGetValue(id, out node);
      return node;
    }

    public Node FindNode(Autodesk.Revit.DB.Element element)
    {
      return element == null ? null : FindNode(element.Id);
    }

    /// <summary>The nodes of the given elements, in their order; ids without a node are skipped.</summary>
    public List<Node> FindNodes(IEnumerable<Autodesk.Revit.DB.ElementId> ids)
    {
      return ids.Select(FindNode).Where(n => n != null).Distinct().ToList();
    }

    public List<Node> FindNodes(Predicate<Node> match)
    {
      return m_nodes.Values.Where(n => match(n)).ToList();
    }

    /// <summary>
    /// The relations of the given elements' nodes, of any of the given types, that lead to a member
    /// outside the given elements.
    /// </summary>
    public List<Relation> AdjacentRelations(List<Autodesk.Revit.DB.ElementId> ids, Relation.TypeEnum type = Relation.TypeEnum.ToAll)
    {
      var nodes = FindNodes(ids);
      var inside = new HashSet<Node>(nodes);
      return nodes.SelectMany(n => n.Relations)
                  .Where(r => (r.Type & type) != 0 && !inside.Contains(r.Target))
                  .ToList();
    }

    public List<Relation> AdjacentRelations(List<Autodesk.Revit.DB.Element> elements, Relation.TypeEnum type = Relation.TypeEnum.ToAll)
    {
      return AdjacentRelations(elements.Where(e => e != null).Select(e => e.Id).ToList(), type);
    }

    /// <summary>The relations from the given elements to the members outside them that support them.</summary>
    public List<Relation> SupportRelations(List<Autodesk.Revit.DB.ElementId> ids)
    {
      return AdjacentRelations(ids, Relation.TypeEnum.ToSupportingElement);
    }

    /// <summary>One structural member of the system.</summary>
    public class Node
    {
      public enum MemberTypeEnum
      {
        Column = 1,
        Girder = 2,
        Wall = 3,
        Slab = 4
      }

      internal Node(Autodesk.Revit.DB.ElementId member, MemberTypeEnum memberType)
      {
        Member = member;
        MemberType = memberType;
      }

      /// <summary>The physical Revit element.</summary>
      public Autodesk.Revit.DB.ElementId Member { get; private set; }
      public MemberTypeEnum MemberType { get; private set; }
      /// <summary>The system's line or area member of the element; null when it has none.</summary>
      public StructuralMember StructuralMember { get; internal set; }
      public List<Relation> Relations { get; } = new List<Relation>();

      public bool HasRelationsOfType(Relation.TypeEnum type)
      {
        return Relations.Any(r => (r.Type & type) != 0);
      }

      public List<Relation> FindRelations(Predicate<Relation> match)
      {
        return Relations.FindAll(match);
      }
    }

    /// <summary>How the target member bears on the source member, and where they meet.</summary>
    public class Relation
    {
      [Flags]
      public enum TypeEnum
      {
        /// <summary>The target supports the source.</summary>
        ToSupportingElement = 1,
        /// <summary>The target acts on (is supported by) the source.</summary>
        ToActingElement = 2,
        ToAll = ToSupportingElement | ToActingElement
      }

      /// <summary>Where the target lies seen from the source.</summary>
      public enum DirectionEnum
      {
        Down,
        Up
      }

      internal Relation(Node source, Node target, TypeEnum type, DirectionEnum direction, List<Connector> connectors)
      {
        Source = source;
        Target = target;
        Type = type;
        Direction = direction;
        Connectors = connectors;
      }

      public Node Source { get; private set; }
      public Node Target { get; private set; }
      public TypeEnum Type { get; private set; }
      public DirectionEnum Direction { get; private set; }
      public List<Connector> Connectors { get; private set; }
    }

    /// <summary>Where two members meet: a structural point or line of the system.</summary>
    public abstract class Connector
    {
      public int UniqueId { get; internal set; }
      public int StructuralElementId { get; internal set; }
    }

    public class ConnectorPoint : Connector
    {
      public Autodesk.Revit.DB.Point Geometry { get; internal set; }
    }

    public class ConnectorLinear : Connector
    {
      public Autodesk.Revit.DB.Curve Geometry { get; internal set; }
      public int StartPointId { get; internal set; }
      public int EndPointId { get; internal set; }
    }

    public abstract class StructuralMember
    {
    }

    public class StructuralLineMember : StructuralMember
    {
      public int StructuralId { get; internal set; }
      public int CrossSectionId { get; internal set; }
      public double Length { get; internal set; }
      public Autodesk.Revit.DB.Transform CoordinateSystem { get; internal set; }
    }

    public class StructuralAreaMember : StructuralMember
    {
      public int MaterialId { get; internal set; }
      public double ThicknessConstant { get; internal set; }
    }
  }
}

namespace BrareRio.Analysis.Data
{
  /// <summary>The building graph as exported to JSON (columns and walls with their relations).</summary>
  public class BuildingGraph
  {
    public List<BuildingGraphMember> Members { get; set; }
  }

  public class BuildingGraphMember
  {
    public string Guid { get; set; }
    public BrareRio.Analysis.BuildingGraph.Node.MemberTypeEnum Type { get; set; }
    public List<BuildingGraphMemberRelation> ActingMembers { get; set; }
    public List<BuildingGraphMemberRelation> SupportingMembers { get; set; }
  }

  public class BuildingGraphMemberRelation
  {
    public string Guid { get; set; }
  }
}
