/*
 * Anything exportable carries a settable placement transform, which factories and exportChild
 * compose.
 */
using Autodesk.Revit.DB;

namespace BrareRio.Analysis.Export
{
	internal interface IExportable
	{
		Transform Transform { get; set; }
	}
}
