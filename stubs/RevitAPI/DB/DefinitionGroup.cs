// Stand-in for the Revit API (Autodesk.Revit.DB.DefinitionGroup): not Revit's code, written from the add-ins' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public class DefinitionGroup
  {
    internal DefinitionGroup(string name, int id, DefinitionFile file)
    {
      Name = name;
      Id = id;
      File = file;
      Definitions = new Definitions(this);
    }

    public string Name { get; }
    internal int Id { get; }
    internal DefinitionFile File { get; }
    public Definitions Definitions { get; }
  }
}
