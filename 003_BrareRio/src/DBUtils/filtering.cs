/*
 * Builds Revit element filters and element lists from a document, a view, a selection or a whole
 * tree of linked models, plus a selection filter by runtime type and a helper that finds or
 * creates a line-style subcategory. Comparison choices map both to localized display strings and
 * to Revit rule evaluators, so one enum value drives both the UI text and the filter rule.
 * Linked-model collection runs a caller's per-document function through a helper that tracks the
 * chain of link instances leading to each document and tags every collected element with that
 * chain. The line-style helper opens its own transaction, so it must be called when no other
 * transaction is open on the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.DBUtils
{
    public static class Filtering
    {
        /// <summary>
        /// Although named numeric, it also carries three entries, BeginsWith, EndsWith and
        /// Contains, that only createStringEvaluator accepts; the numeric evaluator and the
        /// display-string conversions throw for them.
        /// </summary>
        public enum NumericComparisonType
        {
            // string and numeric
            BeginsWith,
            EndsWith,
            Contains,
            Less,
            LessOrEqual,
            Equal,
            Greater,
            GreaterOrEqual,
        }

        /// <summary>
        /// Maps the five ordering comparisons to localized labels from the resource provider;
        /// string-only values reach the default branch and throw, so a UI list built from this must
        /// omit them.
        /// </summary>
        public static String comparisonTypeToString(NumericComparisonType compType)
        {
            ResourceProvider provider = PureMgdUtilsResourceMgr.instance().getProvider();

            switch(compType)
            {
                case NumericComparisonType.Less: return provider.GetString("Less_than");
                case NumericComparisonType.LessOrEqual: return provider.GetString("Less_or_Equal_to");
                case NumericComparisonType.Equal: return provider.GetString("Equal_to");
                case NumericComparisonType.Greater: return provider.GetString("Greater_than");
                case NumericComparisonType.GreaterOrEqual: return provider.GetString("Greater_or_Equal_to");
                default: throw new ArgumentException("Unhandled NumericComparisonType", "compType");
            }
        }

        /// <summary>
        /// Inverse of comparisonTypeToString: compares the input against each localized label in
        /// turn and returns the first match, so it only round-trips strings produced under the same
        /// resource provider and culture.
        /// </summary>
        public static NumericComparisonType stringToComparisonType(String compTypeString)
        {
            ResourceProvider provider = PureMgdUtilsResourceMgr.instance().getProvider();

            if(compTypeString == provider.GetString("Less_than")) { return NumericComparisonType.Less; }
            if(compTypeString == provider.GetString("Less_or_Equal_to")) { return NumericComparisonType.LessOrEqual; }
            if(compTypeString == provider.GetString("Equal_to")) { return NumericComparisonType.Equal; }
            if(compTypeString == provider.GetString("Greater_than")) { return NumericComparisonType.Greater; }
            if(compTypeString == provider.GetString("Greater_or_Equal_to")) { return NumericComparisonType.GreaterOrEqual; }
            
            throw new ArgumentException("Unhandled NumericComparisonType", "compType");
        }

        /// <summary>
        /// Builds an integer rule on a built-in parameter: the enum value cast to int becomes the
        /// parameter's element id, the provider reads that parameter from each element, and the
        /// evaluator chosen by compType compares it to val.
        /// </summary>
        public static ElementParameterFilter createParameterFilter(BuiltInParameter param, NumericComparisonType compType, int val)
        {
            ElementId   paramId = new ElementId((int) param);
            ParameterValueProvider  paramValueProvider = new ParameterValueProvider(paramId);
            FilterNumericRuleEvaluator  paramRuleEvaluator = createNumericEvaluator(compType);
            FilterIntegerRule   paramFilterRule = new FilterIntegerRule(paramValueProvider, paramRuleEvaluator, val);

            return new ElementParameterFilter(paramFilterRule);
        }

        /// <summary>
        /// Convenience overload that fixes the tolerance at 1e-10, so values closer than that to
        /// val count as equal when the rule is evaluated.
        /// </summary>
        public static ElementParameterFilter createParameterFilter(BuiltInParameter param, NumericComparisonType compType, double val)
        {
            double eps = 1e-10;
            return Filtering.createParameterFilter(param, compType, val, eps);
        }

        /// <summary>
        /// Same pipeline as the integer overload but with a FilterDoubleRule, whose epsilon sets
        /// how far a parameter value may differ from val and still be treated as equal; string-only
        /// comparison types throw in createNumericEvaluator.
        /// </summary>
        public static ElementParameterFilter createParameterFilter(BuiltInParameter param, NumericComparisonType compType, double val, double epsilon)
        {
            ElementId   paramId = new ElementId((int) param);
            ParameterValueProvider  paramValueProvider = new ParameterValueProvider(paramId);
            FilterNumericRuleEvaluator  paramRuleEvaluator = createNumericEvaluator(compType);
            FilterDoubleRule    paramFilterRule = new FilterDoubleRule(paramValueProvider, paramRuleEvaluator, val, epsilon);

            return new ElementParameterFilter(paramFilterRule);
        }

        /// <summary>
        /// String rule on a built-in parameter; the final true passes case sensitivity, so "Wall"
        /// and "wall" do not match under Equal or Contains.
        /// </summary>
        public static ElementParameterFilter createParameterFilter(BuiltInParameter param, NumericComparisonType compType, String val)
        {
            ElementId   paramId = new ElementId((int) param);
            ParameterValueProvider  paramValueProvider = new ParameterValueProvider(paramId);
            FilterStringRuleEvaluator   paramRuleEvaluator = createStringEvaluator(compType);
            FilterStringRule    paramFilterRule = new FilterStringRule(paramValueProvider, paramRuleEvaluator, val, true);

            return new ElementParameterFilter(paramFilterRule);
        }

        /// <summary>
        /// Only the five ordering comparisons have numeric evaluators; BeginsWith, EndsWith and
        /// Contains fall to the default and throw ArgumentException.
        /// </summary>
        static private FilterNumericRuleEvaluator createNumericEvaluator(NumericComparisonType compType)
        {
            switch(compType)
            {
                case NumericComparisonType.Less: return new FilterNumericLess();
                case NumericComparisonType.LessOrEqual: return new FilterNumericLessOrEqual();
                case NumericComparisonType.Equal: return new FilterNumericEquals();
                case NumericComparisonType.Greater: return new FilterNumericGreater();
                case NumericComparisonType.GreaterOrEqual: return new FilterNumericGreaterOrEqual();
                default: throw new ArgumentException("Unhandled ComparisonType", "compType");
            }
        }

        /// <summary>
        /// Every enum value has a string evaluator here; the ordering cases compare strings rather
        /// than numbers.
        /// </summary>
        static private FilterStringRuleEvaluator createStringEvaluator(NumericComparisonType compType)
        {
            switch(compType)
            {
                case NumericComparisonType.BeginsWith: return new FilterStringBeginsWith();
                case NumericComparisonType.EndsWith: return new FilterStringEndsWith();
                case NumericComparisonType.Contains: return new FilterStringContains();
                case NumericComparisonType.Less: return new FilterStringLess();
                case NumericComparisonType.LessOrEqual: return new FilterStringLessOrEqual();
                case NumericComparisonType.Equal: return new FilterStringEquals();
                case NumericComparisonType.Greater: return new FilterStringGreater();
                case NumericComparisonType.GreaterOrEqual: return new FilterStringGreaterOrEqual();
                default: throw new ArgumentException("Unhandled ComparisonType", "compType");
            }
        }

        /// <summary>
        /// Returns elements of a category whose runtime type matches elementClass; with
        /// derivedClassesPass false only the exact type is kept, with it true subclasses are also
        /// kept. An INVALID category yields an empty list rather than an exception, while a null
        /// class or document throws.
        /// </summary>
        public static IList<Element> getElementsOfClassAndCategory(Type elementClass, BuiltInCategory category, Document doc, bool derivedClassesPass)
        {
            // Type elementClass is the Filter element (i.e. parent class)
            if(null ==  elementClass || null == doc)
                throw new ArgumentNullException();

            if(category == BuiltInCategory.INVALID)
                return new List<Element>();

            // The collector is consumed by the chained OfClass/OfCategory calls, which is why the
            // fallback path builds a fresh one.
            FilteredElementCollector elementCollector = new FilteredElementCollector(doc);

            // Records whether Revit accepted the class filter; false means the list holds every
            // element of the category and must be narrowed by type below.
            bool  passedTest = true;
            IList<Element> elemCollection;
            try
            {
                // Revit's OfClass rejects some API classes with an ArgumentException; the catch
                // then collects by category alone.
                elemCollection = elementCollector.OfClass(elementClass).OfCategory(category).ToElements();
            }
            catch(Autodesk.Revit.Exceptions.ArgumentException)
            {
                elementCollector = new FilteredElementCollector(doc);
                elemCollection = elementCollector.OfCategory(category).ToElements();
                passedTest = false;
            }
            

            if(derivedClassesPass)
            {
                // When OfClass succeeded the list is kept as Revit returned it; only the
                // category-only fallback needs the manual subclass check.
                if (!passedTest)
                {
                    // Mismatches are gathered first and removed in a second pass because removing
                    // from elemCollection while enumerating it would invalidate the enumerator.
                    List<Element> notDerivedItems = new List<Element>();                   
                    foreach (Element el in elemCollection)
                    {
                        Type eltype = el.GetType();
                        if (eltype != elementClass && !eltype.IsSubclassOf(elementClass))
                        {
                            notDerivedItems.Add(el);
                        }
                    }
                    foreach (Element el in notDerivedItems)
                    {
                        elemCollection.Remove(el);
                    }                  
                }
                
            }
            else
            {
                // Exact-type mode runs on both paths: an element whose runtime type is a subclass
                // of elementClass is dropped even if OfClass returned it.
                List<Element>   notDerivedItems = new List<Element>();

                foreach(Element el in elemCollection)
                {
                    Type eltype = el.GetType();
                    if(eltype != elementClass)
                    {
                        notDerivedItems.Add(el);
                    }
                }

                foreach(Element el in notDerivedItems)
                {
                    elemCollection.Remove(el);
                }
            }
            if (elemCollection == null) { elemCollection = new List<Element>(); }

            return elemCollection;

        }

        /// <summary>
        /// Appends the view's elements to the caller's ElementSet instead of replacing it, so
        /// repeated calls accumulate elements from several views.
        /// </summary>
        public static void getElementsInView(Document doc, View view, ref ElementSet ss)
        {
            List<Element> elSet = getElementsInView(doc, view);

            foreach(Element item in elSet)
            {
                ss.Insert(item);
            }
        }

        /// <summary>
        /// Passing view.Id limits the collector to elements visible in that view, and
        /// WhereElementIsNotElementType removes type elements so only instances remain.
        /// </summary>
        public static List<Element> getElementsInView(Document doc, View view)
        {
            List<Element> elSet = new List<Element>();

            FilteredElementCollector view_filter = new FilteredElementCollector(doc, view.Id);
            view_filter.WhereElementIsNotElementType();
            FilteredElementIterator iterator = view_filter.GetElementIterator();
            iterator.Reset();
            
            while (iterator.MoveNext())
            {
                Element elem = iterator.Current; 
                elSet.Add(elem);
            }

            return elSet;
        }

        /// <summary>
        /// Collects from whichever view is active in doc; the result is a new ElementSet, so
        /// nothing carries over between calls.
        /// </summary>
        public static ElementSet getElementsInActiveView(Document doc)
        {
            ElementSet elSet = new ElementSet();
            
            Filtering.getElementsInView(doc, doc.ActiveView, ref elSet);
            
            return elSet;
        }

        /// <summary>
        /// Resolves each id through doc.GetElement in the collection's enumeration order; an
        /// ElementSet is returned for APIs that expect that type.
        /// </summary>
        public static ElementSet getSelectedElements(ICollection<ElementId> eIds, Document doc)
        {
            ElementSet selection = new ElementSet();
            foreach(ElementId eId in eIds)
            {
                selection.Insert(doc.GetElement(eId));
            }

            return selection;
        }

        /// <summary>
        /// Same lookup as getSelectedElements but keeps a List, preserving order and any repeated
        /// ids.
        /// </summary>
        public static List<Element> getSelectedElementList(ICollection<ElementId> eIds, Document doc)
        {
            List<Element> selection = new List<Element>();
            foreach(ElementId eId in eIds)
            {
                selection.Add(doc.GetElement(eId));
            }

            return selection;
        }

        /// <summary>
        /// Passing null as the view means no document is restricted to a view, so every element
        /// passing the filter is collected in the base document and in each linked one.
        /// </summary>
        public static HashSet<ElementIdentifier> getAllElementsIncludingLinkedProjects(Document baseDoc, ElementFilter filter = null)
        {
            if(baseDoc == null)
                throw new ArgumentNullException();

            return Filtering.getAllElementsIncludingLinkedProjects(baseDoc, null, filter);
        }

        /// <summary>
        /// A null filter becomes ElementIsElementTypeFilter(true), the inverted form that passes
        /// instances and rejects element types.
        /// </summary>
        public static HashSet<ElementIdentifier> getAllElementsIncludingLinkedProjects(Document baseDoc, View view, ElementFilter filter = null)
        {
            if(baseDoc == null)
                throw new ArgumentNullException();
            if(filter == null)
                filter = new ElementIsElementTypeFilter(true);

            // The delegate runs once per document supplied by the link traversal, with doc being
            // the base or a linked document.
            return Filtering.getElementsIncludingLinkedProjects(baseDoc,
                                                             delegate(Document doc)
                                                             {
                                                                FilteredElementCollector collector = null;
                                                                // In order to filter on the current document's view, it must belong to the same document!
                                                                if(view != null && view.Document.GetHashCode() == doc.GetHashCode())
                                                                {
                                                                    collector = new FilteredElementCollector(doc, view.Id);
                                                                }
                                                                else
                                                                {
                                                                    collector = new FilteredElementCollector(doc);
                                                                }
                                                                // The same filter instance is applied to every
                                                                // document in the traversal.
                                                                collector.WherePasses(filter);
                                                                return collector.ToElements();
                                                             });
        }

        /// <summary>
        /// Generic entry point: f decides which elements each document contributes, and the helper
        /// adds link-path bookkeeping and collects the results into one set.
        /// </summary>
        public static HashSet<ElementIdentifier> getElementsIncludingLinkedProjects(Document doc, Func<Document, ICollection<Element>> f)
        {
            if(doc == null || f == null)
                throw new ArgumentNullException();

            LinkedProjectCollectorHelper    collectorHelper = new LinkedProjectCollectorHelper(f);
            return collectorHelper.collect(doc);
        }


        //
        // PRIVATE
        //

        private class LinkedProjectCollectorHelper
        {
            /// <summary>
            /// Caller-supplied per-document query, set once in the constructor and never replaced.
            /// </summary>
            private readonly Func<Document, ICollection<Element>>   m_collectionFn;
            /// <summary>
            /// Result set, recreated at the start of every collect call so each call returns a
            /// separate set.
            /// </summary>
            private HashSet<ElementIdentifier>  m_collectedIdentifiers;
            /// <summary>
            /// Chain of link instances from the base document down to the document currently being
            /// visited; it is rebuilt on each visit and copied into every identifier created for a
            /// linked element.
            /// </summary>
            private List<RevitLinkInstance> m_linkPath = new List<RevitLinkInstance>();

            public LinkedProjectCollectorHelper(Func<Document, ICollection<Element>> collectionFn)
            {
                if(collectionFn == null)
                    throw new ArgumentNullException();

                this.m_collectionFn = collectionFn;
            }

            /// <summary>
            /// For each document visited, the path is updated first and then the elements from
            /// m_collectionFn are turned into identifiers carrying that path. Example: base holds
            /// link A to document DA, and DA holds link B. Visiting the base clears the path;
            /// visiting A finds no entry whose link document is the base, so the path becomes [A];
            /// visiting B finds A at index 0 because A links to DA, B's host, so the path becomes
            /// [A, B]. A later sibling link C in the base resets it to [C].
            /// </summary>
            public HashSet<ElementIdentifier> collect(Document baseDoc)
            {
                if(baseDoc == null)
                    throw new ArgumentNullException();

                m_collectedIdentifiers = new HashSet<ElementIdentifier>();
                DocumentHelper.applyForThisAndLinkedDocuments(baseDoc, delegate(Document doc, RevitLinkInstance currentLink)
                    {
                        // The query runs before the path update, but its result is used only after
                        // the path is current for this document.
                        ICollection<Element>    tmpCollection = m_collectionFn(doc);

                        if(currentLink == null)
                        {
                            // A null link marks the base document, whose elements carry no link
                            // path.
                            Debug.rvt_assert(doc == baseDoc);
                            m_linkPath.Clear();
                        }
                        else
                        {
                            // Looks for the path entry whose linked document is the document that
                            // hosts currentLink, that is its parent in the chain.
                            int foundIndex = m_linkPath.FindIndex(delegate(RevitLinkInstance candidate)
                                                                        {
                                                                            return candidate.GetLinkDocument() == currentLink.Document;
                                                                        });
                            if(foundIndex < 0)
                            {
                                // link document is NOT part of the linked document path!
                                m_linkPath.Clear();
                            }
                            else
                            {
                                // link is still part of the current path. We need to erase path elements AFTER current one
                                m_linkPath = m_linkPath.GetRange(0, foundIndex+1);
                            }
                            // After truncation or reset, the current link is appended so the path
                            // ends at the document being visited.
                            m_linkPath.Add(currentLink);
                        }

                        // Empty results return only after the path is updated, so links nested in
                        // this document find it on the path.
                        if(tmpCollection.Count == 0)
                            return;

                        foreach(Element item in tmpCollection)
                        {
                            ElementIdentifier   tmpEID = null;
                            // An empty path means the element lives in the base document, so the
                            // identifier is created without link information.
                            if(m_linkPath.IsNullOrEmpty())
                            {
                                tmpEID = ElementIdentifier.create(item);
                            }
                            else
                            {
                                tmpEID = ElementIdentifier.create(item, m_linkPath);
                            }
                            // Identifiers go into a HashSet, so ones that compare equal under
                            // ElementIdentifier's equality are kept once even if several documents
                            // or queries return them.
                            m_collectedIdentifiers.Add(tmpEID);
                        }
                      });
                return m_collectedIdentifiers;
            }
        }

    }

    /// <summary>
    /// Wrapper Class for Revit's Selection Filter Interface
    /// </summary>
    /// <typeparam name="T">Revit API Type, e.g. Floor, Plane, Ceiling, etc.</typeparam>
    /// <example>
    /// <code>
    ///     Selection selection = commandData.Application.ActiveUIDocument.Selection;
    ///     
    ///     SelectionFilterByClass&lt;Wall&gt; filter = new SelectionFilterByClass&lt;Wall&gt;();
    ///     IList&lt;Reference&gt;    selectedRefs = selection.PickObjects(ObjectType.Element, filter);
    ///     
    ///     ElementSet  infilWalls = new ElementSet();
    ///     foreach(Reference r in selectedRefs)
    ///     {
    ///         infilWalls.Insert(doc.GetElement(r));
    ///     }
    /// </code>
    /// </example>
    public sealed class SelectionFilterByClass<T> : Autodesk.Revit.UI.Selection.ISelectionFilter
    {
        /// <summary>
        /// Left at its default of false because the constructor does not assign it, so
        /// AllowReference rejects every reference and picking is limited to whole elements.
        /// </summary>
        private bool    m_allowReferences;

        public SelectionFilterByClass()
        {

        }

        /// <summary>
        /// Uses a runtime type test, so elements of subclasses of T pass as well as T itself.
        /// </summary>
        public Boolean AllowElement(Element elem)
        {
            return (elem is T);
        }

        public Boolean AllowReference(Reference reference, XYZ position)
        {
            return m_allowReferences;
        }
    }

    public static class CategoryHelper
    {
        /// <summary>
        /// Overload without a line pattern; the new subcategory keeps Revit's default pattern.
        /// </summary>
        public static Category GetLineCategory(String lineCategoryName, Autodesk.Revit.DB.Color color, Int32 lineWeight, Autodesk.Revit.DB.Document doc)
        {
            return CategoryHelper.GetLineCategory(lineCategoryName, color, lineWeight, null, doc);
        }

        /// <summary>
        /// Retrieve (or create) a sub-category
        /// </summary>
        public static Category GetLineCategory(String lineCategoryName, Autodesk.Revit.DB.Color color, Int32 lineWeight, String linePatternName, Autodesk.Revit.DB.Document doc)
        {
            // Stays null and is returned as null when the Lines category is missing or the
            // transaction fails to start.
            Category view_line_category = null; //the newly created line category for what we need

            try
            {
                // This exception is caught by the method's own catch below, so a weight below 1
                // leads to an assertion and a null return rather than reaching the caller.
                if (lineWeight < 1)
                {
                    throw new ArgumentOutOfRangeException("lineWeight", "Line Weighthas to be greater 0!");
                }
                LinePatternElement linePattern = null;
                // Only a non-blank name is looked up; if the lookup finds no pattern, the pattern
                // step is skipped further down.
                if (!String.IsNullOrWhiteSpace(linePatternName))
                {
                    linePattern = LinePatternElement.GetLinePatternElementByName(doc, linePatternName);
                }
                
                //the parent line category
                Category line_category = doc.Settings.Categories[BuiltInCategory.OST_Lines];
                // Subcategories are created under the built-in Lines category, which is where line
                // styles live in Revit.
                if (null != line_category) //find the category
                {
                    //test whether we have created the specified category name for the view line
                    if (!line_category.SubCategories.Contains(lineCategoryName))
                    {
                        // The creation and all property settings happen in one transaction, so
                        // either the whole configured subcategory is committed or none of it.
                        using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(doc, "Create LineStyle SubCategory"))
                        {
                            // Start fails when another transaction is already open on the
                            // document; in that case nothing is created and null is returned.
                            if (TransactionStatus.Started == trans.Start()) //create a new transaction
                            {
                                //create a new subcategory of the line category
                                view_line_category = doc.Settings.Categories.NewSubcategory(
                                    line_category, lineCategoryName);

                                //set the line color
                                view_line_category.LineColor = color;
                                //set the line weight
                                view_line_category.SetLineWeight(lineWeight, GraphicsStyleType.Projection);
                                //set the line pattern
                                if (linePattern != null)
                                {
                                    // Pattern, color and weight are set for the Projection
                                    // graphics style only; the cut style is left as Revit creates
                                    // it.
                                    view_line_category.SetLinePatternId(linePattern.Id, GraphicsStyleType.Projection);
                                }

                                // Committing makes the new subcategory and its settings part of
                                // the document; disposing without commit would roll them back.
                                trans.Commit(); //commit the new object after the line category settings
                            }
                        }
                    }
                    else //the wanted style already exists
                    {
                        // An existing subcategory is returned unchanged, so color, weight and
                        // pattern arguments are ignored when the name already exists.
                        view_line_category = line_category.SubCategories[lineCategoryName];
                    }
                }           
            }
            catch (Exception e)
            {
                // Any failure, including the weight check and Revit API exceptions, is reported
                // through the assertion helper and turned into a null result.
                Debug.rvt_assert(false, String.Format("Exception thrown: {0}", e.Message));
                return null;
            }
            return view_line_category;
        }
    }
}
