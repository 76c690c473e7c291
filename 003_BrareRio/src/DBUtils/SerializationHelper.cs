/*
 * Turns objects into base64 text through BinaryFormatter and reads them back. On the way back, the
 * given binder, or a default one when it is null, is wrapped in a binder for T, and the return
 * value tells whether a T came out.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrareRio.DBUtils
{
  /// <summary>Binary serialization of objects to and from base64 text.</summary>
  public static class SerializationHelper
  {
    /// <summary>Empty for a null object.</summary>
    public static string serializeToBase64<T>(T obj)
    {
      // A null object gives an empty string, which deserializeFromBase64 rejects with false.
      if (obj == null)
        return string.Empty;
      using (var stream = new MemoryStream())
      {
        new BinaryFormatter().Serialize(stream, obj);
        return Convert.ToBase64String(stream.ToArray());
      }
    }

    public static bool deserializeFromBase64<T>(string base64, System.Runtime.Serialization.SerializationBinder binder, out T value)
    {
      value = default(T);
      if (string.IsNullOrEmpty(base64))
        return false;
      // Malformed base64 throws FormatException here rather than returning false.
      using (var stream = new MemoryStream(Convert.FromBase64String(base64)))
      {
        var formatter = new BinaryFormatter();
        formatter.Binder = new StorableDataTypeBinder<T>(binder ?? new SerializationAssemblyRenameDefaultBinder<object>());
        object obj = formatter.Deserialize(stream);
        // A payload of another type leaves value at default and returns false.
        if (!(obj is T))
          return false;
        value = (T)obj;
        return true;
      }
    }
  }
}
