/*
 * Resolves a fixed set of Revit shared parameters, named by the Parameter enum, to their GUIDs and
 * definitions, and binds, tests or removes them on a document. The static constructor fills a GUID
 * map and lists three embedded shared parameter files. When a file is first needed it is copied to
 * a temp file, opened through the Revit application and searched for the GUID. An instance pairs
 * one document with one GUID: getExternalDefinition finds the definition in the files, while
 * exists, remove and getInternalDefinitionMatch look for the definition already bound in the
 * document. Both kinds of definition are kept in a static cache keyed by document path and GUID,
 * which clearDefinitionCache empties for one path or for all paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;

namespace BrareRio
{
	/// <summary>
	/// Each instance ties one document to one shared parameter GUID. All lookup tables and caches
	/// are static, so every instance shares them, whatever its document.
	/// </summary>
	public sealed class SharedParameter
	{
		/// <summary>
		/// Values are explicit and grouped by range: 0–20, 100–147, 200–225 and 300–305.
		/// Declaration order therefore has no effect on the numbers. Each member has a GUID entry
		/// in the static constructor except BRAVALIO_FLOOR_NAME and WALL_WALL_ASSIGNMENT.
		/// </summary>
		public enum Parameter
		{
			// FEM
			PrimaryGroup = 0,
			LoadDistributionArea = 1,
			UseExcentricity = 2,
			EffectiveWidth = 3,
			ElementName = 4,
			LoadDivision = 5,
			BrareRio_UseForLoadTakeDown = 6,
			BrareRio_SubsystemName = 7,
			BrareRio_SubsystemPath = 8,
			BrareRio_MeshDensity = 9,
			BrareRio_SoilProfile = 10,
			BrareRio_DesignGroup = 11,
			BrareRio_DesignNormalForce = 12,
			BrareRio_DesignMomentMz = 13,
			BrareRio_DesignMomentMy = 14,
			BrareRio_DesignAsLongitudinal = 15,
			BrareRio_DesignCombination = 16,
			BrareRio_LoadHostingSubsystem = 17,
			BrareRio_CreateDesignElementForResultants = 18,
			BrareRio_DesignReinforcementRatio = 19,
			ViewTimeStampUpdateNumberSystem = 20,

			// Reinforcement
			Reinforcement_ELBENOR_Sheet = 100,
			Reinforcement_Rebar_Shape_A = 101,
			Reinforcement_Rebar_Shape_B = 102,
			Reinforcement_Rebar_Shape_C = 103,
			Reinforcement_Rebar_Shape_D = 104,
			Reinforcement_Rebar_Shape_E = 105,
			Reinforcement_Rebar_Shape_F = 106,
			Reinforcement_Rebar_Shape_G = 107,
			Reinforcement_Rebar_Shape_H = 108,
			Reinforcement_Rebar_Shape_R = 109,
			Reinforcement_Location = 110,
			Reinforcement_RebarLength = 111,
			Reinforcement_Hosts_Mark = 112,
			Reinforcement_ShapeCode = 113,
			Reinforcement_MarkTotalQuantity = 114,
			Reinforcement_SubMark = 115,
			Reinforcement_Running_Length = 116,
			Reinforcement_BendDiameter = 117,
			Reinforcement_Cover2Top = 118,
			Reinforcement_Cover2Bottom = 119,
			Reinforcement_Coupler_RebarStart = 120,
			Reinforcement_Coupler_RebarEnd = 121,
			Reinforcement_Text_VariableLength = 122,
			Reinforcement_Text_RunningLength = 123,
			Reinforcement_LengthCutOffset = 124,
			Reinforcement_WidthCutOffset = 125,
			Reinforcement_Text_NotBent = 126,
			Reinforcement_Not_Bent = 127,
			Reinforcement_Multiplier = 128,
			Reinforcement_Revision = 129,
			Reinforcement_Frozen = 130,
			Reinforcement_Text_Layout = 131,
			Reinforcement_RebarMark_Largest = 132,
			Reinforcement_FabricMark_Largest = 133,
			BrareRio_Tendon = 134,
			Reinforcement_Quantity = 135,
			Reinforcement_Fabric_Length = 136,
			Reinforcement_Fabric_Width = 137,
			Reinforcement_Sheet_Finalized = 138,
			Reinforcement_Layout = 139,
			Reinforcement_Spacing = 140,
			Reinforcement_A = 141,
			Reinforcement_B = 142,
			Reinforcement_C = 143,
			Reinforcement_D = 144,
			Reinforcement_E = 145,
			Reinforcement_F = 146,
			Reinforcement_R = 147,

			BrareRio_HeadShared = 200,
			BrareRio_HeadProject = 201,
			BrareRio_SillShared = 202,
			BrareRio_SillProject = 203,
			BrareRio_FormworkArea_Side = 204,
			BrareRio_FormworkArea_Bottom = 205,

			BiMTOOLS_StructuralMaterial = 206,
			Level = 207,
			BrareRio_COORDINATES_PROJECT_X = 208,
			BrareRio_COORDINATES_PROJECT_Y = 209,
			BrareRio_COORDINATES_PROJECT_Z = 210,
			BrareRio_COORDINATES_SHARED_X = 211,
			BrareRio_COORDINATES_SHARED_Y = 212,
			BrareRio_COORDINATES_SHARED_Z = 213,
			BrareRio_COORDINATES_RELATIVE_X = 214,
			BrareRio_COORDINATES_RELATIVE_Y = 215,
			BrareRio_COORDINATES_RELATIVE_Z = 216,
			BrareRio_HOST_COUNT = 217,
			BrareRio_Section_Name_Key = 218,
			BrareRio_Mass_Per_Length = 219,
			BrareRio_EndTreatment_At_Start = 220,
			BrareRio_EndTreatment_At_End = 221,
			BrareRio_Text_Custom = 222,
			// design parameters the analysis add-in's project parameter choice removes
			CLEAR_COVER = 300,
			ES_GROUP = 301,
			BrareRio_IMPORT_USER_FLAGS = 302,
			DESIGN_TYPE = 303,
			CUSTOM_DESIGN_ELEMENT_PROPERTY_NAME = 304,
			CUSTOM_DESIGN_ELEMENT_PROPERTY_NAME_2 = 305,
			/// <summary>
			/// The explicit 223 places this value in the 200 range even though it is declared after
			/// the 300 group.
			/// </summary>
			SubsystemComment = 223,
			// named by the storey analysis for a level's floor name; no shared parameter file defines it (no GUID)
			BRAVALIO_FLOOR_NAME = 224,
			/// <summary>
			/// Like the floor name above, this has no GUID entry, so the instance constructor
			/// throws KeyNotFoundException for it and getParameterGUID returns Guid.Empty.
			/// </summary>
			WALL_WALL_ASSIGNMENT = 225,
		}

		/// <summary>
		/// Enum-to-GUID table, filled once in the static constructor and only read afterwards. The
		/// GUID is what connects a member to a definition in a shared parameter file and to a
		/// parameter on an element.
		/// </summary>
		private static Dictionary<Parameter, Guid> s_parameter2GuidMap = new Dictionary<Parameter, Guid>();
		/// <summary>
		/// Maps each embedded resource name to the temp file it was extracted to. A null or missing
		/// path means the file must be written again. The keys are also the list of files searched,
		/// in getExternalDefinition.
		/// </summary>
		private static Dictionary<string, string> s_resourceName2FilePathMap = new Dictionary<string, string>();
		/// <summary>
		/// Per-document cache of external and internal definitions, shared by all instances.
		/// </summary>
		private static DefinitionCache s_definitionCache = new DefinitionCache();

		/// <summary>
		/// Runs once before first use of the class. It fills both static maps so that every later
		/// lookup can index them directly.
		/// </summary>
		static SharedParameter()
		{
			s_parameter2GuidMap[Parameter.PrimaryGroup] = new Guid("8426a45c-fab0-43c2-ba50-827d2407d4be");
			s_parameter2GuidMap[Parameter.LoadDistributionArea] = new Guid("41d5c134-52c8-4ba3-a05e-893e20bf2114");
			s_parameter2GuidMap[Parameter.UseExcentricity] = new Guid("5b50cb7d-8e15-44cf-bbf2-9c747a042f99");
			s_parameter2GuidMap[Parameter.EffectiveWidth] = new Guid("6e587c40-c47c-4fa0-99fe-0e1fc0e50609");
			s_parameter2GuidMap[Parameter.ElementName] = new Guid("14110d25-7566-4b55-bdde-3e7a56402833");
			s_parameter2GuidMap[Parameter.LoadDivision] = new Guid("ec2c95ea-526b-4ab2-94c8-3820d654c5f6");
			s_parameter2GuidMap[Parameter.BrareRio_UseForLoadTakeDown] = new Guid("defd5a3b-7f4c-4789-b8bc-712a5ba329a4");
			s_parameter2GuidMap[Parameter.BrareRio_SubsystemName] = new Guid("beb4a840-0079-403e-a66b-ffbfcc0125c0");
			s_parameter2GuidMap[Parameter.BrareRio_SubsystemPath] = new Guid("315c8d25-2d2c-4ecc-96e5-c77caf203599");
			s_parameter2GuidMap[Parameter.BrareRio_MeshDensity] = new Guid("69a1d7e0-8a6b-4c38-aa4a-e46bebea206b");
			s_parameter2GuidMap[Parameter.BrareRio_SoilProfile] = new Guid("abc04c23-d1bc-47e1-a84a-6546d95ef30e");
			s_parameter2GuidMap[Parameter.BrareRio_DesignGroup] = new Guid("d50a4b77-3301-404c-a2f0-238f9995a1d4");
			s_parameter2GuidMap[Parameter.BrareRio_DesignNormalForce] = new Guid("01423653-1ee5-4d57-8337-17b8b65dd05b");
			s_parameter2GuidMap[Parameter.BrareRio_DesignMomentMy] = new Guid("0819a959-fe1f-41c1-b1af-5a807b12904e");
			s_parameter2GuidMap[Parameter.BrareRio_DesignMomentMz] = new Guid("dede284d-d423-42ab-8f43-287a1787424d");
			s_parameter2GuidMap[Parameter.BrareRio_DesignAsLongitudinal] = new Guid("0e1493f5-057d-4118-ac08-8560476ac1b5");
			s_parameter2GuidMap[Parameter.BrareRio_DesignReinforcementRatio] = new Guid("c4bfebb6-e561-4875-8f36-d7af637f658e");
			s_parameter2GuidMap[Parameter.ViewTimeStampUpdateNumberSystem] = new Guid("5e2d9b41-7c3a-4f08-b6d2-81e4a0c7f935");
			s_parameter2GuidMap[Parameter.BrareRio_DesignCombination] = new Guid("4630a28c-1351-43d1-b7d7-cb88ab73b67d");
			s_parameter2GuidMap[Parameter.BrareRio_LoadHostingSubsystem] = new Guid("36dce95a-6a78-4e50-8b88-9a27d2e3a344");
			s_parameter2GuidMap[Parameter.BrareRio_CreateDesignElementForResultants] = new Guid("23bf1bf7-762e-4109-bc85-e5e0b324f035");
			s_parameter2GuidMap[Parameter.SubsystemComment] = new Guid("54821094-7915-4cf1-9924-302f9e963b0a");
			s_parameter2GuidMap[Parameter.CLEAR_COVER] = new Guid("4cb01853-5b2c-4abd-aad3-c0a1b46fdcab");
			s_parameter2GuidMap[Parameter.ES_GROUP] = new Guid("d4520c36-9860-4d98-bcb8-73c900da4a95");
			s_parameter2GuidMap[Parameter.BrareRio_IMPORT_USER_FLAGS] = new Guid("5aadb93a-0067-433a-9bab-92a301d00177");
			s_parameter2GuidMap[Parameter.DESIGN_TYPE] = new Guid("65dc1efd-ac8c-429b-93ac-5e528137558c");
			s_parameter2GuidMap[Parameter.CUSTOM_DESIGN_ELEMENT_PROPERTY_NAME] = new Guid("49175ddb-16b6-41f6-a0a5-fd2787b97a53");
			s_parameter2GuidMap[Parameter.CUSTOM_DESIGN_ELEMENT_PROPERTY_NAME_2] = new Guid("f6938b87-1549-42bb-b6e7-b7a12df6326e");

			s_parameter2GuidMap[Parameter.Reinforcement_ELBENOR_Sheet] = new Guid("12528d36-c906-4cee-a8cc-56468f55ecf6");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_A] = new Guid("2873e5b8-2979-4bd6-93c3-ccc702642257");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_B] = new Guid("b92920d5-3349-421a-a452-258ace295e30");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_C] = new Guid("0437d023-f6c1-4ea4-b585-a1cf6345d431");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_D] = new Guid("8b63d6dd-de07-40a1-9e72-0129718dc54d");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_E] = new Guid("a1435df1-bd26-43d1-b5a9-33f7c2e20955");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_F] = new Guid("896014e5-b4b2-4808-b97c-b0d20c14c385");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_G] = new Guid("0b393c42-78c3-4cee-b68e-e888e30a3eb0");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_H] = new Guid("ba045905-2afb-42c4-a6e2-1c06e753630d");
			s_parameter2GuidMap[Parameter.Reinforcement_Rebar_Shape_R] = new Guid("3276253f-ca0c-46cc-9f83-9a4cb2cefe30");
			// Guid parsing ignores case, so this upper-case string compares equal to a lower-case
			// spelling of the same value.
			s_parameter2GuidMap[Parameter.Reinforcement_Location] = new Guid("D14B59B5-FDA7-4291-97D3-09F58AE88183");
			s_parameter2GuidMap[Parameter.Reinforcement_RebarLength] = new Guid("15f8a891-5e24-41e5-baa8-3c1ee8c17d40");
			s_parameter2GuidMap[Parameter.Reinforcement_Hosts_Mark] = new Guid("d2a0af34-83b1-4bca-b861-d65300ac296e");
			s_parameter2GuidMap[Parameter.Reinforcement_ShapeCode] = new Guid("85f9fb57-b98f-4640-a9a4-eb71ab030dda");
			s_parameter2GuidMap[Parameter.Reinforcement_MarkTotalQuantity] = new Guid("564b581c-0222-4f07-9eac-e3f2175cdd42");
			s_parameter2GuidMap[Parameter.Reinforcement_SubMark] = new Guid("f6d1524f-35a4-4b50-9deb-b9690921d141");
			s_parameter2GuidMap[Parameter.Reinforcement_Running_Length] = new Guid("015f259a-d657-4554-a776-5634826b7ab4");
			s_parameter2GuidMap[Parameter.Reinforcement_BendDiameter] = new Guid("b0f2c36d-dd65-4503-8746-f4f07a96927b");
			s_parameter2GuidMap[Parameter.Reinforcement_Cover2Top] = new Guid("bd0d9473-f7c6-4b6e-8237-e9c544d7101d");
			s_parameter2GuidMap[Parameter.Reinforcement_Cover2Bottom] = new Guid("6194e4dd-b2d5-4e31-95cd-7edb2b21fc5b");
			s_parameter2GuidMap[Parameter.Reinforcement_Coupler_RebarStart] = new Guid("1ac1fb87-db89-4845-962d-2cec58cd061a");
			s_parameter2GuidMap[Parameter.Reinforcement_Coupler_RebarEnd] = new Guid("31ca8a0e-960e-4c61-8dfd-77e99f985ecd");
			s_parameter2GuidMap[Parameter.Reinforcement_Text_VariableLength] = new Guid("19acf7dd-ed39-4194-bed7-d8a8cc8421d8");
			s_parameter2GuidMap[Parameter.Reinforcement_Text_RunningLength] = new Guid("2b2dfa33-e647-413c-8e17-27d9beb8218c");

			s_parameter2GuidMap[Parameter.Reinforcement_A] = new Guid("8cc5efa7-21d9-43d6-8252-b44e439cc984");
			s_parameter2GuidMap[Parameter.Reinforcement_B] = new Guid("eec0214f-2158-47f3-84f8-849be8be55d8");
			s_parameter2GuidMap[Parameter.Reinforcement_C] = new Guid("fbeb971a-d5bc-4ce5-8a5e-78b3fcb5941c");
			s_parameter2GuidMap[Parameter.Reinforcement_D] = new Guid("47a3347a-eb7d-431c-a413-8df470660994");
			s_parameter2GuidMap[Parameter.Reinforcement_E] = new Guid("7104757a-1cb6-4d8e-9866-95dbb69a7301");
			s_parameter2GuidMap[Parameter.Reinforcement_F] = new Guid("d586accc-0d8a-4f03-834e-cd4fe5542642");
			s_parameter2GuidMap[Parameter.Reinforcement_R] = new Guid("43ce9485-5b70-479c-bc8f-56c9091630da");
			s_parameter2GuidMap[Parameter.Reinforcement_LengthCutOffset] = new Guid("a81ffa8d-929c-42d6-9661-a6dd4d40135f");
			s_parameter2GuidMap[Parameter.Reinforcement_WidthCutOffset] = new Guid("99352783-e1c2-42b3-9de3-d2070974049d");

			s_parameter2GuidMap[Parameter.Reinforcement_Text_NotBent] = new Guid("f6c837b1-2879-4518-a7f8-c9e81c376002");
			s_parameter2GuidMap[Parameter.Reinforcement_Not_Bent] = new Guid("e61accbd-9d48-422b-8590-438a79cd823f");

			s_parameter2GuidMap[Parameter.Reinforcement_Multiplier] = new Guid("9766b482-7d04-4728-a99c-282aeec686a2");
			s_parameter2GuidMap[Parameter.Reinforcement_Revision] = new Guid("93cefecf-61c1-4735-86e3-d1ee5e8de7bf");
			s_parameter2GuidMap[Parameter.Reinforcement_Frozen] = new Guid("1ace11be-86e5-4de6-8930-872d3bfb8f40");
			s_parameter2GuidMap[Parameter.Reinforcement_Text_Layout] = new Guid("fe092fbb-4e72-4ce2-bdb7-5c5b803283c0");
			s_parameter2GuidMap[Parameter.Reinforcement_RebarMark_Largest] = new Guid("afa3e302-764b-40c5-aac4-12894e089f33");
			s_parameter2GuidMap[Parameter.Reinforcement_FabricMark_Largest] = new Guid("020cea46-bf62-4477-847e-4518c3c17b71");
			s_parameter2GuidMap[Parameter.Reinforcement_Fabric_Length] = new Guid("c0f555e1-f3e5-4216-9955-9f4888691839");
			s_parameter2GuidMap[Parameter.Reinforcement_Fabric_Width] = new Guid("247da957-0042-490e-8876-122da35b2f51");

			s_parameter2GuidMap[Parameter.Reinforcement_Sheet_Finalized] = new Guid("19d6e820-830d-4b14-8308-00da37e0ee7d");

			s_parameter2GuidMap[Parameter.BrareRio_Tendon] = new Guid("f468ab8c-678a-4c61-8a10-98a292a960ae");

			s_parameter2GuidMap[Parameter.Reinforcement_Quantity] = new Guid("7cc6913e-00a3-4538-8687-56b8b5dd5258");

			s_parameter2GuidMap[Parameter.BrareRio_Mass_Per_Length] = new Guid("06afd531-6cfc-4548-b765-b2d9ee324fab");
			s_parameter2GuidMap[Parameter.BrareRio_EndTreatment_At_Start] = new Guid("e06dd457-bc58-43c2-88aa-99914d19707b");
			s_parameter2GuidMap[Parameter.BrareRio_EndTreatment_At_End] = new Guid("08d45bb8-e80c-41ed-953d-1984b21c468d");
			s_parameter2GuidMap[Parameter.BrareRio_Text_Custom] = new Guid("627fdb2d-e9f7-4459-ad58-2173dc8b2c16");

			s_parameter2GuidMap[Parameter.Reinforcement_Layout] = new Guid("29db409a-4b6c-458e-a330-280f873b1183");
			s_parameter2GuidMap[Parameter.Reinforcement_Spacing] = new Guid("31abbaae-1ced-45b0-ad14-3409ea4cc728");

			s_parameter2GuidMap[Parameter.BrareRio_HeadShared] = new Guid("2a236a09-5749-4c20-a5d1-761352bf414c");
			s_parameter2GuidMap[Parameter.BrareRio_HeadProject] = new Guid("8250e9a7-9857-4350-9817-c750417031f1");
			s_parameter2GuidMap[Parameter.BrareRio_SillShared] = new Guid("374436ae-6f83-425d-aedc-09372d68e831");
			s_parameter2GuidMap[Parameter.BrareRio_SillProject] = new Guid("380804ad-36ba-4fcb-8c4d-4052acf4f33c");
			s_parameter2GuidMap[Parameter.BrareRio_FormworkArea_Side] = new Guid("1a5c29e1-26db-430c-b3d9-548afa9cb3c1");
			s_parameter2GuidMap[Parameter.BrareRio_FormworkArea_Bottom] = new Guid("ab94d75f-b837-422a-bab1-64507d300dcb");

			s_parameter2GuidMap[Parameter.BiMTOOLS_StructuralMaterial] = new Guid("5c9b0bdf-be3a-46f9-b41f-1d4a28041c96");
			s_parameter2GuidMap[Parameter.Level] = new Guid("d0a839ae-b745-437a-8df5-a80bba7f2a8d");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_PROJECT_X] = new Guid("d81746e1-6dda-493b-ae1f-93c27b42e2db");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_PROJECT_Y] = new Guid("336f5df8-5211-47f2-89e8-4c8ed02074b8");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_PROJECT_Z] = new Guid("2ecfd03c-bbde-45b1-8d59-a025224f6d03");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_SHARED_X] = new Guid("b3647c2c-7907-4007-9b63-5b65315fa8e2");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_SHARED_Y] = new Guid("fc0d8613-2c65-46ce-b108-7dae56089686");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_SHARED_Z] = new Guid("96a77f67-4e91-4618-808c-abaa31d0fe7e");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_RELATIVE_X] = new Guid("bcbc5eae-558a-48b9-811d-e801ae2cfe54");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_RELATIVE_Y] = new Guid("2f3e8915-beb8-4e3c-be6a-0e0dd14c6ebd");
			s_parameter2GuidMap[Parameter.BrareRio_COORDINATES_RELATIVE_Z] = new Guid("9e0c7f20-63f5-460e-9e8c-e7bcc0b1bbbd");
			s_parameter2GuidMap[Parameter.BrareRio_HOST_COUNT] = new Guid("a3289105-6127-4eb5-be1f-04ac3b910c76");
			s_parameter2GuidMap[Parameter.BrareRio_Section_Name_Key] = new Guid("09fc2f49-2c0d-4d8d-a872-73858e72927e");

			// embedded shared parameter files, written to temp files on first use
			s_resourceName2FilePathMap["BrareRio.files.shared_parameter.BrareRio_Shared_Parameter_FEA.txt"] = null;
			s_resourceName2FilePathMap["BrareRio.files.shared_parameter.BrareRio_Shared_Parameter_Reinforcement.txt"] = null;
			s_resourceName2FilePathMap["BrareRio.files.shared_parameter.BrareRio_Shared_Parameter_BiMTOOLS.txt"] = null;

		}

		/// <summary>
		/// A null, empty or whitespace path clears the cache for every document; any other path
		/// clears only that document's entries. The opened shared parameter files in
		/// s_definitionFilesCache are not touched.
		/// </summary>
		public static void clearDefinitionCache(string documentPath = null)
		{
			if (string.IsNullOrWhiteSpace(documentPath))
				s_definitionCache.clearDefinitions();
			else
				s_definitionCache.clearDefinitions(documentPath);
		}

		/// <summary>
		/// Opened shared parameter files, keyed by temp file path. A file re-extracted to a new
		/// temp path is opened again under a new key.
		/// </summary>
		private static readonly IDictionary<string, DefinitionFile> s_definitionFilesCache = new Dictionary<string, DefinitionFile>();

		/// <summary>
		/// Set once in the constructor from s_parameter2GuidMap. Every lookup this instance makes
		/// uses this GUID.
		/// </summary>
		private Guid m_parameterGuid;
		private Document m_doc;

		/// <summary>
		/// Unlike the constructor, this returns Guid.Empty for an unmapped member instead of
		/// throwing. For example, BRAVALIO_FLOOR_NAME yields Guid.Empty.
		/// </summary>
		public static Guid getParameterGUID(Parameter parameter)
		{
			Guid guid;
			if (!s_parameter2GuidMap.TryGetValue(parameter, out guid))
				return Guid.Empty;

			return guid;
		}

		public Document getDocument()
		{
			return m_doc;
		}

		/// <summary>
		/// A null document throws ArgumentNullException. An enum value missing from the map throws
		/// KeyNotFoundException from the dictionary indexer, so no instance can exist without a
		/// GUID.
		/// </summary>
		public SharedParameter(Document doc, Parameter parameterId)
		{
			if (doc == null)
				throw new ArgumentNullException();

			m_doc = doc;
			m_parameterGuid = s_parameter2GuidMap[parameterId];
		}

		/// <summary>
		/// Checks the cache first, then searches each embedded file until one holds the GUID, and
		/// caches the hit. Documents with no path name are never cached, so every call for them
		/// searches the files again. Returns null when no file defines the GUID or when any step
		/// throws.
		/// </summary>
		public ExternalDefinition getExternalDefinition()
		{
			try
			{
				// is it cached?
				ExternalDefinition definition = s_definitionCache.getExternalDefinition(m_doc, m_parameterGuid);
				if (definition != null)
					return definition;

				// retrieve ExternalDefinition from shared parameter file
				var resourceNames = new List<string>(s_resourceName2FilePathMap.Keys);
				foreach (var resourceName in resourceNames)
				{
					string spfPath = getOrCreateSharedParameterFile(resourceName);
					// If extraction failed, spfPath is null. The dictionary lookup inside
					// getDefinitionFromFile then throws, which is caught there and yields null, so
					// the loop moves on to the next file.
					definition = getDefinitionFromFile(m_doc.Application, spfPath, m_parameterGuid);
					if (definition != null)
					{
						s_definitionCache.setExternalDefinition(m_doc, m_parameterGuid, definition);
						break;
					}
				}

				Debug.rvt_assert(definition != null);
				// Null here means no embedded file holds this GUID. Callers such as getName and
				// getElementParameter then return null.
				return definition;
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to retrieve Shared Parameter Definition.", e);
				return null;
			}
		}

		/// <summary>
		/// Opens the file once per path and caches the DefinitionFile. It then scans every group's
		/// definitions for the first one whose GUID matches, and returns null if none does.
		/// </summary>
		private static ExternalDefinition getDefinitionFromFile(Autodesk.Revit.ApplicationServices.Application app, string path, Guid guid)
		{
			try
			{
				DefinitionFile file;
				if (!s_definitionFilesCache.TryGetValue(path, out file))
				{
					// The application opens only the file named in SharedParametersFilename. The
					// path is therefore swapped in for the open and the previous setting is put
					// back afterwards, so the user's own shared parameter file stays selected.
					var oldSPFPath = app.SharedParametersFilename;
					app.SharedParametersFilename = path;
					file = app.OpenSharedParameterFile();
					s_definitionFilesCache.Add(path, file);
					app.SharedParametersFilename = oldSPFPath;
				}

				// The GUID decides the match, not the name, so a definition renamed in the file is
				// still found.
				foreach (DefinitionGroup group in file.Groups)
				{
					foreach (ExternalDefinition def in group.Definitions)
					{
						if (def != null && def.GUID == guid)
							return def;
					}
				}

				return null;
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to retrieve Shared Parameter Definition from SPF.", e);
				return null;
			}
		}

		/// <summary>
		/// Returns a path to a physical copy of the embedded resource. The copy is made on the
		/// first call, and again whenever the remembered temp file no longer exists. Returns null
		/// if the resource or the file write fails.
		/// </summary>
		private static string getOrCreateSharedParameterFile(string resourceName)
		{
			try
			{
				// convert embeded binary resource data stream to a temporary physical file on disc
				// get fake temp filename
				string path = s_resourceName2FilePathMap[resourceName];

				// make sure temp file exists, it might have been deleted since
				if (string.IsNullOrEmpty(path) || !File.Exists(path))
				{
					// Returns null when no resource carries this name. The CopyTo below then
					// throws, and the catch logs the error and returns null.
					var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

					// create actual temp file on disc
					path = Path.GetTempFileName();
					using (var fileStream = File.OpenWrite(path))
					{
						stream.CopyTo(fileStream);
						fileStream.Close();
					}

					// write back actual temp file name
					s_resourceName2FilePathMap[resourceName] = path;
				}

				// Read back from the map, which now holds either the existing path or the one just
				// written.
				return s_resourceName2FilePathMap[resourceName];
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to create Shared Parameter File.", e);
				return null;
			}
		}

		/// <summary>
		/// Binds with BuiltInParameterGroup.INVALID as the group, for callers that don't choose
		/// one.
		/// </summary>
		public void addForInstances(CategorySet catSet)
		{
			addForInstances(catSet, BuiltInParameterGroup.INVALID);
		}

		/// <summary>
		/// Copies the categories into a CategorySet, then uses the same binding path as a
		/// CategorySet argument.
		/// </summary>
		public void addForInstances(IEnumerable<Category> set)
		{
			CategorySet catSet = new CategorySet();
			foreach (var category in set)
				catSet.Insert(category);

			addForInstances(catSet, BuiltInParameterGroup.INVALID);
		}

		/// <summary>
		/// Does nothing if the document already has the parameter, so repeated calls never bind it
		/// twice. Otherwise it creates an instance binding for the categories and inserts the
		/// external definition. A false return from Insert is logged as a warning, and exceptions
		/// are logged rather than thrown. Only the null check throws to the caller.
		/// </summary>
		public void addForInstances(CategorySet catSet, BuiltInParameterGroup group)
		{
			if (catSet == null)
				throw new ArgumentNullException();

			try
			{
				// already exists?
				if (exists())
					return;

				// create binding and insert parameter
				Definition def = getExternalDefinition();
				// NewInstanceBinding makes the parameter appear on each element of these
				// categories, not on their types.
				Binding binding = m_doc.Application.Create.NewInstanceBinding(catSet);
				bool status = m_doc.ParameterBindings.Insert(def, binding, group);
				if (!status)
					Application.Instance.logWarning(string.Format("SharedParameter.addForInstances(): Failed to bind Shared Parameter Definition {0}.", def.Name));
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("SharedParameter.addForInstances(): Failed to bind Shared Parameter Definition.", e);
			}
		}

		/// <summary>
		/// Uses BuiltInParameterGroup.INVALID as the group.
		/// </summary>
		public void addForInstances(BuiltInCategory cat)
		{
			addForInstances(cat, BuiltInParameterGroup.INVALID);
		}

		/// <summary>
		/// Turns a single built-in category into a one-item CategorySet and delegates to the
		/// CategorySet overload, which checks exists() again. BuiltInCategory.INVALID throws
		/// ArgumentException before anything runs.
		/// </summary>
		public void addForInstances(BuiltInCategory cat, BuiltInParameterGroup group)
		{
			if (cat == BuiltInCategory.INVALID)
				throw new ArgumentException();

			try
			{
				// already exists?
				if (exists())
					return;

				// create category set
				CategorySet catSet = new CategorySet();
				// DocumentHelper.getCategoryForBuiltIn resolves the built-in enum to this
				// document's Category object, as CategorySet needs.
				catSet.Insert(DocumentHelper.getCategoryForBuiltIn(m_doc, cat));

				// add for instances
				addForInstances(catSet, group);
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to bind Shared Parameter Definition.", e);
			}
		}

		/// <summary>
		/// Same flow as the instance version, but with a type binding, so the value lives on
		/// element types. The existence check means an existing instance binding of the same
		/// parameter also blocks this call.
		/// </summary>
		public void addForTypes(CategorySet catSet, BuiltInParameterGroup group)
		{
			if (catSet == null)
				throw new ArgumentNullException();

			try
			{
				// already exists?
				if (exists())
					return;

				// create binding and insert parameter
				Definition def = getExternalDefinition();
				Binding binding = m_doc.Application.Create.NewTypeBinding(catSet);
				bool status = m_doc.ParameterBindings.Insert(def, binding, group);
				if (!status)
					Application.Instance.logWarning(string.Format("SharedParameter.addForTypes(): Failed to bind Shared Parameter Definition {0}.", def.Name));
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("SharedParameter.addForTypes(): Failed to bind Shared Parameter Definition.", e);
			}
		}

		/// <summary>
		/// Uses BuiltInParameterGroup.INVALID as the group.
		/// </summary>
		public void addForTypes(CategorySet catSet)
		{
			addForTypes(catSet, BuiltInParameterGroup.INVALID);
		}

		/// <summary>
		/// Uses BuiltInParameterGroup.INVALID as the group.
		/// </summary>
		public void addForTypes(BuiltInCategory cat)
		{
			addForTypes(cat, BuiltInParameterGroup.INVALID);
		}

		/// <summary>
		/// Wraps one built-in category in a CategorySet and delegates to the CategorySet overload.
		/// INVALID throws ArgumentException before the try block.
		/// </summary>
		public void addForTypes(BuiltInCategory cat, BuiltInParameterGroup group)
		{
			if (cat == BuiltInCategory.INVALID)
				throw new ArgumentException();

			try
			{
				// already exists
				if (exists())
					return;

				// create category set
				CategorySet categorySet = new CategorySet();
				categorySet.Insert(DocumentHelper.getCategoryForBuiltIn(m_doc, cat));

				// add for types
				addForTypes(categorySet, group);
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to bind Shared Parameter Definition.", e);
			}
		}

		/// <summary>
		/// Removes the binding only when the document already holds a matching definition, and does
		/// nothing otherwise. The cached internal definition is left in place, but the next
		/// getInternalDefinition call drops it because ParameterBindings no longer contains it.
		/// </summary>
		public void remove()
		{
			try
			{
				// find existing definition (shared parameters are by internal Revit definitions)
				Definition def = getInternalDefinitionMatch();
				if (def != null)
				{
					// remove parameter
					bool status = m_doc.ParameterBindings.Remove(def);
					Debug.rvt_assert(status);
				}
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to remove Shared Parameter Definition.", e);
			}

			return;
		}

		/// <summary>
		/// True only when getInternalDefinitionMatch finds a definition for this GUID in the
		/// document. Any exception is logged and reported as false, which would let the add methods
		/// try to bind.
		/// </summary>
		public bool exists()
		{
			try
			{
				return getInternalDefinitionMatch() != null;
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to test Shared Parameter Definition.", e);
				return false;
			}
		}

		/// <summary>
		/// Reads the name from the shared parameter file's definition, not from the document.
		/// Returns null when no file defines the GUID.
		/// </summary>
		public string getName()
		{
			Definition def = getExternalDefinition();
			if (def == null)
				return null;
			else
				return def.Name;
		}

		/// <summary>
		/// Looks the parameter up on the element by GUID, not by name, so it does not depend on the
		/// display name. Returns null when no definition is found or a call throws. Only a null
		/// element throws to the caller.
		/// </summary>
		public Autodesk.Revit.DB.Parameter getElementParameter(Element element)
		{
			if (element == null)
				throw new ArgumentNullException();

			try
			{
				ExternalDefinition def = getExternalDefinition();
				if (def != null)
					return element.get_Parameter(def.GUID);
				else
					return null;
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to get Shared Parameter from element.", e);
				return null;
			}
		}

		/// <summary>
		/// Checks the cache first. Otherwise it asks Parameters.getParameterForSharedParameter for
		/// a parameter matching this instance and caches that parameter's Definition. Returns null
		/// when nothing matches or a call throws, and exists and remove read null as absent.
		/// </summary>
		private Definition getInternalDefinitionMatch()
		{
			try
			{
				// is definition cached from previous calls?
				Definition def = s_definitionCache.getInternalDefinition(m_doc, m_parameterGuid);
				if (def != null)
					return def;

				// retrieve internal shared parameter definition if match exists
				Autodesk.Revit.DB.Parameter param = Parameters.getParameterForSharedParameter(this);
				if (param != null && param.Definition != null)
				{
					// cache definition
					s_definitionCache.setInternalDefinition(m_doc, m_parameterGuid, param.Definition);

					// return it
					return param.Definition;
				}
				else
					return null;
			}
			catch (Exception e)
			{
				Debug.rvt_assert(false);
				Application.Instance.logError("Failed to get InternalDefinition.", e);
				return null;
			}
		}

		/// <summary>
		/// The "as" cast yields null both when nothing matches and when the match is a Definition
		/// of another kind than InternalDefinition.
		/// </summary>
		public InternalDefinition getInternalDefinitionOrDefault()
		{
			var id = getInternalDefinitionMatch() as InternalDefinition;
			return id;
		}

		/// <summary>
		/// Two-level maps keyed by Document.PathName, then by parameter GUID. Documents with an
		/// empty or whitespace path are never stored, so lookups for them always miss. External
		/// entries are returned as stored, while internal entries are checked on every read.
		/// </summary>
		private class DefinitionCache
		{
			/// <summary>
			/// Returns null on a miss at either level. It never throws for an unknown path or GUID.
			/// </summary>
			public ExternalDefinition getExternalDefinition(Document doc, Guid parameterGuid)
			{
				if (m_document2ExternalDefinitionCache.ContainsKey(doc.PathName))
				{
					var parameterGuid2ExternalDefinition = m_document2ExternalDefinitionCache[doc.PathName];
					if (parameterGuid2ExternalDefinition.ContainsKey(parameterGuid))
						return parameterGuid2ExternalDefinition[parameterGuid];
				}

				return null;
			}

			/// <summary>
			/// Skips documents without a saved path and null definitions. Otherwise it adds the
			/// per-document map on first use and overwrites any earlier entry for the GUID.
			/// </summary>
			public void setExternalDefinition(Document doc, Guid parameterGuid, ExternalDefinition def)
			{
				if (string.IsNullOrWhiteSpace(doc.PathName) || def == null)
					return;

				// add document
				if (!m_document2ExternalDefinitionCache.ContainsKey(doc.PathName))
					m_document2ExternalDefinitionCache[doc.PathName] = new Dictionary<Guid, ExternalDefinition>();

				// add parameter
				var parameterGuid2ExternalDefinition = m_document2ExternalDefinitionCache[doc.PathName];
				parameterGuid2ExternalDefinition[parameterGuid] = def;
			}

			/// <summary>
			/// A cached entry is returned only if it still looks usable. Its object must be valid
			/// when it is an InternalDefinition, its name must be non-empty, and the document's
			/// ParameterBindings must still contain it. A failing entry is removed and null
			/// returned, so the caller queries the document again.
			/// </summary>
			public Definition getInternalDefinition(Document doc, Guid parameterGuid)
			{
				Definition def = null;
				if (m_document2InternalDefinitionCache.ContainsKey(doc.PathName))
				{
					var parameterGuid2InternalDefinition = m_document2InternalDefinitionCache[doc.PathName];
					if (parameterGuid2InternalDefinition.TryGetValue(parameterGuid, out def))
					{
						// test if definition is still valid and in document
						// we saw issues on definitions being recreated, thus id becomes invalid and the cached value gets stale
						var internalDef = def as InternalDefinition;
						if ((internalDef != null && !internalDef.IsValidObject) // invalid Definition object
							|| string.IsNullOrEmpty(def.Name) 
							|| !doc.ParameterBindings.Contains(def)) // definition not in document
						{
							parameterGuid2InternalDefinition.Remove(parameterGuid);
							def = null;
						}
						// else no change needed, definition was cached and looks good
					}
				}

				return def;
			}

			/// <summary>
			/// Same storage rules as setExternalDefinition: no entry for path-less documents or
			/// null definitions, and a later set for the same GUID replaces the earlier one.
			/// </summary>
			public void setInternalDefinition(Document doc, Guid parameterGuid, Definition def)
			{
				if (string.IsNullOrWhiteSpace(doc.PathName) || def == null)
					return;

				// add document
				if (!m_document2InternalDefinitionCache.ContainsKey(doc.PathName))
					m_document2InternalDefinitionCache[doc.PathName] = new Dictionary<Guid, Definition>();

				// add parameter
				var parameterGuid2InternalDefinition = m_document2InternalDefinitionCache[doc.PathName];
				parameterGuid2InternalDefinition[parameterGuid] = def;
			}
			
			/// <summary>
			/// Empties both caches for every document.
			/// </summary>
			public void clearDefinitions()
			{
				m_document2ExternalDefinitionCache.Clear();
				m_document2InternalDefinitionCache.Clear();
			}
			/// <summary>
			/// Removes both per-document maps for this path. Dictionary.Remove returns false for an
			/// unknown path and does not throw.
			/// </summary>
			public void clearDefinitions(string documentPath)
			{
				m_document2ExternalDefinitionCache.Remove(documentPath);
				m_document2InternalDefinitionCache.Remove(documentPath);
			}
			// ExternalDefinition
			private Dictionary<string, Dictionary<Guid, ExternalDefinition>> m_document2ExternalDefinitionCache = new Dictionary<string, Dictionary<Guid, ExternalDefinition>>();
			/// <summary>
			/// Holds whatever Definition the document lookup returned. getInternalDefinition tests
			/// its InternalDefinition form for validity before reusing it.
			/// </summary>
			private Dictionary<string, Dictionary<Guid, Definition>> m_document2InternalDefinitionCache = new Dictionary<string, Dictionary<Guid, Definition>>();
		}

	}
}
