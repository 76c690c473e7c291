/*
 * Defines serializable property bags for analysis settings of points, lines, areas, loads, support
 * conditions, tendon duct stations and result cut lines, several of them deriving shared Id,
 * group, name and design fields from ESProperties. Each ESProperties type declares its own static
 * Key string. A caller reads it through the type name, because static members do not override. The
 * classes with OnDeserializing callbacks reset fields before a formatter fills them, since
 * formatter deserialization skips constructors and field initializers, so fields missing from a
 * stream keep those defaults. Release and hinge conditions are packed into integer bitmasks and
 * converted to and from Revit parameters, int arrays and a text code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis.Properties
{
	[Serializable]
	public class ESProperties
	{
		public int Id;
		/// <summary>
		/// Subclasses declare a Key of the same name, which hides this one. Code must read it as
		/// ESLineProperties.Key and so on, since a static property is never chosen by the runtime
		/// type.
		/// </summary>
		public static string Key { get { return "ELBENOR_BASE_PROPS";} } 
		public int m_version = 1;
		public int PrimaryGroup;
		public string Name = string.Empty;
		public string Design = string.Empty;

		public ESProperties()
		{
		}
	}

	[Serializable]
	public class ESPointProperties : ESProperties
	{
		public static string Key { get { return "ELBENOR_SPT_PROPS"; } }

		public int SoilProfile { get; set; }

		public ESPointProperties() : base()
		{
			SoilProfile = 0;
		}
	}

	[Serializable]
	public class ESLineProperties : ESProperties
	{
		public enum LineMemberType
		{
			Beam,
			Column,
		}

		public enum SectionPlacementType
		{
			centric,
			eccentric
		}

		public enum ElementStiffnessType
		{
			Beam,
			Truss,
			Cable,
			BeamRigidWeb,
		}

		public enum ElementGeneration
		{
			createElements,
			createOneElement,
			createOneElementWithSections,
		}


		public ElementStiffnessType AnalysisElementType;
		public SectionPlacementType SectionPlacement;
		[Obsolete]
		public ElementGeneration elementGeneration;

		public double EffectiveWidth;
		public double MeshDensity;

		[NonSerialized]
		public LineMemberType MemberType;
		public static string Key { get { return "ELBENOR_SLN_PROPS"; } }

		/// <summary>
		/// Runs before the stored field values are applied. Formatter deserialization skips the
		/// initializer of Intersect, so this keeps it true when the stream has no value for it.
		/// </summary>
		[System.Runtime.Serialization.OnDeserializing]
		private void SetDefaults(System.Runtime.Serialization.StreamingContext sc)
		{
			Intersect = true;
		}
		
		public ESLineReleaseProperties releaseAtStart = new ESLineReleaseProperties();
		public ESLineReleaseProperties releaseAtEnd = new ESLineReleaseProperties();
		public ESLineReleaseProperties releaseAtConnections = new ESLineReleaseProperties();
		public ESLineSubsystemSupportProperties SubsystemSupports = new ESLineSubsystemSupportProperties();

		public bool Intersect = true;
	}

	[Serializable]
	public class ESLineReleaseProperties
	{
		public int releaseCondition = 0; // release conditions (bitmask combination): 0...none, 1...Nx, 2...Vy, 4...Vz, 8...Mx, 16...My, 32...Mz, 64...Mw 
		public int idWorkLaw = 0; // 0...Release condition (according to bitmask), 1...HALF+ only, 2...HALF- only, 9999...HALF+ and HALF- only
		/// <summary>
		/// Copies one Revit 0/1 parameter into the bit ibit, which must be a single bit of the
		/// mask. A null parameter or a value outside 0..1 leaves the mask unchanged.
		/// </summary>
		public void readReleaseCondition(int ibit, Autodesk.Revit.DB.Parameter param)
		{
			if (param == null)
				return;
			int iVal = param.AsInteger();
			if (iVal < 0 || iVal > 1)
				return;			
			// Subtracting the current bit and adding the new one sets that bit without touching
			// the others. With releaseCondition 5 and ibit 4, value 0 gives 5 + 0 - 4 = 1; then
			// ibit 2 with value 1 gives 1 + 2 - 0 = 3.
			releaseCondition += (iVal * ibit) - (releaseCondition & ibit);
		}
		/// <summary>
		/// Mirrors the bit back to the parameter: 1 or 0 for a plain bitmask release, or -1 when
		/// idWorkLaw selects a HALF law.
		/// </summary>
		public void writeReleaseCondition(int ibit, ref Autodesk.Revit.DB.Parameter param)
		{
			if (param == null || param.IsReadOnly)
				return;
			int prevVal = -1;
			if (idWorkLaw == 0)
				prevVal = (releaseCondition & ibit) > 0 ? 1 : 0;
			else
                prevVal = -1; // we don't visualize HALF properties
			// Writes only on change, so a parameter that already holds the value is left alone.
			if (param.AsInteger() != prevVal)
				param.Set(prevVal);
		}

		/// <summary>
		/// Builds a text code. A nonzero idWorkLaw is emitted as its number, for example 9999.
		/// Otherwise the code has one token per set bit in fixed order, and a mask of 0 gives an
		/// empty string.
		/// </summary>
		public string ToCadinpRepresentation()
		{
			string str = "";

			if (idWorkLaw > 0)
				str += idWorkLaw.ToString();
			else
			{
				if ((releaseCondition & 1) > 0) str += "N";
				if ((releaseCondition & 2) > 0) str += "VY";
				if ((releaseCondition & 4) > 0) str += "VZ";
				if ((releaseCondition & 8) > 0) str += "MT";
				if ((releaseCondition & 16) > 0) str += "MY";
				if ((releaseCondition & 32) > 0) str += "MZ";
				if ((releaseCondition & 64) > 0) str += "MB";

				// Tokens are appended in bit order, so NVYVZ appears only when bits 1, 2 and 4 are
				// all set, and it collapses to PP. The four moment bits together collapse to MM,
				// so 127 gives PPMM while 3 stays NVY.
				str = str.Replace("NVYVZ", "PP");
				str = str.Replace("MTMYMZMB", "MM");
			}
			return str;
		}
	}

	[Serializable]
	public class ESLineSubsystemSupportProperties
	{
		/// <summary>
		/// Defaults are bending free, axial and lateral as springs, and every factor 1.0.
		/// </summary>
		public ESSubsystemSupport.StiffnessType BendingStiffness = ESSubsystemSupport.StiffnessType.Free;
		public ESSubsystemSupport.StiffnessType AxialStiffness = ESSubsystemSupport.StiffnessType.Spring;
		public ESSubsystemSupport.StiffnessType LateralStiffness = ESSubsystemSupport.StiffnessType.Spring;
		public double AxialStiffnessFactor = 1.0;
		public double BendingStiffnessFactor = 1.0;
		public double LateralStiffnessFactor = 1.0;	
	}

	[Serializable]
	public class ESAreaSubsystemSupportProperties
	{
		public ESSubsystemSupport.StiffnessType BendingStiffness = ESSubsystemSupport.StiffnessType.Free;
		public ESSubsystemSupport.StiffnessType InplaneStiffness = ESSubsystemSupport.StiffnessType.Spring;
		public ESSubsystemSupport.StiffnessType ShearStiffness = ESSubsystemSupport.StiffnessType.Spring;
		public ESSubsystemSupport.StiffnessType LateralStiffness = ESSubsystemSupport.StiffnessType.Spring;
		public double FactorInplaneStiffness = 1.0;
		public double FactorBendingStiffness = 1.0;
		public double FactorShearStiffness = 1.0;
		public double FactorLateralStiffness = 1.0;
	}

	[Serializable]
	public class ESAreaProperties : ESProperties
	{
		public enum AreaMemberType
		{
			Wall,
			Slab
		}

		public enum ElementPlacementType
		{
			centric, // (0) Element in Mitte ansetzen
			automatic, // (1) Ansatz Außenhaut für Hochbau
			above,		//(2) oben
			below,		//(3) unten
		}

		public enum MeshGenerationType
		{
			createAutomaticMesh,	//(0) flexibel anordnen
			createStructuredMesh	//(1) gerichtet anordnen
		}

		public int StiffnessFormulation = 7;   // stiffness matrix formulation (default: 7...formulation 1 softened through Poisson, extracted through superposition)
		public double Thickness;
		public bool ThicknessIsUserDefined;
		public ElementPlacementType ElementPlacement;
		public double MeshDensity;
		public MeshGenerationType MeshGeneration;

		public double EccentricityUserDefined;
		[NonSerialized]
		public AreaMemberType MemberType;
		public static string Key { get { return "ELBENOR_SAR_PROPS"; } } 

		public Dictionary<string, ESAreaEdgeProperties> edges = new Dictionary<string, ESAreaEdgeProperties>();

		public ESAreaSubsystemSupportProperties SubsystemSupports = new ESAreaSubsystemSupportProperties();
		
		[NonSerialized]
		public double DefaultThickness = double.NaN;

		public bool CreateDesignElementForResultants = false;
	}

	[Serializable]
	public class ESAreaEdgeProperties
	{
		/// <summary>
		/// Allocates six zeroed spring coefficients before stored values are applied, because the
		/// field initializer does not run during formatter deserialization.
		/// SpringCoefficientToArray needs all six entries.
		/// </summary>
		[System.Runtime.Serialization.OnDeserializing]
		private void SetDefaults(System.Runtime.Serialization.StreamingContext sc)
		{
			SpringCoefficient = new float[6];
		}
		/// <summary>
		/// Bits 0 to 5 (values 1 to 32) mark a release per component; bits 8 to 13 (256 to 8192)
		/// mark a second level of the same component.
		/// </summary>
		public int HingeCondition = 0;
		/// <summary>
		/// Returns 0, 1 or 2 per component, and an upper bit counts only when its lower bit is set.
		/// HingeCondition 261 (1 + 4 + 256) gives [2,0,1,0,0,0], while a lone 512 gives all zeros.
		/// </summary>
		public int[] HingeConditionToArray()
		{
			int[] releases = new int[6];
			int left = 0;
			int right = 6;
			int mask = 1;
			for (; left < right; left++)
			{
				if ((HingeCondition & mask) > 0)
					releases[left]++;
				mask = mask * 2;
			}

			left = 0;
			right = 6;
			mask = 256;
			for (; left < right; left++)
			{
				if ((HingeCondition & mask) > 0 && releases[left] > 0)
					releases[left]++;
				mask = mask * 2;
			}
			return releases;
		}

		/// <summary>
		/// Inverse of HingeConditionToArray: a value above 0 sets the lower bit and a value above 1
		/// also sets the upper bit. [2,0,3] gives 1 + 4 + 256 + 1024 = 1285, which reads back as
		/// [2,0,2,0,0,0]. Only the first six entries count, and components past the array stay
		/// clear.
		/// </summary>
		public void HingeConditionFromArray(int[] releases)
		{
			HingeCondition = 0;
			int cRelease = Math.Min(releases.Length, 6);
			int left = 0;
			int mask = 1;
			for (; left < cRelease; left++)
			{
				if (releases[left] > 0)
					HingeCondition = HingeCondition | mask;
				mask = mask * 2;
			}

			left = 0;
			mask = 256;
			for (; left < cRelease; left++)
			{
				if (releases[left] > 1)
					HingeCondition = HingeCondition | mask;
				mask = mask * 2;
			}
		}

		public float[] SpringCoefficient = new float[6];
		/// <summary>
		/// Widens the six floats to doubles; it indexes 0..5 directly and so relies on the array
		/// having six entries.
		/// </summary>
		public double[] SpringCoefficientToArray()
		{
			return new double[] { SpringCoefficient[0], SpringCoefficient[1], SpringCoefficient[2], SpringCoefficient[3], SpringCoefficient[4], SpringCoefficient[5] };
		}

		/// <summary>
		/// Copies at most six values; entries past the input length keep their old values.
		/// </summary>
		public void SpringCoefficientFromArray(double[] springs)
		{
			try
			{
				for (int i = 0, cMax = Math.Min(springs.Length, 6); i < cMax; i++)
				{
					// Values whose magnitude reaches float.MaxValue are clamped by sign and
					// reported, and so are infinities and NaN. 1e40 becomes float.MaxValue, -1e40
					// becomes float.MinValue, and NaN becomes float.MaxValue.
					if (Math.Abs(springs[i]) < float.MaxValue)
						SpringCoefficient[i] = (float)springs[i];
					else
					{
						SpringCoefficient[i] = springs[i] < 0.0 ? float.MinValue : float.MaxValue;
						Debug.rvt_assert(false, "ESAreaEdgeProperties: spring coefficient out of range");
					}
				}
			}
			catch (System.Exception e)
			{
				// Any exception, such as the one a null array raises on springs.Length, ends the
				// copy and is passed to Debug.rvt_assert instead of propagating.
				Debug.rvt_assert(false, e.Message);
			}
		}
		[NonSerialized]
		public int LoopCount = 0;
	}

	[Serializable]
	public class ESLoadProperties : ESProperties
	{
		public static string Key { get { return "ELBENOR_LOAD_PROPS"; } } 
		public bool UseLoadDistributionArea;
		public int[] LoadTargetGroups = new int[3];
	}

	[Serializable]
	public class ESSupportConditionsProperties : ESProperties
	{
		public static string Key { get { return "ELBENOR_SUPPCOND_PROPS"; } } 
	}

	[Serializable]
    public class ESTendonDuctStation
	{
		/// <summary>
		/// Starts as the integer value of Revit's invalid element id, meaning no marking element.
		/// </summary>
		public int MarkingElementId = Autodesk.Revit.DB.ElementId.InvalidElementId.IntegerValue;
		public double Location; // from -1 to +1 in local parametric coordinates

		/// <summary>
		/// Copies the editable station settings onto target but not MarkingElementId or Location,
		/// so the target keeps its own marker and position.
		/// </summary>
		public void Update(ESTendonDuctStation target)
		{
			target.IsActive = IsActive;
			target.AxisEdgeDistance = AxisEdgeDistance;
			target.InclinationHasValue = InclinationHasValue;
			target.Inclination = Inclination;
			target.StraightLeft = StraightLeft;
			target.StraightRight = StraightRight;
		}

		/// <summary>
		/// Resets every field before stored values are applied, so a field absent from the stream
		/// keeps these values instead of zero defaults; IsActive in particular starts true.
		/// </summary>
		[System.Runtime.Serialization.OnDeserializing]
		private void SetDefaults(System.Runtime.Serialization.StreamingContext sc)
		{
			MarkingElementId = Autodesk.Revit.DB.ElementId.InvalidElementId.IntegerValue;
			Location = 0.0;
			IsActive = true;
			AxisEdgeDistance = 0.0;
			InclinationHasValue = false;
			Inclination = 0.0;
			StraightLeft = 0.0;
			StraightRight = 0.0;
		}
		public bool IsActive = true;
		public double AxisEdgeDistance;
		public bool InclinationHasValue;
		public double Inclination;
		public double StraightLeft;
		public double StraightRight;
	}


	[Serializable]

	public class ESResultCutLineProperties : ESProperties
	{
		public static string Key { get { return "ELBENOR_RESULT_CUT_LINE_PROPS"; } }
		public string Designation = string.Empty;
	}

}
