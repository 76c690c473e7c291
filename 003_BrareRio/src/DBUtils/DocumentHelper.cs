using System.Linq;
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using BrareRio.Utils;
using Units = BrareRio.Utils.Units;

namespace BrareRio.DBUtils
{
    public static partial class DocumentHelper
    {
        /**
         * Gets the Element with the specified id from the specified Document.
         * @throws ArgumentNullException if Document is null
         * @return The Element with the specified id in the specified Document
         */
        public static Element getElement(this Document doc, String uniqueId)
        {
            if (doc == null)
            {
                // Only the document is checked up front; a null uniqueId returns null through the
                // whitespace test, never an exception.
                throw new ArgumentNullException();
            }
            if (String.IsNullOrWhiteSpace(uniqueId))
            {
                return null;
            }

            // Any lookup failure becomes null, so callers treat an unresolvable id the same as a
            // missing element.
            try
            {
                return doc.GetElement(uniqueId);
            }
            catch (Exception /*exception*/)
            {
                return null;
            }
        }

        /**
         * Gets the Element with the specified id from the specified Document.
         * @throws ArgumentNullException if Document is null
         * @return The Element with the specified id in the specified Document
         */
        public static Element getElement(this Document doc, ElementId id)
        {
            if (doc == null)
            {
                throw new ArgumentNullException();
            }
            // Only the invalid id is short-circuited; any other id that resolves to nothing still
            // returns null through the API call or the catch.
            if (id == ElementId.InvalidElementId)
            {
                return null;
            }

            try
            {
                return doc.GetElement(id);
            }
            catch (Exception /*exception*/)
            {
                return null;
            }
        }

        /**
         * Gets the Element referenced by the Reference from the specified Document if possible.
         * @throws ArgumentNullException if Document is null
         * @return the Element or null
         */
        public static Element getElement(this Document doc, Reference reference)
        {
            if (doc == null)
            {
                throw new ArgumentNullException();
            }
            // A null reference returns null and does not throw, unlike a null document.
            if (reference == null)
            {
                return null;
            }

            try
            {
                return doc.GetElement(reference);
            }
            catch (Exception /*exception*/)
            {
                return null;
            }
        }

        /**
         * Gets the Elements with the specified ids from the specified Document.
         * Note that elements may appear multiple times.
         * Elements that cannot be found are omitted.
         * @throws ArgumentNullException if Document or ElementId collection is null
         * @return The Elements in the specified Document
         */
        public static ICollection<Element> getElements(Document doc, IEnumerable<ElementId> ids)
        {
            if (doc == null)
            {
                throw new ArgumentNullException();
            }

            var collection = new List<Element>();
            // The ids are enumerated with no null check, so a null collection fails here with
            // NullReferenceException, not ArgumentNullException.
            foreach (var id in ids)
            {
                Element element = getElement(doc, id);
                // Duplicate ids give duplicate entries; ids that resolve to nothing are dropped,
                // so the result can be shorter than the input.
                if (element != null)
                {
                    collection.Add(element);
                }
            }
            return collection;
        }

        /**
         * Gets the Elements with the specified ids from the specified Document.
         * Note that elements may appear multiple times.
         * Elements that cannot be found are omitted.
         * @throws ArgumentNullException if Document or ElementId collection is null
         * @return The Elements in the specified Document
         */
        public static ICollection<T> getElements<T>(Document doc, IEnumerable<ElementId> ids) where T : Element
        {
            if (doc == null)
            {
                throw new ArgumentNullException();
            }

            var collection = new List<T>();
            foreach (var id in ids)
            {
                // Each id goes through getElement<T>, so only elements that it returns as T are
                // kept; anything it returns as null is skipped.
                T element = getElement<T>(doc, id);
                if (element != null)
                {
                    collection.Add(element);
                }
            }
            return collection;
        }

        /**
         * Gets the Element with the specified ElementIdentifier from the specified Document.
         * This method will also follow the optional ElementIdentifier chain in case it has Links.
         * @throws ArgumentNullException if Document is null
         * @return The Element or null
         */
        public static Element getElement(Document doc, ElementIdentifier id)
        {
            if (doc == null) throw new ArgumentNullException();
            if (id == null) return null;

            // The element is looked up by unique id in the last document of the link chain, not in
            // doc itself.
            Document elementDoc = getElementDocument(doc, id);
            if (elementDoc == null)
            {
                // element link not loaded
                // error was reported
                return null;
            }

            return getElement(elementDoc, id.ElementUniqueId);
        }

        /**
         * Creates an ICollection of ElementIds from the specified ElementSet
         * @throws ArgumentNullException if ElementSet is null
         * @return The collection holding the ElementIds
         */
        public static ICollection<ElementId> toIdCollection(ElementSet set)
        {
            if (set == null) throw new ArgumentNullException();

            ICollection<ElementId> col = new List<ElementId>();
            foreach (Element e in set)
            {
                // Element order follows the set's enumeration order, and an empty set gives an
                // empty list.
                col.Add(e.Id);
            }
            return col;
        }

        /**
         * Returns the Revit Document of the Element that has the specified ID.
         * This method will follow all links that define the ID (ID.getLinkUniqueIds()).
         * @throws ArgumentNullException if baseDoc is null
         * @return The Document that actually contains the Element with the id or null
         */
        public static Document getElementDocument(Document baseDoc, ElementIdentifier id)
        {
            if (baseDoc == null) throw new ArgumentNullException();
            if (id == null) return null;

            // A null or empty link list means the element lives in baseDoc itself.
            if (CollectionExtensions.IsNullOrEmpty(id.LinkUniqueIds))
            {
                // no links involved
                return baseDoc;
            }

            // follow link chain
            Document doc = baseDoc;
            // Each link unique id is resolved inside the document reached by the previous step, so
            // the list must run from the outermost link inward.
            foreach (String linkId in id.LinkUniqueIds)
            {
                RevitLinkInstance link = getElement<RevitLinkInstance>(doc, linkId);
                if (link == null)
                {
                    // A broken chain asserts in debug builds and then returns null; callers must
                    // handle null, not an exception.
                    Debug.rvt_assert(false); // link must be present in document
                    return null;
                }

                doc = link.GetLinkDocument();
                if (doc == null)
                {
                    Debug.rvt_assert(false); // link document for existing instance must be present
                    return null;
                }
            }
            return doc;
        }

        /**
         * Returns the chain of Elements of type RevitLinkInstance that define the link in which an element with the specified ID is located.
         * @throws ArgumentNullException if Document is null
         * @return The chain of Elements of type RevitLinkInstance or null
         */
        public static List<RevitLinkInstance> getElementLinkChain(Document doc, ElementIdentifier id)
        {
            if (doc == null) throw new ArgumentNullException();
            if (id == null) return null;
            // Returns null, not an empty list, when the id has no links, so callers cannot tell
            // "no links" from "broken chain" by the result alone.
            if (CollectionExtensions.IsNullOrEmpty(id.LinkUniqueIds)) return null;

            var col = new List<RevitLinkInstance>();

            Document thisDoc = doc;
            foreach (String linkId in id.LinkUniqueIds)
            {
                RevitLinkInstance link = getElement<RevitLinkInstance>(thisDoc, linkId);
                if (link == null)
                {
                    Debug.rvt_assert(false); // link must be present in document
                    return null;
                }
                // The instance is added before its document is checked, but on failure the whole
                // partial list is dropped and null is returned.
                col.Add(link);

                thisDoc = link.GetLinkDocument();
                if (thisDoc == null)
                {
                    Debug.rvt_assert(false); // link document must be present
                    return null;
                }
            }
            return col;
        }

        /**
         * Performs the provided Document action for the original Document and all linked ones.
         * @throws ArgumentNullException if any argument is null
         */
        public static void applyForThisAndLinkedDocuments(Document baseDoc, Action<Document> f)
        {
            // Recursion is depth-first: a document is visited before its links, and a model linked
            // through several instances is visited once per instance.
            if (baseDoc == null || f == null) throw new ArgumentNullException();

            //base doc action:
            f(baseDoc);

            //linked doc actions:
            var collector = new FilteredElementCollector(baseDoc);
            collector.OfClass(typeof(RevitLinkInstance));
            foreach (RevitLinkInstance link in collector)
            {
                // Unloaded links have no document and are skipped, along with everything nested
                // under them.
                if (link.GetLinkDocument() != null)
                {
                    applyForThisAndLinkedDocuments(link.GetLinkDocument(), f);
                }
            }
        }

        /**
         * Performs the provided Document action for the original Document and all linked ones.
         * The action is provided with the Document as well as the link instance in case the document is linked.
         * @throws ArgumentNullException if any argument is null
         */
        public static void applyForThisAndLinkedDocuments(Document baseDoc, Action<Document, RevitLinkInstance> f)
        {
            if (baseDoc == null || f == null) throw new ArgumentNullException();
            // The top-level document is passed with a null link instance; only linked documents
            // receive their RevitLinkInstance.
            applyForThisAndLinkedDocuments(baseDoc, null, f);
        }

        private static void applyForThisAndLinkedDocuments(Document baseDoc, RevitLinkInstance currentLink, Action<Document, RevitLinkInstance> f)
        {
            if (baseDoc == null || f == null) throw new ArgumentNullException();

            //base doc action:
            f(baseDoc, currentLink);

            //linked doc actions:
            var collector = new FilteredElementCollector(baseDoc);
            collector.OfClass(typeof(RevitLinkInstance));
            foreach (RevitLinkInstance link in collector)
            {
                if (link.GetLinkDocument() != null)
                {
                    // The instance passed on is the one in the parent document that brought this
                    // document in, not the whole chain.
                    applyForThisAndLinkedDocuments(link.GetLinkDocument(), link, f);
                }
            }
        }

        public static Category getCategoryForBuiltIn(this Document doc, BuiltInCategory builtIn)
        {
            if (doc == null) throw new ArgumentNullException();
            // INVALID is rejected early so it never reaches the category lookup or the collector.
            if (builtIn == BuiltInCategory.INVALID) return null;

            try
            {
                Category category;
                try
                {
                    //accessing like this throws an exception when the category is not present
                    category = doc.Settings.Categories.get_Item(builtIn);
                }
                catch (Exception /*creationException*/)
                {
                    category = null;
                }

                // If the category table does not give the category, it is taken from any element
                // of that category; with no such elements the result stays null.
                if (category == null)
                {
                    //find instance of category to get category
                    var collector = new FilteredElementCollector(doc);
                    collector = collector.OfCategory(builtIn);
                    IList<Element> list = collector.ToElements();
                    if (list.Count > 0)
                    {
                        category = list[0].Category;
                    }
                }
                return category;
            }
            catch (Exception e)
            {
                // Any other failure is logged and turned into null, so this method throws only for
                // a null document.
                Application.Instance.logError(String.Format("Failed to resolve BuiltInCategory {0}", builtIn.ToString()), e);
                return null;
            }
        }

        /**
         * Returns the ProjectInfo Element that represents the information about the Project.
         * There is exactly one of these in the model.
         * @return The ProjectInfo Element
         */
        public static Element getProjectInfoElement(this Document doc)
        {
            // doc is not checked; a null document throws NullReferenceException, not
            // ArgumentNullException.
            return doc.ProjectInformation;
        }

        /**
         * Gets the model transformation for the coordinates of the internal Project Base Point.
         * @throws ArgumentNullException if Document is null
         * @return The transformation
         */
        public static Transform getProjectCoordinatesTransformation(Document doc)
        {
            //Project internal origin in project base coordinates excluding rotation
            BasePoint projectBasePoint = null;
            var filter = new FilteredElementCollector(doc);
            filter = filter.OfClass(typeof(BasePoint));
            foreach (BasePoint cur in filter)
            {
                // The first BasePoint that is not shared is taken as the project base point; the
                // shared one is the survey point.
                if (cur.IsShared == false)
                {
                    projectBasePoint = cur;
                    break;
                }
            }
            if (projectBasePoint == null)
            {
                // Without a project base point the identity is returned after logging, so the
                // result is silently untransformed.
                Debug.rvt_assert(false);
                Application.Instance.logError("Failed to find Project Base Point.");
                return Transform.Identity;
            }

            double posEast = 0.0;
            double posNorth = 0.0;
            double posOve = 0.0;
            double posAngle = 0.0;
            Parameters.readParameter(projectBasePoint, BuiltInParameter.BASEPOINT_EASTWEST_PARAM, out posEast);
            Parameters.readParameter(projectBasePoint, BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM, out posNorth);
            Parameters.readParameter(projectBasePoint, BuiltInParameter.BASEPOINT_ELEVATION_PARAM, out posOve);
            Parameters.readParameter(projectBasePoint, BuiltInParameter.BASEPOINT_ANGLETON_PARAM, out posAngle);

            XYZ positionInProjectBasepointCoordinates = new XYZ(posEast, posNorth, posOve);  //in feet
            // The parameters are read in feet and converted to meters to match the meter origin
            // from getActiveProjectLocationTransformation.
            positionInProjectBasepointCoordinates = Units.pt2m(positionInProjectBasepointCoordinates);  //to meters

            //Model internal origin in shared coordinates
            Transform modelInternalOriginToSharedCoordinates = getActiveProjectLocationTransformation(doc);

            //Model internal origin in Project Base coordinates excluding rotation
            XYZ modelInternalOriginInSharedCoordinates = modelInternalOriginToSharedCoordinates.Origin;
            // This value is computed but not used below.
            XYZ modelInternalOriginInProjectBasepointCoordinates = modelInternalOriginInSharedCoordinates.Negate();

            // Check rotation around Z
            Transform rotationOnBasepoint = Transform.CreateRotationAtPoint(XYZ.BasisZ, posAngle, XYZ.Zero);

            //Calculate the transformation form model internal zero to project coordinates
            Transform translateFromProjectBasepointToProjectCoordinates = Transform.CreateTranslation(-positionInProjectBasepointCoordinates);
            // Step order matters: model to shared, then subtract the base point offset, then
            // rotate about the origin by the base point angle; a different order rotates the
            // offset too.
            Transform modelCoordinatesToProjectCoordinates = translateFromProjectBasepointToProjectCoordinates.Multiply(modelInternalOriginToSharedCoordinates);
            modelCoordinatesToProjectCoordinates = rotationOnBasepoint.Multiply(modelCoordinatesToProjectCoordinates);

            return modelCoordinatesToProjectCoordinates;
        }

        /**
         * Gets the model transformation for the coordinates of the internal Shared Base Point.
         * @throws ArgumentNullException if Document is null
         * @return The transformation
         */
        public static Transform getSharedCoordinatesTransformation(Document doc)
        {
            return getActiveProjectLocationTransformation(doc);
        }

        /**
         * Gets the model transformation for the coordinates of the the external (shared) Survey Point.
         * @throws ArgumentNullException if Document is null
         * @return The transformation
         */
        public static Transform getSurveyPointCoordinatesTransformation(Document doc)
        {
            //Shared basepoint in absolute coordinates excluding rotation
            BasePoint sharedBasePoint = null;
            var filter = new FilteredElementCollector(doc);
            filter = filter.OfClass(typeof(BasePoint));
            foreach (BasePoint cur in filter)
            {
                // The first shared BasePoint is treated as the survey point.
                if (cur.IsShared)
                {
                    sharedBasePoint = cur;
                    break;
                }
            }
            if (sharedBasePoint == null)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("Failed to find Survey Point.");
                return Transform.Identity;
            }

            double posEast = 0.0;
            double posNorth = 0.0;
            double posOve = 0.0;
            Parameters.readParameter(sharedBasePoint, BuiltInParameter.BASEPOINT_EASTWEST_PARAM, out posEast);
            Parameters.readParameter(sharedBasePoint, BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM, out posNorth);
            Parameters.readParameter(sharedBasePoint, BuiltInParameter.BASEPOINT_ELEVATION_PARAM, out posOve);

            XYZ positionInSharedBasePointCoordinates = new XYZ(posEast, posNorth, posOve);  //in feet
            // Feet to meters, matching the meter origin of the location transform it is combined
            // with.
            positionInSharedBasePointCoordinates = Units.pt2m(positionInSharedBasePointCoordinates);  //to meters

            //Move the origin to the shared point
            Transform translateToSharedBasepoint = Transform.CreateTranslation(-positionInSharedBasePointCoordinates);
            Transform modelCoordinatesInSharedBasepointCoordinates = getActiveProjectLocationTransformation(doc);

            //Calculate the transformation form model internal zero to project coordinates
            Transform translateToSurveyPoint = translateToSharedBasepoint.Multiply(modelCoordinatesInSharedBasepointCoordinates);
            return translateToSurveyPoint;
        }

        /**
         * Gets the model transformation for the coordinates that are currently used inside the Document.
         * This does also include any transformations that may have been provided by plugins.
         * @throws ArgumentNullException if Document is null
         * @return The transformation
         */
        public static Transform getActiveProjectLocationTransformation(Document doc)
        {
            Transform m2sTransform;
            try
            {
                // The inverse of the active location transform takes model coordinates to shared
                // ones; only its origin is then converted to meters, and the basis stays unitless.
                m2sTransform = doc.ActiveProjectLocation.GetTransform().Inverse;
                m2sTransform.Origin = Units.pt2m(m2sTransform.Origin);  //to meters
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException invalidException)
            {
                Debug.rvt_assert(false);
                Application.Instance.logError("Failed to determine project location transformation.", invalidException);
                // The error is logged and rethrown, so callers of the three coordinate methods get
                // the exception.
                throw;
            }
            return m2sTransform;
        }

        public static FillPatternElement GetSolidFillPattern(Document revitDoc)
        {
            // Returns the first solid fill pattern found in collector order, or null if the
            // document has none.
            var collector = new FilteredElementCollector(revitDoc).OfClass(typeof(FillPatternElement));
            foreach (Element e in collector)
            {
                var pattern = (FillPatternElement)e;
                if (pattern.GetFillPattern().IsSolidFill)
                {
                    return pattern;
                }
            }

            return null;
        }
    }
}
