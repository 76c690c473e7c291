namespace BrareRio.DBUtils
{
  /// <summary>Renames the assembly and type names of serialized data to the current ones.</summary>
  public interface ISerializedTypeResolver
  {
    void getNames(ref string assemblyName, ref string typeName);
  }
}
