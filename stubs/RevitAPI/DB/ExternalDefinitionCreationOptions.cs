// Stand-in for the Revit API (Autodesk.Revit.DB.ExternalDefinitionCreationOptions): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class ExternalDefinitionCreationOptions
  {
    public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; DataType = dataType; }
    public string Name { get; set; }
    public ForgeTypeId DataType { get; set; }
    public Guid GUID { get; set; } = Guid.Empty;
    public string Description { get; set; } = "";
    public bool Visible { get; set; } = true;
    public bool UserModifiable { get; set; } = true;
  }
}
