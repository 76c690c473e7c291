/*
 * Compares ElementIds by IntegerValue for hash-based collections, treating two nulls as equal and
 * a single null as unequal.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BrareRio.Analysis {
	class ElementIdComparer : IEqualityComparer<ElementId> {
		public bool Equals ( ElementId id1, ElementId id2 ) {
			if ( id2 == null && id1 == null ) {
				return true;
			} else if ( id1 == null || id2 == null ) {
				return false;
			} else if ( id1.IntegerValue == id2.IntegerValue ) {
				return true;
			} else return false;
		}

		public int GetHashCode ( ElementId id ) {
			return id.IntegerValue;
		}
	}
}
