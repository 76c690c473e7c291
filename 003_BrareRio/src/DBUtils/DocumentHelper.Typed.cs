using System;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    public static partial class DocumentHelper
    {
        /// <summary>The element with the unique id as T, or null if there is none or it is no T.</summary>
        public static T getElement<T>(this Document doc, String uniqueId) where T : Element
        {
            return getElement(doc, uniqueId) as T;
        }

        /// <summary>The element with the id as T, or null if there is none or it is no T.</summary>
        public static T getElement<T>(this Document doc, ElementId id) where T : Element
        {
            return getElement(doc, id) as T;
        }

        /// <summary>The referenced element as T, or null if there is none or it is no T.</summary>
        public static T getElement<T>(this Document doc, Reference reference) where T : Element
        {
            return getElement(doc, reference) as T;
        }
    }
}
