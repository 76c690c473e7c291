// Stand-in for the Revit API (Autodesk.Revit.DB.ElementType): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  /// <summary>A type of elements (family symbol, wall type ...).</summary>
  public class ElementType : Element
  {
    public string FamilyName { get; set; } = "";

    /// <summary>The layers of a host type (wall, floor, roof); null for other types.</summary>
    public CompoundStructure CompoundStructure { get; set; }

    public CompoundStructure GetCompoundStructure() => CompoundStructure;

    /// <summary>The type's preview picture: the stand-in renders nothing, so a blank bitmap of that size.</summary>
    public System.Drawing.Bitmap GetPreviewImage(System.Drawing.Size size) => new System.Drawing.Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));

    /// <summary>Types can be copied unless a stand-in type says otherwise.</summary>
    public virtual bool CanBeCopied => true;

    /// <summary>A new type of the same kind with this type's settable properties and the given name, added to the document.</summary>
    public ElementType Duplicate(string name)
    {
      Document.CheckModifiable();
      var copy = (ElementType)Activator.CreateInstance(GetType());
      foreach (var property in GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0))
        property.SetValue(copy, property.GetValue(this));
      copy.Name = name;
      Document.AddElement(copy);
      return copy;
    }
  }
}
