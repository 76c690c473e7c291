/*
 * Gathers identifiers of elements to export from a Revit document and its linked projects.
 * ElementCollector decides whether to limit the export: with no limit every non-type element is
 * taken. Otherwise the current selection is used, with groups opened into their members, or the
 * elements of the active view when nothing is selected. ElementCollectorHelper passes a
 * per-document callback to the link-walking filter. It then drops linked elements whose link
 * instance is not part of the limited set.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using BrareRio.DBUtils;
using Autodesk.Revit.UI;

namespace BrareRio.Rvt2pdf
{
   class ElementCollectorHelper
   {
      public ElementCollectorHelper()
      {
      }

      public HashSet<ElementIdentifier> collectElements(Document baseDoc, ElementSet elementOverride)
      {
         if (baseDoc == null)
            throw new ArgumentNullException();

         // A null or empty override means a full export, so an empty element set limits nothing.
         var overrideElementsInBaseDoc = elementOverride != null && !elementOverride.IsEmpty;

         // the list of element ids, where the first element in the link
         // chain identifies the element
         var elementIds = Filtering.getElementsIncludingLinkedProjects(baseDoc,
            delegate(Document doc)
            {
               var elementList = new HashSet<Element>();

               // only use element overwrite for the base document
               if (doc.GetHashCode() == baseDoc.GetHashCode() && overrideElementsInBaseDoc)
               {
                  foreach (var element in elementOverride)
                  {
                     elementList.Add(element as Element);
                  }
               }
               else
               {
                  var elementCollector = new FilteredElementCollector(doc);
                  // Excludes type elements, so only instances are exported.
                  elementCollector.WhereElementIsNotElementType();

                  foreach (var element in elementCollector)
                  {
                     elementList.Add(element as Element);
                  }
               }

               return elementList;
            });

         if (overrideElementsInBaseDoc)
         {
            // An element reached through a link is kept only if its first link instance, chain[0],
            // is in the override. Elements with an empty chain are always kept. For example, if
            // link instance A is selected and B is not, elements inside A stay and elements inside
            // B are removed.
            elementIds.RemoveWhere(
               delegate(ElementIdentifier id)
               {
                  var remove = false;
                  var chain = DocumentHelper.getElementLinkChain(baseDoc, id);

                  if (!chain.IsNullOrEmpty())
                  {
                     // remove element, if it is contained in a link instance
                     // but the link is not part of the override
                     remove = !(elementOverride.Contains(chain[0] as Element));
                  }

                  return remove;
               });
         }

         return elementIds;
      }

      public static HashSet<ElementIdentifier> getAllElementsIncludingLinkedProjectsVisibleInView(Document baseDoc, View view)
      {
         // the list of element ids, where the first element in the link
         // chain identifies the element
         var elementIds = Filtering.getAllElementsIncludingLinkedProjects(baseDoc, view);
         return elementIds;
      }
   }

   class ElementCollector
   {
      private readonly Document m_doc;
      /// <summary>
      /// True when the export is limited to the selection or the active view; false means
      /// getElementOverride returns null.
      /// </summary>
      private readonly bool m_partialExport;

      public ElementCollector(Document doc, bool useActiveView)
      {
         if (doc == null)
         {
            throw new ArgumentNullException();
         }

         m_doc = doc;
         m_partialExport = useActiveView;
      }

      public ICollection<ElementIdentifier> collectElements()
      {
         ElementCollectorHelper elementCollector = new ElementCollectorHelper();
         return elementCollector.collectElements(m_doc, getElementOverride());
      }

      /// <summary>
      /// Returns null for a full export, the active view's elements when nothing is selected, or
      /// else the selected elements with each group replaced by its members.
      /// </summary>
      private ElementSet getElementOverride()
      {
         if (!m_partialExport)
         {
            return null;
         }

         var apiuiApp = new UIApplication(m_doc.Application);
         var selection = apiuiApp.ActiveUIDocument.Selection;
         var selectedIds = selection.GetElementIds();

         if (selectedIds.Count == 0)
         {
            return Filtering.getElementsInActiveView(m_doc);
         }

         var elems = new ElementSet();

         foreach (var id in selectedIds)
         {
            var e = DocumentHelper.getElement(m_doc, id);

            if (e is Group)
            {
               var g = e as Group;

               // Members are expanded one level only, so a group nested inside a selected group is
               // inserted as the group element itself.
               foreach (var subId in g.GetMemberIds())
               {
                  var sub = DocumentHelper.getElement(m_doc, subId);

                  Debug.rvt_assert(sub != null);

                  if (sub != null)
                  {
                     elems.Insert(sub);
                  }
               }
            }
            else
            {
               elems.Insert(e);
            }
         }

         return elems;
      }
   }
}
