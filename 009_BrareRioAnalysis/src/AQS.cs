using System;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Microsoft.Win32;
using BrareRio.Analysis.UI;
using BrareRio.Properties;
using BrareRio.Revit;


namespace BrareRio.Analysis {
	class AQS {
		internal static string melvoza_aqs = null;
		/// <summary>
		/// This is true only when melvoza_aqs is neither null nor empty.
		/// </summary>
		internal static bool IsAQS { get { return !String.IsNullOrEmpty (AQS.melvoza_aqs); } }
	};
};
