using System;
using System.Collections.Generic;

namespace BrareRio.Analysis.Properties
{
	/// <summary>
	/// The properties of a tendon duct (a model curve in the tendon duct line style): its
	/// prestressing and its stations along the duct.
	/// </summary>
	[Serializable]
	public class ESTendonDuctProperties : ESProperties
	{
		public static string Key { get { return "ELBENOR_TENDON_DUCT_PROPS"; } }

		/// <summary>The side or order the tendon is stressed from.</summary>
		public enum PrestressKind
		{
			FromStart,
			FromEnd,
			StartEnd,
			EndStart
		}

		/// <summary>The jacking steps: tension and slip, or tension, release, restress and slip.</summary>
		public enum PrestressingProcedure
		{
			TensionSlip,
			TensionReleasePrestressingSlip
		}

		/// <summary>How the prestressing force is limited: by the code, or by the given stresses.</summary>
		public enum PrestressCalcMethodKind
		{
			AccordingToCode,
			AccordingToStressesByTension
		}

		public int PartNumber;
		public string Designation = string.Empty;
		public int PrestressingSystem;
		public int LoadCase;
		/// <summary>1: constant distance to the top edge; 2: the stations give the geometry.</summary>
		public int TendonGeometry = 1;
		public double DistanceTop = 0.05;
		public double DistanceBottom = 0.05;
		public double StraightLength = 0.3;
		public double TransitionLength = 3.0;
		public int ConstructionStageApplication = 11;
		public int ConstructionStageGrouting = 999;
		public PrestressKind PrestressDirection = PrestressKind.FromStart;
		public PrestressingProcedure JackingProcedure = PrestressingProcedure.TensionSlip;
		public PrestressCalcMethodKind PrestressCalcMethod = PrestressCalcMethodKind.AccordingToCode;
		/// <summary>The maximum stressing force and the mean prestress force.</summary>
		public double[] PrestressCalcParameters = new double[] { 1200.0, 1000.0 };
		public List<ESTendonDuctStation> Stations = new List<ESTendonDuctStation>();
	}
}
