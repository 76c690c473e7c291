using System;

namespace BrareRio.DBUtils
{
  /// <summary>
  /// A serializable class StorableDataHelper keeps in a DataStorage element of the document.
  /// </summary>
  public interface IStorableData
  {
    /// <summary>The schema the data is stored under.</summary>
    Guid SchemaGUID { get; }

    /// <summary>The DataStorage element holding the data; negative marks it for deletion.</summary>
    int ElementId { get; set; }

    /// <summary>The name the data is found by.</summary>
    string ElementName { get; }

    /// <summary>The binder for reading older data, or null for the default one.</summary>
    System.Runtime.Serialization.SerializationBinder Binder { get; }
  }
}
