using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio
{
  /// <summary>
  /// Identifies an element of the model or of a linked model: its unique id and the unique ids
  /// of the link instances leading to it, outermost first.
  /// </summary>
  public sealed class ElementIdentifier : IEquatable<ElementIdentifier>
  {
    private ElementIdentifier(string elementUniqueId, IList<string> linkUniqueIds)
    {
      ElementUniqueId = elementUniqueId;
      LinkUniqueIds = linkUniqueIds;
    }

    public string ElementUniqueId { get; }

    /// <summary>Empty for an element of the host model.</summary>
    public IList<string> LinkUniqueIds { get; }

    public static ElementIdentifier create(Element element)
    {
      return new ElementIdentifier(element.UniqueId, new List<string>());
    }

    public static ElementIdentifier create(Element element, IList<RevitLinkInstance> linkPath)
    {
      return new ElementIdentifier(element.UniqueId, linkPath == null ? new List<string>() : linkPath.Select(l => l.UniqueId).ToList());
    }

    /// <summary>An element in the same (linked) model as the given identifier.</summary>
    public static ElementIdentifier create(Element element, ElementIdentifier sameModelAs)
    {
      return new ElementIdentifier(element.UniqueId, sameModelAs == null ? new List<string>() : sameModelAs.LinkUniqueIds.ToList());
    }

    public bool Equals(ElementIdentifier other)
    {
      return other != null && other.ElementUniqueId == ElementUniqueId && other.LinkUniqueIds.SequenceEqual(LinkUniqueIds);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as ElementIdentifier);
    }

    public override int GetHashCode()
    {
      return LinkUniqueIds.Aggregate(ElementUniqueId?.GetHashCode() ?? 0, (h, id) => h * 31 + id.GetHashCode());
    }

    public override string ToString()
    {
      return string.Join("/", LinkUniqueIds.Concat(new[] { ElementUniqueId }));
    }
  }
}
