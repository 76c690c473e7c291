using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Provides read and write access to a dictionary object.
    /// </summary>
	public static class DictionaryAccess
	{
        /// <summary>
        /// These keys are stored as entries of the element dictionary; renaming one makes values
        /// written under the old key unreadable.
        /// </summary>
        public const string RcdMraToDimensionsKey = "RCD_MRA_DIMENSIONS_KEY";
        public const string RcdMraToTagKey = "RCD_MRA_TAG_KEY";
        public const string RcdDimensionToMraKey = "RCD_DIMENSION_MRA_KEY";
        public const string RcdOriginalBarInfoKey = "RCD_ORIGINAL_REBAR_INFO";
        public const string RcdOriginalBarClassKey = "RCD_ORIGINAL_REBAR_CLASS";
        public const string RcdAnnotationShape = "BrareRio_Annotation_Shape";

        /// <summary>
        /// Get a known class type from the dictionary. Less boiler plate code writing required, however the type must match the stored type. Otherwise failure at run time or weird stuff may appear.
        /// </summary>
        /// <typeparam name="T">The target type. Must match the stored type.</typeparam>
        /// <param name="element">The target Element.</param>
        /// <param name="key">The Key of the value to retrieve from the dictionary. Must match the key used when writing the value.</param>
        /// <returns>The value or null if not found */</returns>
        public static T Get<T>(Element element, string key)
        {
            // Returns default(T) when the key is absent, so callers cannot tell a missing entry
            // from a stored default; use the overload with the out value for that.
            ElementDictionaryAccess access = new ElementDictionaryAccess(element);
            T b;
            access.deserializeFromDictionary<T>(key, out b);
            return b;
        }

        /// <summary>
        /// Get a known class type from the dictionary. Less boiler plate code writing required, however the type must match the stored type. Otherwise failure at run time or weird stuff may appear.
        /// </summary>
        /// <typeparam name="T">The target type. Must match the stored type.</typeparam>
        /// <param name="element">The target Element.</param>
        /// <param name="key">The Key of the value to retrieve from the dictionary. Must match the key used when writing the value.</param>
        /// <param name="value">The value or null if not found */</param>
        /// <returns>true if the value was found.</returns>
        public static bool Get<T>(Element element, string key, out T value)
        {
            // The type T selects the typed map to read from, so a value written as int is not
            // found when read as double.
            ElementDictionaryAccess access = new ElementDictionaryAccess(element);
            return access.deserializeFromDictionary<T>(key, out value);
        }

        /// <summary>
        /// Adds a value to the dictionary.
        /// </summary>
        /// <typeparam name="T">The value type.</typeparam>
        /// <param name="element">The target element.</param>
        /// <param name="key">The value key.</param>
        /// <param name="value">The value to be stored.</param>
        public static void Set<T>(Element element, string key, T value)
        {
            // Writes straight to the element, so an open transaction is needed.
            ElementDictionaryAccess access = new ElementDictionaryAccess(element);
            access.serializeToDictionary<T>(key, value);
        }

        /// <summary>
        /// The id must resolve to an element; a null element is rejected by the ElementDictionary
        /// constructor.
        /// </summary>
        public static void Set<T>(Document document, ElementId elementId, string key, T value)
        {
            Element elem = document.GetElement(elementId);
            Set<T>(elem, key, value);
        }

        /// <summary>
        /// Writes the same key and value to every element in the list, each as a separate entity
        /// update.
        /// </summary>
        public static void Set<T>(Document document, IList<ElementId> elementIds, string key, T value)
        {
            elementIds.ForEach(id => Set<T>(document, id, key, value));
        }
    }

    /// <summary>
    /// All data written through this class shares this fixed user id, so it lands in one dictionary
    /// per element.
    /// </summary>
    public class ElementDictionaryAccess : ElementDictionary
    {
        /// <summary>
        /// Creates a new ElementDictionaryAccess for an element.
        /// </summary>
        /// <param name="element">The target element.</param>
        public ElementDictionaryAccess(Element element)
          : base(element, "FBABFC2C-90BA-4A52-AB46-737CF2AD53AA")
        {
        }
    }
}
