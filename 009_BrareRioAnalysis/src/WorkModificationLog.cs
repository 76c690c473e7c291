/*
 * Storable record identified by a fixed schema GUID. It carries an element id and a modification
 * count and is stored under the item name held in SingleItemName. It supplies no custom
 * serialization binder.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Serialization;

using BrareRio.DBUtils;

namespace BrareRio.Analysis
{
    [Serializable]
    public class WorkModificationLog : IStorableData
    {
        private static readonly Guid _schemaGuid = new Guid("FBF619C8-1E88-4748-8722-E36DA5FAD1B2");

        public Guid SchemaGUID { get { return _schemaGuid; } }

        /// <summary>
        /// The field is public and not readonly, so reassigning it changes ElementName for every
        /// instance.
        /// </summary>
        public static string SingleItemName = "WorkModificationLog";

        private int _element_id;

        public int ElementId
        {
            get { return _element_id; }
            set { _element_id = value; }
        }

        public string ElementName
        {
            get { return SingleItemName; }
        }

        /// <summary>
        /// By default null.
        /// </summary>
        public SerializationBinder Binder
        {
            get { return null; }
        }

        /// <summary>
        /// No validation is done, so any int, including a negative one, is stored as given.
        /// </summary>
        public int ModifcationCount { get; set; }

    }
}
