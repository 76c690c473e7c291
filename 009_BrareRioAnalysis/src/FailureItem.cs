/*
 * Describes one failure for display in a bindable list: a failure code, the affected element ids
 * and text fields, plus a computed name, severity and short id summary. The comparer treats two
 * items as equal when their codes and element ids match. BuildingManagerTreatFailureData holds the
 * items in an ObservableCollection, so bound views see additions and removals.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using FailureHandler = BrareRio.Revit.Supplements.FailureHandler;

namespace BrareRio.Analysis
{

	/// <summary>
	/// List of Item Options - Used for Binding of FailureItems in List
	/// </summary>
	public class FailureItem
	{
		/// <summary>
		/// Selected Failure-Items
		/// </summary>
		public bool Selected { get; set; } = false;
		public string FailureName { get { return FailureHandler.FailureMessage(FailureCode); } }
		/// <summary>
		/// Bitwise AND keeps only the Error, Warning and Information bits of FailureCode and drops
		/// any other flags it carries.
		/// </summary>
		public FailureHandler.FailureCode FailureLevel { get { return this.FailureCode & (FailureHandler.FailureCode.Error | FailureHandler.FailureCode.Warning | FailureHandler.FailureCode.Information); } }
		/// <summary>
		/// Joins at most two ids with ", " and appends ", ..." once a third is reached, so ids
		/// shown as 5, 7 and 9 give "5, 7, ..."; an empty list yields twenty spaces then "!".
		/// </summary>
		public string ElementId { get { System.Text.StringBuilder builder = new System.Text.StringBuilder(255); if (ElementIds.Count > 0) { int count = 0; foreach (Autodesk.Revit.DB.ElementId elementId in this.ElementIds) { if (++count > 2) { builder.Append(", ..."); break; } if (count > 1) builder.Append(", "); builder.Append(elementId); } } else builder.Append(' ', 20).Append("!"); return builder.ToString(); } }
		public FailureHandler.FailureCode FailureCode { get; set; } = FailureHandler.FailureCode.Error;
		public List<Autodesk.Revit.DB.ElementId> ElementIds = new List<Autodesk.Revit.DB.ElementId>();
		public string ElementName { get; set; } = string.Empty;
		public string CategoryName { get; set; } = string.Empty;
		public string LocationMark { get; set; } = string.Empty;
	}

	public class FailureItemEqualityComparer : System.Collections.Generic.IEqualityComparer<FailureItem>
	{
		public bool Equals(FailureItem a, FailureItem b)
		{
			if (a == b)
				return true;
			else if (a == null || b == null)
				return false;
			else if (a.FailureCode != b.FailureCode)
				return false;
			else if (a.ElementIds.Count != b.ElementIds.Count)
				return false;
			else
			{
				// Ids are matched by IntegerValue, regardless of order.
				foreach (Autodesk.Revit.DB.ElementId aId in a.ElementIds)
					if (!b.ElementIds.Exists((bId) => { return bId.IntegerValue == aId.IntegerValue; }))
						return false;
				return true;
			}
		}

		public int GetHashCode(FailureItem obj)
		{
			if (obj == null)
				return 0;
			unchecked
			{
				// Hashes only the code and the id count, which are the same for any two items
				// Equals accepts, so equal items hash alike.
				return obj.FailureCode.GetHashCode() * 397 ^ (obj.ElementIds != null ? obj.ElementIds.Count : 0);
			}
		}
	}
	
	public class BuildingManagerTreatFailureData
	{
		public System.Collections.ObjectModel.ObservableCollection<FailureItem> FailureData { get; set; } = new System.Collections.ObjectModel.ObservableCollection<FailureItem>();
	}
}
