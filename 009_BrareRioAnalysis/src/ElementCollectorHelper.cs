using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using BrareRio.DBUtils;

using ElementIdSet = System.Collections.Generic.HashSet<BrareRio.ElementIdentifier>;
using ElementHashSet = System.Collections.Generic.HashSet<Autodesk.Revit.DB.Element>;

namespace BrareRio.Analysis
{
  /// <summary>
  /// Collects element ids of the base document and all its linked documents.
  /// </summary>
  class ElementCollectorHelper
  {
    // if true, analytical models will get the physical elements as well (wall <-> analytical wall)
    // mapping is done via element id. too costly to get the elevation in any case;
    public bool AutoAddPhysicalElements { get; set; }

    // add grids no matter if they are visible in current view
    public bool ForceGrids { get; set; }

    public ElementCollectorHelper()
    {
      this.AutoAddPhysicalElements = true;
      this.ForceGrids = false;
    }


    // collects all elements based on found links
    public ElementIdSet collectElements(Document baseDoc, ElementSet elementOverride)
    {
      if (baseDoc == null)
        throw new ArgumentNullException();

      // An override replaces only the base document's collection. Linked documents are still fully
      // collected and then filtered below.
      bool overrideElementsInBaseDoc =
          elementOverride != null && !elementOverride.IsEmpty;

      ElementIdSet unfiltered_ids = Filtering.getElementsIncludingLinkedProjects(
        baseDoc, 
        (Document doc) =>
        {
        // collect all possible elements in this document 
        ElementHashSet els = new ElementHashSet();

          if (doc == baseDoc && overrideElementsInBaseDoc)
          {
            foreach (Element e in elementOverride)
              els.Add(e);
          }
          else
          {
            FilteredElementCollector col = new FilteredElementCollector(doc);

            // collect all regular elements in this document 
            col.WhereElementIsNotElementType();

            foreach (Element e in col)
              els.Add(e);
          }

          // Found physical elements go into a separate set, because adding to els while
          // enumerating it would throw.
          if (this.AutoAddPhysicalElements)
          { // add associated elements in addition (separate collection to avoid modifying the set while iterating it)
            ElementHashSet addet_eles = new ElementHashSet();
            foreach (Element e in els)
            {
              var am = e as Autodesk.Revit.DB.Structure.AnalyticalModel;
              if (am != null)
              {

                Element el_phys = DocumentHelper.getElement(doc, am.GetElementId());

                Debug.rvt_assert(el_phys != null);
                if (el_phys != null && !els.Contains(el_phys))
                  addet_eles.Add(el_phys);
              }
            }
            els.UnionWith(addet_eles);
          }

          if (this.ForceGrids)
          { // gather grids explicitly
            FilteredElementCollector col = new FilteredElementCollector(doc);
            foreach (Element e in col.OfClass(typeof(Grid)))
              els.Add(e);
          }
        return els;
      }
      );
      // filter based on linkchain originally passed
      if (overrideElementsInBaseDoc)
      {
        // An element inside a link is kept only if its outermost link instance is among the
        // override elements. Elements of the base document have an empty chain and are kept.
        unfiltered_ids.RemoveWhere( id  =>
        {
          bool removeit = false;
          System.Collections.Generic.List< RevitLinkInstance > chain = DocumentHelper.getElementLinkChain(baseDoc, id);
          if (!chain.IsNullOrEmpty())
          {
            removeit = !elementOverride.Contains(chain[0]);
          }

          return removeit;
        }
       );   
      }

      return unfiltered_ids;
    }
 

    public static ElementIdSet getAllElementsIncludingLinkedProjectsVisibleInView(Document baseDoc, View view)
    {     
        ElementIdSet elements = Filtering.getAllElementsIncludingLinkedProjects(
            baseDoc,
            view,
            null);
 
      return elements;
    }
  }

}
