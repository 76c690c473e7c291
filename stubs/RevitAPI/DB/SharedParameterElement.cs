// Stand-in for the Revit API (Autodesk.Revit.DB.SharedParameterElement): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>The element a document keeps for each shared parameter bound in it.</summary>
  public class SharedParameterElement : Element
  {
    private readonly InternalDefinition m_definition;

    internal SharedParameterElement(InternalDefinition definition, Guid guid)
    {
      m_definition = definition;
      GuidValue = guid;
      Name = definition.Name;
    }

    public Guid GuidValue { get; }

    public static SharedParameterElement Lookup(Document document, Guid guid) =>
      document.Elements.OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == guid);
  }
}
