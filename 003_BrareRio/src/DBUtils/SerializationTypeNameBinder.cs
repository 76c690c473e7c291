using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.DBUtils
{
  /// <summary>
  /// Maps the assembly and type names stored with serialized data to the current ones: each
  /// resolver may rename them, in the order they were added.
  /// </summary>
  public class SerializationTypeNameBinder : System.Runtime.Serialization.SerializationBinder
  {
    private readonly List<ISerializedTypeResolver> m_resolvers = new List<ISerializedTypeResolver>();

    public void addResolver(ISerializedTypeResolver resolver)
    {
      m_resolvers.Add(resolver);
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
      foreach (ISerializedTypeResolver resolver in m_resolvers)
        resolver.getNames(ref assemblyName, ref typeName);

      Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
      if (type != null)
        return type;
      // A type whose assembly version changed is looked up among the loaded assemblies by name.
      string shortName = assemblyName.Split(',').First().Trim();
      return AppDomain.CurrentDomain.GetAssemblies()
        .Where(a => a.GetName().Name == shortName)
        .Select(a => a.GetType(typeName))
        .FirstOrDefault(t => t != null);
    }
  }
}
