/*
 * Maps stored assembly names to current ones during binary deserialization. The binder passes the
 * assembly name through a lookup table, built on first use and keyed by the short name, before
 * resolving the combined type name with Type.GetType.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.DBUtils
{
    static public class AssemblyNameMappingTable
    {
        static Dictionary<string, string> _mappingTable;

        private static Dictionary<string, string> Init()
        {
            return new Dictionary<string, string>
            {
                //DirectDesignUi
                { "melvoza_fea_design_ui", "melvoza_design_ui_fea" }
            };
        }

        public static string Lookup(string assemblyName)
        {
            if (_mappingTable == null)
                _mappingTable = Init();

            // Only the text before the first comma is matched. Example: "melvoza_fea_design_ui,
            // Version=…" becomes "melvoza_design_ui_fea, Version=…"; unmapped names come back
            // unchanged.
            string name = assemblyName.Split(',').FirstOrDefault() ?? assemblyName;

            if (_mappingTable.ContainsKey(name))
                return assemblyName.Replace(name, _mappingTable[name]);

            return assemblyName;
        }

    }

    /// <summary>
/// Solves the renamed assembly problem of version 2020 Assemblys.
/// </summary>
public class SerializationAssemblyRenameDefaultBinder<T> : System.Runtime.Serialization.SerializationBinder where T : class
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        assemblyName = AssemblyNameMappingTable.Lookup(assemblyName);

        var convertTypeName = $"{typeName}, {assemblyName}";
        // Type.GetType returns null when the combined name cannot be resolved.
        return Type.GetType(convertTypeName);
    }
}
}
