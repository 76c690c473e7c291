/*
 * Declares typed read, write and remove operations on named entries stored with a document, an
 * element or the user. Each read returns whether it found the entry and gives the value through an
 * out parameter.
 */
using Autodesk.Revit.DB;
using System;

namespace BrareRio.DBUtils
{
  /// <summary>Named values stored with a document, an element or the user.</summary>
  public interface IDictionaryAccess
  {
    /// <summary>
    /// Callers check the bool before using the value, as MainSystemPathNamePreview does for the
    /// working directory override.
    /// </summary>
    bool readFromDictionary(string entryId, out string value);
    bool readFromDictionary(string entryId, out bool value);
    bool readFromDictionary(string entryId, out byte value);
    bool readFromDictionary(string entryId, out int value);
    bool readFromDictionary(string entryId, out double value);
    bool readFromDictionary(string entryId, out ElementId value);
    bool readFromDictionary(string entryId, out Guid value);
    bool readFromDictionary(string entryId, out XYZ value);
    bool readFromDictionary(string entryId, out UV value);
    bool deserializeFromDictionary<T>(string entryId, out T value);
    /// <summary>
    /// Each write overload takes one of the types the read overloads give back, so a written type
    /// has a matching read.
    /// </summary>
    void writeToDictionary(string entryId, string value);
    void writeToDictionary(string entryId, bool value);
    void writeToDictionary(string entryId, byte value);
    void writeToDictionary(string entryId, int value);
    void writeToDictionary(string entryId, double value);
    void writeToDictionary(string entryId, ElementId value);
    void writeToDictionary(string entryId, Guid value);
    void writeToDictionary(string entryId, XYZ value);
    void writeToDictionary(string entryId, UV value);
    void serializeToDictionary<T>(string entryId, T obj);
    void removeFromDictionary(string entryId);
    void deleteFromDictionary<T>(string entryId);
  }
}
