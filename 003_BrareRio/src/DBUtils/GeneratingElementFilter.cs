/*
 * Accepts an edge when a chosen element produced it. For a family instance it compares the edge
 * reference's element id with the element's id; for any other element it asks Revit which elements
 * generated the geometry. The element comes from the constructor or from setGeneratingElement and
 * must be set before filtering, or filtering throws.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// This filter can be used to filter Edges produced by a specific Element.
    /// E.g. GeometryObjects.Edges of host,
    /// which lie in the border/intersection of the host and an other instance
    /// of a family.
    /// </summary>
    public class GeneratingElementFilter : GeometryObjectFilterBase
    {
        Element m_generatingElement;

        public GeneratingElementFilter()
        {

        }

        public GeneratingElementFilter(Element elem)
        {
            if (elem == null)
            {
                throw new ArgumentNullException();
            }

            m_generatingElement = elem;
        }

        /// <summary>
        /// Accepts null without checking; the null is only caught on the next filter call.
        /// </summary>
        public void setGeneratingElement(Element elem)
        {
            m_generatingElement = elem;
        }

        protected override bool subPassesFilter(GeometryObject geo)
        {
            if (geo == null)
            {
                throw new ArgumentNullException();
            }

            if (m_generatingElement == null)
            {
                throw new Exception("Generating element is null.");
            }

            Reference geoRef = null;

            // Only edges supply a reference, so any other geometry type ends in the exception
            // below.
            if (geo is Edge)
            {
                geoRef = ((Edge)geo).Reference;
            }

            if (geoRef == null)
            {
                throw new Exception("Failed to determine geometry Reference.");
            }

            if (m_generatingElement is FamilyInstance)
            {
                if (geoRef.ElementId == m_generatingElement.Id)
                {
                    return true;
                }
            }
            else
            {
                // The element passes only when it appears among the generators of this geometry.
                ICollection<ElementId> generatingElemIds = m_generatingElement.GetGeneratingElementIds(geo);

                foreach (ElementId elemId in generatingElemIds)
                {
                    if (elemId == m_generatingElement.Id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
