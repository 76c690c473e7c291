/******************************************************************************/
/* Used Directories                                                           */
/******************************************************************************/
using Autodesk.Revit.DB;
using System;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
/******************************************************************************/
/* Global (Module) Declarations                                               */
/******************************************************************************/
namespace BrareRio.DBUtils
{
    /// <summary>
    /// Base for typed key/value dictionaries. Every public read and write overload goes through the
    /// two private generic helpers. These check the key, call the abstract sub* methods that a
    /// subclass implements against its own store, and turn any exception into a logged failure: a
    /// false result, or a skipped write. Arbitrary objects are kept as Base64 text in the string
    /// store and are decoded through m_serializationBinder, which the constructor seeds with the
    /// general type-name resolver.
    /// </summary>
    public abstract class DictionaryAccessBase : IDictionaryAccess
    {
        /******************************************************************************/
        /* API                                                                        */
        /******************************************************************************/
        public void addSerializationTypeNameResolver(ISerializedTypeResolver r)
        {
            // A null resolver is rejected here before it can reach the binder.
            if (r == null)
                throw new ArgumentNullException();

            // Registers the resolver with the binder that this instance passes to
            // SerializationHelper on every deserializeFromDictionary call.
            m_serializationBinder.addResolver(r);
        }

        /// <summary>
        /// Each typed overload only forwards; the out type becomes T for the subclass, so a key
        /// read here is looked up in the store for that type (in ProjectDictionaryAccess, a
        /// separate map per type).
        /// </summary>
        public bool readFromDictionary(string entryId, out string value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        public bool readFromDictionary(string entryId, out bool value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        public bool readFromDictionary(string entryId, out byte value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        public bool readFromDictionary(string entryId, out int value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        public bool readFromDictionary(string entryId, out double value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        public bool readFromDictionary(string entryId, out ElementId value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        public bool readFromDictionary(string entryId, out Guid value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        public bool readFromDictionary(string entryId, out XYZ value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        public bool readFromDictionary(string entryId, out UV value)
        {
            return readFromDictionaryGeneric(entryId, out value);
        }

        /// <summary>
        /// Reads entryId from the string store and decodes it from Base64 with the shared binder.
        /// The result is false with value default(T) when the key is missing, the stored text is
        /// null, or decoding throws. A null entryId also ends as false, because the
        /// ArgumentNullException from readFromDictionaryGeneric is raised inside this try and
        /// caught.
        /// </summary>
        public bool deserializeFromDictionary<T>(string entryId, out T value)
        {
            value = default(T);

            try
            {
                String sValue;
                bool success = readFromDictionaryGeneric(entryId, out sValue);

                // A present entry holding null counts as absent, so the Base64 decoder is never
                // given null.
                if (!success || sValue == null)
                    return false;

                return SerializationHelper.deserializeFromBase64(sValue,
                    m_serializationBinder, out value);
            }
            catch (Exception ex)
            {
                Application.Instance.logError("Exception in " +
                    "deserializeFromGeneralDictionary().", ex);
                value = default(T);
                return false;
            }
        }

        public void writeToDictionary(string entryId, string value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        public void writeToDictionary(string entryId, bool value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        public void writeToDictionary(string entryId, byte value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        public void writeToDictionary(string entryId, int value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        public void writeToDictionary(string entryId, double value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        public void writeToDictionary(string entryId, ElementId value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        public void writeToDictionary(string entryId, Guid value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        public void writeToDictionary(string entryId, XYZ value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        public void writeToDictionary(string entryId, UV value)
        {
            writeToDictionaryGeneric(entryId, value);
        }

        /// <summary>
        /// Encodes obj as Base64 and stores it in the string store, writing only when the text
        /// differs from what is stored. Example: serializing the same object twice writes once,
        /// because the second call reads back equal text and skips the write.
        /// </summary>
        public void serializeToDictionary<T>(string entryId, T obj)
        {
            try
            {
                String oldValue;
                bool success = readFromDictionaryGeneric(entryId, out oldValue);

                String newValue = SerializationHelper.serializeToBase64(obj);
                // An empty or null encoding leaves any existing entry as it is instead of blanking
                // it.
                if (String.IsNullOrEmpty(newValue))
                    return;

                // !success covers a missing key or a failed read; in either case the new text is
                // written unconditionally.
                if (!success || (newValue != oldValue))
                    writeToDictionaryGeneric(entryId, newValue);
            }
            catch (Exception ex)
            {
                // Any failure here, including a null entryId or a failed encoding, is logged and
                // swallowed, so the caller gets no signal.
                Debug.rvt_assert(false);
                Application.Instance.logError("Excpetion in " +
                    "serializeToDictionary().", ex);
            }
        }

        public void removeFromDictionary(string entryId)
        {
            // Deletes only from the string store, which is where the string overloads and
            // serializeToDictionary keep their entries; entries of other types need
            // deleteFromDictionary with the matching T.
            deleteFromDictionary<String>(entryId);
        }

        public void deleteFromDictionary<T>(string entryId)
        {
            // A null key throws to the caller before the try, unlike store errors, which are only
            // logged.
            if (entryId == null)
                throw new ArgumentNullException();

            try
            {
                // T selects which typed store the subclass removes the key from.
                subDeleteFromDictionary<T>(entryId);
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("Exception in readFromDictionary(),", ex);
            }
        }

        /******************************************************************************/
        /* Constructor                                                                */
        /******************************************************************************/
        protected DictionaryAccessBase()
        {
            // Every instance starts with the general resolver, so old assembly names are remapped
            // without each subclass registering it.
            addSerializationTypeNameResolver(new GeneralSerializationTypeNameResolver());
        }

        /******************************************************************************/
        /* Protected (internal) API                                                   */
        /******************************************************************************/
        protected abstract void subDeleteFromDictionary<T>(String entryId);

        /// <summary>
        /// Subclass contract: return true with value set when entryId exists in the store for T,
        /// otherwise false; exceptions may escape, because the caller catches them.
        /// </summary>
        protected abstract bool subReadFromDictionaryGeneric<T>(string entryId, out T value);

        /// <summary>
        /// Must add or overwrite the entry for entryId in the store for T; exceptions are caught by
        /// writeToDictionaryGeneric.
        /// </summary>
        protected abstract void subWriteToDictionaryGeneric<T>(String entryId, T value);

        /******************************************************************************/
        /* Private (Internal) API                                                     */
        /******************************************************************************/
        private bool readFromDictionaryGeneric<T>(string entryId, out T value)
        {
            // Thrown outside the try, so a null key reaches typed-read callers as an exception
            // instead of a false result.
            if (entryId == null)
                throw new ArgumentNullException();

            try
            {
                return subReadFromDictionaryGeneric<T>(entryId, out value);
            }
            catch (Exception ex)
            {
                // Store failures become false with default(T), the same outcome as a missing key.
                Debug.rvt_assert(false);
                Application.Instance.logError("Exception in readFromDictionary(),", ex);
                value = default(T);
                return false;
            }
            
            
        }

        private void writeToDictionaryGeneric<T>(string entryId, T value)
        {
            // The null check on value can only fire for the reference-type overloads (string,
            // ElementId, XYZ, UV); bool, byte, int, double and Guid never reach it.
            if (entryId == null || value == null)
                throw new ArgumentNullException();
            try
            {
                // Write failures are logged and swallowed, so a caller cannot tell a failed write
                // from a successful one.
                subWriteToDictionaryGeneric(entryId, value);
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("Exception in readFromDictionary(),", ex);
            }
            
        }

        /// <summary>
        /// Holds the resolvers added through addSerializationTypeNameResolver and is reused by
        /// every deserialization this instance performs.
        /// </summary>
        private SerializationTypeNameBinder m_serializationBinder = new SerializationTypeNameBinder();

        /******************************************************************************/
        /* Utility functions                                                          */
        /******************************************************************************/
        class GeneralSerializationTypeNameResolver : ISerializedTypeResolver
        {

            /// <summary>
            /// Rewrites assemblyName in place and never changes typeName. The checks run top to
            /// bottom and the first substring match replaces and returns, so a name containing
            /// several of these fragments is mapped only by the earliest check.
            /// </summary>
            public void getNames(ref string assemblyName, ref string typeName)
            {
                if (assemblyName.Contains("melvoza_base_brarerio_x64"))
                {
                    assemblyName = assemblyName.Replace("melvoza_base_brarerio_x64", "melvoza_base_brarerio_fea");
                    return;
                }

                if (assemblyName.Contains("melvoza_structural_export"))
                {
                    assemblyName = assemblyName.Replace("melvoza_structural_export", "melvoza_fea");
                    return;
                }

                if (assemblyName.Contains("melvoza_structural_export_cpp"))
                {
                    assemblyName = assemblyName.Replace("melvoza_structural_export_cpp", "melvoza_fea_cpp");
                    return;
                }

                if (assemblyName.Contains("melvoza_base_reinforcement_x64"))
                {
                    assemblyName = assemblyName.Replace("melvoza_base_reinforcement_x64", "melvoza_reinforcement_rcg");
                    return;
                }

                if (assemblyName.Contains("melvoza_base_reinforcement_rcg_x64"))
                {
                    assemblyName = assemblyName.Replace("melvoza_base_reinforcement_rcg_x64", "melvoza_reinforcement_rcg");
                    return;
                }

                if (assemblyName.Contains("melvoza_reinforcement_generator"))
                {
                    assemblyName = assemblyName.Replace("melvoza_reinforcement_generator", "melvoza_rcg");
                    return;
                }

                if (assemblyName.Contains("melvoza_results_import"))
                {
                    assemblyName = assemblyName.Replace("melvoza_results_import", "melvoza_results_import_rcg");
                    return;
                }

                if (assemblyName.Contains("melvoza_base_labs"))
                {
                    assemblyName = assemblyName.Replace("melvoza_base_labs", "melvoza_base_rcd");
                    return;
                }

                if (assemblyName.Contains("melvoza_reinforcement_toolbox"))
                {
                    assemblyName = assemblyName.Replace("melvoza_reinforcement_toolbox", "melvoza_rcd");
                    return;
                }

                // Catch-all for any other name carrying this prefix: maps the serialized assembly
                // onto the one this code is loaded from (GetType().Assembly).
                if (assemblyName.Contains("melvoza_base"))
                {
                    string serAssemblyShort = getAssemblyShortName(assemblyName);
                    string currAssembly = getAssemblyShortName(GetType().Assembly.FullName);

                    // A short name of exactly melvoza_base becomes the current assembly's short
                    // name. Otherwise the text after the last underscore is swapped for the
                    // current assembly's suffix. Example: serialized melvoza_base_a_old with
                    // current melvoza_base_b_new gives melvoza_base_a_new. Every occurrence of the
                    // suffix text in the short name is replaced.
                    string replacement = serAssemblyShort == "melvoza_base" ? currAssembly :
                        serAssemblyShort.Replace(getAssemblyNameSufix(serAssemblyShort),
                        getAssemblyNameSufix(currAssembly));
                    // Only the short name is swapped; the version, culture and token parts after
                    // the comma keep their serialized values.
                    assemblyName = assemblyName.Replace(serAssemblyShort, replacement);
                }
            }
        }

        /// <summary>
        /// given string:
        /// X.Y.Z, Version=20.19.3.0, Culture=neutral, PublicKeyToken=0b1fb90aa1fe2ee3 
        /// returns X.Y.Z
        /// </summary>
        /// <param name="assemblyInfo"></param>
        /// <returns></returns>
        static private string getAssemblyShortName(string assemblyInfo)
        {
            // A name without a comma is logged and returned whole, so the caller still gets a
            // usable string.
            int pos = assemblyInfo.IndexOf(',');
            if (pos < 0)
            {
                Application.Instance.logError("Cannot extract assembly name from info.");
                return assemblyInfo;
            }
               
            return assemblyInfo.Substring(0, pos);
        }

        // X.Y.Z => Z
        static private string getAssemblyNameSufix(string assemblyShort)
        {
            // Splits at the last underscore. Example: "a_b_c" has it at index 3 and gives
            // Substring(4, 1) = "c". With no underscore, the failure is logged and an empty string
            // is returned.
            int pos = assemblyShort.LastIndexOf('_');
            if (pos < 0)
            {
                Application.Instance.logError("Cannot extract assembly name from info.");
                return String.Empty;
            }

            return assemblyShort.Substring(pos + 1, assemblyShort.Length - pos - 1);
        }
    }
}
