using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using System.Diagnostics;
using System.Security;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.Analysis.Data;
using BrareRio.Analysis.Data.Info;
using BrareRio.Analysis.Texts;
using BrareRio.Analysis.UI;
using BrareRio.DB;

namespace BrareRio.Analysis
{
	/// <summary>
	///   Create a dat file for SlabDesign to be used with CDB database
	/// </summary>
	public partial class SlabDesignDatWriter
	{
		/// <summary>
		///   Initializes a new instance of the <see cref="SlabDesignDatWriter" /> class.
		/// </summary>
		/// <param name="doc">The Revit document.</param>
		/// <param name="cdbPath">The full path to the cdb file.</param>
		/// <param name="designItem">The standardised data for a design.</param>
		/// <param name="workDirPath">Working directory path for all temporary files.</param>
		public SlabDesignDatWriter( Document doc, string cdbPath, SlabDesignItem designItem, string workDirPath )
		{
			if( string.IsNullOrWhiteSpace( cdbPath ) )
			{
				throw new ArgumentException( "Path to cdb may not be empty", "cdbPath" );
			}
			if( string.IsNullOrWhiteSpace( workDirPath ) )
			{
				throw new ArgumentException( "Path may not be empty", "workDirPath" );
			}

			_doc = doc ?? throw new ArgumentNullException( "doc" );
			_datDirPath = workDirPath;
			// A relative cdb path is resolved against the working directory, so the later
			// directory comparison always sees a full path.
			_cdbFullPath = Path.IsPathRooted( cdbPath ) ? cdbPath : AnalysisDesignUtil.CompactPath( Path.Combine( workDirPath, cdbPath ) );
			_cdbProjectFile = Path.GetFileNameWithoutExtension( _cdbFullPath );

			string dir = Path.GetDirectoryName( _cdbFullPath );
			string sysDir = Path.GetDirectoryName( Application.Instance.MainSystemPathName( _doc ) );
			int len = sysDir.Length;
			if( dir.Length > len && dir.StartsWith( sysDir, StringComparison.OrdinalIgnoreCase )
				&& ( dir[ len ] == Path.DirectorySeparatorChar || dir[ len ] == Path.AltDirectorySeparatorChar ) )
			{
				// The cdb directory must lie below the main system directory. The cdb
				// directory is then cut after that length plus one separator character. Example: a
				// system directory "C:\p" (length 4) and a cdb in "C:\p\sub" give "sub", so the
				// project file becomes "sub\name".
				dir = dir.Substring( len + 1 );
				_cdbProjectFile = Path.Combine( dir, _cdbProjectFile );
			}

			_designItem = designItem ?? throw new ArgumentNullException( "designItem" );

			// init load combinations
			IEnumerable<DesignCombination> dlc = RevitLoadCombinationAgent.GetLoadCombinations( _doc, designItem.RevitLoadCombinationBlackList );
			// These are deferred LINQ queries over dlc. Every enumeration (agents, combination
			// writers, text blocks) runs the filter again, and it must give the same order each
			// time so numbers and texts line up.
			_designLoadCombinations = dlc.Where( l => l.ActionType == CombinationRule.ActionTypeEnum.Ultimate );
			// One combination can fall into several of these sets, for example when the crack and
			// deflection types are equal, so each set is kept on its own.
			_crackLoadCombinations = dlc.Where( l => l.ActionType == _designItem.CrackWidthLoadCombinationType );
			_deflectionLoadCombinations = dlc.Where( l => l.ActionType == _designItem.DeflectionLoadCombinationType );

			_ilang = ResourceProvider.getCurrentBrarerioLanguageCode( ResourceProvider.RevitAddin.Analysis );
			DocumentUnitHelper.Instance.Initialize( doc );
			_deflUnit = DocumentUnitHelper.Instance.UnitSymbolCreator( "u" );

			// Fallback order: the echo set named by the design item, then the first stored default
			// preset, then a freshly created default preset. _outputSetting is therefore never
			// null after the constructor.
			_outputSetting = DBUtils.StorableDataHelper<SlabDesignEchoSet>.Read( _doc, _designItem.UtilizedEchoSet );
			if( _outputSetting == null )
			{
				var stdEchoSetName = SlabDesignEchoSet.GetDefaultPresetNames_().First();
				_outputSetting = DBUtils.StorableDataHelper<SlabDesignEchoSet>.Read( _doc, stdEchoSetName );
			}
			if( _outputSetting == null )
			{
				_outputSetting = SlabDesignEchoSet.CreateDefaultPresets().First();
			}

			// init local variable from cdb - read structural areas from revit
			_areas = ReadStructuralAreaInfos();
		}
		#region public
		/// <summary>
		///   Get the path to the template dat file.
		/// </summary>
		/// <returns>The full path to the dat file.</returns>
		public string GetDatFilePath()
		{
			return( Path.Combine( _datDirPath, "slab_" + _designItem.Name + ".dat" ) );
		}
		#endregion


		#region private
		/// <summary>
		///   Gets the template dat file path.
		/// </summary>
		/// <returns>The full path to the template file.</returns>
		private string GetDatTemplateFilePath()
		{
			FileInfo projectFile = new FileInfo( Path.Combine( _datDirPath, DatTemplateFilename ) );
			if( projectFile.Exists )
			{
				return( projectFile.FullName );
			}

			var plugin = Plugin.instance();
			var basePath = plugin.BasePath;
			return( Path.Combine( basePath, "content", "design_templates", DatTemplateFilename ) );
		}

		/// <summary>
		///   Copy worker dat file from working dir or load default template.
		/// </summary>
		/// <returns>True if the file was copied, false if there where errors.</returns>
		private bool PrepareDatWorkerFile()
		{
			FileInfo localProjectFile = new FileInfo( Path.Combine( _datDirPath, DatWorkerFilename ) );
			// In experimental mode an existing worker file in the working directory is kept.
			// Otherwise the worker file is overwritten from the installed template on every run.
			if( Registry.isExperimentalModeEnabled( "Software\\BrareRio\\FEAX" ) )
			{
				if( localProjectFile.Exists )
				{
					return( true );
				}
			}

			var plugin = Plugin.instance();
			var basePath = plugin.BasePath;
			FileInfo projectFile = new FileInfo( Path.Combine( basePath, "content", "design_templates", DatWorkerFilename ) );
			if( !projectFile.Exists )
			{
				MessageBox.abort( "WARNING_MISSING_TEMPLATE_DAT" );
				Application.Instance.logError( "Slab Design Calculation: '" + projectFile.FullName + "' is missing!" );
				return( false );
			}
			try
			{
				// Overwrite is true, so an earlier worker file never blocks the copy.
				File.Copy( projectFile.FullName, localProjectFile.FullName, true );
			}
			catch( System.Exception errMsg )
			{
				string errorMessage =
					string.Format
					(
						"Exception: {0}\nSource: {1}\nTrace: {2}",
						errMsg.Message, errMsg.Source, errMsg.StackTrace
					);
				Debug.rvt_assert( false, errorMessage );
				Application.Instance.logError( errorMessage );
				return( false );
			}
			return( true );
		}

		/// <summary>
		///   Set unit and value for the maximum allowable deflection.
		/// </summary>
		private void InitDeflectionLimitOutput()
		{
			// your document may have native brarerio slab definitions, therefore the 'deflUnit' was introduced
			// if your document uses differing brarerio slab definitions, you have to check!
			// for non-deflection designs, the deflection limit has 0.0 mm (see SetDeflectionLimit)
			if( !string.IsNullOrWhiteSpace( _deflUnit ) && new string[] { "mm", "cm", "dm", "m", "ft", "in" }.Contains( _deflUnit ) )
			{
				// The formatted value may use either '.' or ',' as separator. Both are mapped to
				// the dat number format, so with de-DE "1.5" becomes "1,5".
				_deflLimit = DocumentUnitHelper.Instance.ValueStringFormatter( Math.Abs( _designItem.DeflectionLimit ), "u_" );
				_deflLimit = _deflLimit.Replace( ".", _nf.NumberDecimalSeparator ).Replace( ",", _nf.NumberDecimalSeparator );
			}
			else
			{
				// fallback to centimeters
				_deflUnit = "cm";
				// hint: convert 0.0 to string also uses the 'NumberDecimalSeparator', i.g. possible "19,354,66"
				_deflLimit = ( Math.Abs( _designItem.DeflectionLimit ) * 100.0 ).ToString( "0.0#", _nf );
			}
		}

		/// <summary>
		///   Write a #DEFINE with the localized text of the given tag to the input dat file.
		/// </summary>
		/// <param name="dw">Output writer, should refer to .dat file.</param>
		/// <param name="name">The translateable tag from the CSV-Text Resource</param>
		private void WriteLocalizedTextDefine( StreamWriter dw, string name )
		{
			string localizedName = "SD_DAT_" + name;
			dw.WriteLine( "#DEFINE " + name + " = " + TextResources.Instance.GetString( localizedName ) );
		}

		private void WriteLocalizedTextBlockDefine( StreamWriter dw, string name )
		{
			string localizedName = "SD_DAT_" + name;
			string localizedText = TextResources.Instance.GetString( localizedName );
			dw.WriteLine( "#DEFINE " + name );
			dw.Write( "<TEXT>  " ); dw.WriteLine( localizedText ); dw.WriteLine( "</TEXT>" );
			// The template's own default text up to the next #ENDDEF is skipped, so only the
			// localized block is left. The #ENDDEF line itself is still written.
			_skipUntil = "#ENDDEF";
		}

		/// <summary>
		///   Write the load combinations table (from slab design dialog) with prefix LC <number> ... LC <number> = REAL
		/// </summary>
		/// <param name="dw">Output writer, should refer to .dat file.</param>
		/// <param name="lc">The load combination.</param>
		private void WriteLoadCombinations( StreamWriter dw, DesignCombination lc )
		{
			foreach( CombinationFactor factor in lc.Factors )
			{
				dw.WriteLine( string.Format( "LC   {0}  TYPE PERM FACT {1}", factor.LoadCaseNumber, factor.Factor.ToString( "0.0##", _nf ) ) );
			}
		}
		private void WriteDesiLoadCombinations( StreamWriter dw )
		{
			// After the label the template's sample combinations are dropped up to the next
			// #DEFINE. That #DEFINE line is processed normally.
			_skipUntil = "#DEFINE";

			if( !_designItem.UseRevitLoadCombinations )
			{
				return;
			}

			dw.WriteLine( "!*! DESI (ULS Combinations)" );
			foreach( DesignCombination lc in _designLoadCombinations )
			{
				// The counter is shared by the ULS, crack and deflection writers, so numbers run
				// on across all three. It starts at 200, so the first COMB is 201.
				dw.WriteLine( string.Format( "COMB {0}  EXTR STAN TYPE DESI", ++_curNumberDesignLC ) );
				WriteLoadCombinations( dw, lc );
				// SUM reuses the COMB number just given out, which ties the superposition to the
				// combination header above it.
				dw.WriteLine( string.Format( "SUM  {0}  LC   {1} TITL '{2}' ", _curNumberDesignLC, lc.Number, lc.Formula ) );
				dw.WriteLine();
				dw.WriteLine();
			}
		}

		private void WriteCrackLoadCombinations( StreamWriter dw )
		{
			_skipUntil = "#DEFINE";

			if( !_designItem.UseRevitLoadCombinations )
			{
				return;
			}

			dw.WriteLine( "!*! CRKMOD (SLS Combinations Crack Width)" );
			foreach( DesignCombination lc in _crackLoadCombinations )
			{
				dw.WriteLine( string.Format( "COMB {0}  EXTR STAN TYPE $(CRKCOMB)", ++_curNumberDesignLC ) );
				WriteLoadCombinations( dw, lc );
				dw.WriteLine( string.Format( "SUM  {0}  LC   {1} TITL '{2}' ", _curNumberDesignLC, lc.Number, lc.Formula ) );
				dw.WriteLine();
				dw.WriteLine();
			}
		}

		private void WriteDeflectionLoadCombinations( StreamWriter dw )
		{
			_skipUntil = "#DEFINE";

			if( !_designItem.UseRevitLoadCombinations )
			{
				return;
			}

			dw.WriteLine( "!*! DEFLMOD (SLS Combinations Deflection Check)" );
			foreach( DesignCombination lc in _deflectionLoadCombinations )
			{
				dw.WriteLine( string.Format( "COMB {0}  EXTR STAN TYPE $(DEFLCOMB)", ++_curNumberDesignLC ) );
				WriteLoadCombinations( dw, lc );
				dw.WriteLine( string.Format( "SUM  {0}  LC   {1} TITL '{2}' ", _curNumberDesignLC, lc.Number, lc.Formula ) );
				dw.WriteLine();
				dw.WriteLine();
			}
		}

		/// <summary>
		///   Write the #define for load combinations representing some text inside the TITLE (text block)
		/// </summary>
		/// <param name="dw">Output writer, should refer to .dat file.</param>
		/// <param name="defineName">Name of the #define to be replaced with the combination formula</param>
		/// <param name="loadCombinations">The load combinations used for 'defineName'.</param>
		private void WriteLoadCombinationText( StreamWriter dw, string defineName, IEnumerable<DesignCombination> loadCombinations )
		{
			dw.WriteLine( "#DEFINE " + defineName );
			dw.Write( "<TEXT>" );
			if( _designItem.UseRevitLoadCombinations )
			{
				foreach( DesignCombination lc in loadCombinations )
				{
					dw.WriteLine();
					dw.WriteLine( string.Format( "LC  {0} '{1}'", lc.Number, lc.Name ) );
					dw.WriteLine( string.Format( "          = {0}", lc.Formula ) );
				}
			}
			else
			{
				dw.WriteLine();
			}
			dw.WriteLine( "</TEXT>" );
			// The template's placeholder block up to #ENDDEF is skipped. If Revit combinations are
			// off, only an empty text block is left.
			_skipUntil = "#ENDDEF";
		}

		/// <summary>
		///   Init all variable_Writers. The equallity of #DEFINE name and agent action name is not
		///   required but necessary here.
		/// </summary>
		private void InitVariableAgents()
		{
			// Keys are added only once. A second call would otherwise throw on duplicate keys, and
			// that exception would be swallowed below, leaving the dictionary half filled.
			if( _variableAgents.Count > 0 )
			{
				return; // already initialised
			}

			try
			{
				_variableAgents.Add( "PROJECT", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE PROJECT=\"..\\{0}\"", _cdbProjectFile );
				} );
				_variableAgents.Add( "DSGNGRP", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE DSGNGRP = " + _designItem.Name );
				} );
				_variableAgents.Add( "SYSTEMNAME", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE SYSTEMNAME = " + Path.GetFileNameWithoutExtension( _cdbFullPath ) );
				} );
				_variableAgents.Add( "RVTLVL", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE RVTLVL = " + _level );
				} );
				_variableAgents.Add( "SWDIRE", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE SWDIRE = " + ( _gravityDirectionNegZ ? "-1" : "+1" ) );
				} );
				_variableAgents.Add( "COMBMOD", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE COMBMOD = " + ( _designItem.UseRevitLoadCombinations ? "0" : "1" ) );
				} );
				_variableAgents.Add( "ULSLC", ( StreamWriter dw ) =>
				{
					dw.Write( "#DEFINE ULSLC = " );
					if( _designItem.UseRevitLoadCombinations )
					{
						dw.WriteLine( CreateNumberList( _designLoadCombinations.Select( l => l.Number ) ) );
					}
					else
					{
						dw.WriteLine();
					}
				} );
				_variableAgents.Add( "CRKLC", ( StreamWriter dw ) =>
				{
					dw.Write( "#DEFINE CRKLC = " );
					if( _designItem.UseRevitLoadCombinations )
					{
						dw.WriteLine( CreateNumberList( _crackLoadCombinations.Select( l => l.Number ) ) );
					}
					else
					{
						dw.WriteLine();
					}
				} );
				_variableAgents.Add( "DEFLLC", ( StreamWriter dw ) =>
				{
					dw.Write( "#DEFINE DEFLLC = " );
					if( _designItem.UseRevitLoadCombinations )
					{
						dw.WriteLine( CreateNumberList( _deflectionLoadCombinations.Select( l => l.Number ) ) );
					}
					else
					{
						dw.WriteLine();
					}
				} );
				_variableAgents.Add( "COTANG", ( StreamWriter dw ) =>
				{
					if( _designItem.CompressionStrutAngleMethod == SlabDesignDlgData.CompressionStrutAngleMethodEnum.Manual )
					{
						// The manual angle is multiplied by 180/π, then clamped to 18.435..45.0
						// and written with one decimal. Example: 0.7 gives 40.1.
						double tanValue = _designItem.CompressionStrutAngle * 180.0 / Math.PI;
						// limits, see reinfoced concrete design for special usage A.2.3 (4)
						tanValue = Math.Max( 18.435, Math.Min( 45.0, tanValue ) );
						dw.WriteLine( "#DEFINE COTANG = " + tanValue.ToString( "F1", _nf ) );
					}
					else
					{
						dw.WriteLine( "#DEFINE COTANG = -" );
					}
				} );
				_variableAgents.Add( "ROV", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE ROV = " + _designItem.MaxBendingReinfRatio.ToString( "0.##", _nf ) );
				} );
				_variableAgents.Add( "PUNMOD", ( StreamWriter dw ) =>
				{
					string punmod = "YES";
					if( _designItem.PunchingDesignMethod == SlabDesignDlgData.PunchingDesignMethodEnum.Check )
					{
						punmod = "CHEK";
					}
					dw.WriteLine( "#DEFINE PUNMOD = " + punmod );
				} );
				_variableAgents.Add( "ROVPUN", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE ROVPUN = " + _designItem.MaxPunchingReinfRatio.ToString( "0.##", _nf ) );
				} );
				_variableAgents.Add( "CRKCOMB", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE CRKCOMB = " + GetKeyword( _designItem.CrackWidthLoadCombinationType ).ToUpper() );
				} );
				_variableAgents.Add( "CRKMOD", ( StreamWriter dw ) =>
				{
					string crkmod = "-";
					if( _designItem.CrackWidthMethod == SlabDesignDlgData.CrackWidthMethodEnum.Tables )
					{
						crkmod = "TAB";
					}
					else if( _designItem.CrackWidthMethod == SlabDesignDlgData.CrackWidthMethodEnum.Parabola )
					{
						crkmod = "PARA";
					}
					dw.WriteLine( "#DEFINE CRKMOD = " + crkmod );
				} );
				_variableAgents.Add( "DEFLCOMB", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE DEFLCOMB = " + GetKeyword( _designItem.DeflectionLoadCombinationType ).ToUpper() );
				} );
				_variableAgents.Add( "DEFLUNIT", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE DEFLUNIT = [{0}]", _deflUnit );
				} );
				_variableAgents.Add( "DEFLLIM", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE DEFLLIM = " + _deflLimit );
				} );
				_variableAgents.Add( "DEFLFCT", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE DEFLFCT = " + Math.Abs( _designItem.DeflectionFactor ).ToString( "0.0#", _nf ) );
				} );
				_variableAgents.Add( "SYSTEMTYPE", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE SYSTEMTYPE = " + ( _is3DSystem ? "3D" : "2D" ) );
				} );
				_variableAgents.Add( "LEN", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LEN = " + _characteristicLen.ToString( "0.##", _nf ) );
				} );
				_variableAgents.Add( "LSAR", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LSAR = " + CreateNumberList( _areas.Select( ar => ar.Id ) ) );
				} );
				_variableAgents.Add( "LANG", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LANG = PAGE UNII 0 LANO " + _ilang.ToString() );
				} );
				_variableAgents.Add( "LOSYS", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LOSYS = " + _outputSetting.LOSys.ToString() );
				} );
				_variableAgents.Add( "LOCOMB", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LOCOMB = " + _outputSetting.LOCom.ToString() );
				} );
				_variableAgents.Add( "LOPAR", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LOPAR = " + _outputSetting.LOPar.ToString() );
				} );
				_variableAgents.Add( "LOULS", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LOULS = " + _outputSetting.LOULS.ToString() );
				} );
				_variableAgents.Add( "LOSLS", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LOSLS = " + _outputSetting.LOSLS.ToString() );
				} );
				_variableAgents.Add( "LORR", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LORR  = " + _outputSetting.LORR.ToString() );
				} );
				_variableAgents.Add( "LOADD", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "#DEFINE LOADD = " + _outputSetting.LOAdd.ToString() );
				} );
				_variableAgents.Add( "LOPROD", ( StreamWriter dw ) =>
				{
					// This is the product of all output levels, so it is 0 as soon as any single
					// level is 0.
					int loprod = _outputSetting.LOSys * _outputSetting.LOCom * _outputSetting.LOPar * _outputSetting.LOULS * _outputSetting.LOSLS * _outputSetting.LORR * _outputSetting.LOAdd;
					dw.WriteLine( "#DEFINE LOPROD = " + loprod.ToString() );
				} );
				_variableAgents.Add( "GFS", ( StreamWriter dw ) =>
				{
					// GFS is stored as a percentage and written as a factor. Example: 75 gives
					// "0,75" with de-DE formatting.
					dw.WriteLine( "STO#GFS   " + ( 0.01 * _outputSetting.GFS ).ToString( "0.##", _nf ) );
				} );
				_variableAgents.Add( "GDP", ( StreamWriter dw ) =>
				{
					// A negative GDP is written as the quoted keyword 'NMAX'. Otherwise the number
					// is written as is.
					string gdp = _outputSetting.GDP < 0 ? "'NMAX'" : _outputSetting.GDP.ToString();
					dw.WriteLine( "STO#GDP   " + gdp );
				} );
				_variableAgents.Add( "GSTY", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "STO#GSTY   " + _outputSetting.GSTY.ToString() );
				} );
				_variableAgents.Add( "GSRP", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "STO#GSRP   " + _outputSetting.GSRP.ToString() );
				} );
				_variableAgents.Add( "GCRP", ( StreamWriter dw ) =>
				{
					dw.WriteLine( "STO#GCRP   " + _outputSetting.GCRP.ToString() );
				} );
				// prepare load combinations
				_variableAgents.Add( "LBL_DESI", ( StreamWriter dw ) =>
				{
					WriteDesiLoadCombinations( dw );
				} );
				_variableAgents.Add( "BULSLC", ( StreamWriter dw ) =>
				{
					WriteLoadCombinationText( dw, "BULSLC", _designLoadCombinations );
				} );
				_variableAgents.Add( "LBL_CRKMOD", ( StreamWriter dw ) =>
				{
					WriteCrackLoadCombinations( dw );
				} );
				_variableAgents.Add( "BCRKLC", ( StreamWriter dw ) =>
				{
					WriteLoadCombinationText( dw, "BCRKLC", _crackLoadCombinations );
				} );
				_variableAgents.Add( "LBL_DEFLMOD", ( StreamWriter dw ) =>
				{
					WriteDeflectionLoadCombinations( dw );
				} );
				_variableAgents.Add( "BDEFLLC", ( StreamWriter dw ) =>
				{
					WriteLoadCombinationText( dw, "BDEFLLC", _deflectionLoadCombinations );
				} );
				// simple localized
				foreach( string name in new string[]
				{
					"TSYSTEM", "TSAR", "TSARN", "TSARD", "TMCS",
					"TOVSYS", "TOVSUP", "TOVMEM",
					"TPAR", "TPARDIA", "TPARCRK", "TPARCOV",
					"TCOMB", "TCOMBG", "TCOMBA", "TCOMBU", "TCOMBS",
					"TULS", "TULS2", "TOVPUN", "TOVPUN2", "TSLS",
					"TPERM", "TFREQ", "TRARE", "TCRK", "TCRKCHK", "TCRKCLC",
					"TDEFL", "TDEFLCHK",
					"TRR", "TRRULSONLY", "TRRULS", "TRRSLS",
					"TSH", "TTOP", "TBOT", "TMAJ", "TMIN", "TCUT",
					"ULS", "SLS", "U+S", "TADD", "TERR", "TDEC", "TINACT",
					"GRPH", "TBL", "TYPFONT",
					"NODAL", "SUPPORT", "DISPLACE", "TSLAB", "TDESI",
					"TACCI", "TEARQ", "TNONF", "TDEFLFCT", "TENVELOP", "ENVELOP"
				} )
				{
					// Each lambda captures its own loop variable, because foreach variables are
					// per iteration in C# 5 and later. So every agent writes its own tag.
					_variableAgents.Add( name, ( StreamWriter dw ) =>
					{
						WriteLocalizedTextDefine( dw, name );
					} );
				}
				// block localized
				foreach( string name in new string[]
				{
					"BSYSTEM", "BULSCOMB0", "BULSCOMB1", "BSLSCOMB1",
					"BCRKCOMB0", "BDEFLCOMB0", "BDEFLEXPL"
				} )
				{
					_variableAgents.Add( name, ( StreamWriter dw ) =>
					{
						WriteLocalizedTextBlockDefine( dw, name );
					} );
				}
			}
			catch( System.Exception )
			{
				return; // do ignore ;)
			}
		}

		/// <summary>
		///   Detect text not neccesary anymore and ignore these lines.
		/// </summary>
		/// <param name="line">Current line from text template as loaded.</param>
		/// <returns>Indicator if the line is obsolete or not.</returns>
		private bool SkipLine( string line )
		{
			if( string.IsNullOrWhiteSpace( _skipUntil ) )
			{
				return( false );
			}
			// Lines are dropped until one starts with the marker, ignoring leading blanks. The
			// marker line is kept and the skip mode ends there.
			if( !line.TrimStart().StartsWith( _skipUntil ) )
			{
				return( true );
			}
			_skipUntil = null;
			return( false );
		}

		/// <summary>
		///   Map ActionTypes To Dat-File-Keywords to identify types of load combinations safety
		///   states.
		/// </summary>
		/// <param name="actionTypeEnum">SafetyState encoded as respective revit indicator.</param>
		/// <returns>Typical keywords to be expected in case of SLS handling.</returns>
		public string GetKeyword( CombinationRule.ActionTypeEnum actionTypeEnum )
		{
			// Any action type other than rare or frequent, including Ultimate, maps to 'PERM'.
			switch( actionTypeEnum )
			{
			case CombinationRule.ActionTypeEnum.Rare:
				return "'RARE'";
			case CombinationRule.ActionTypeEnum.Frequent:
				return "'FREQ'";
			case CombinationRule.ActionTypeEnum.Permanent:
				return "'PERM'";
			default:
				return "'PERM'";
			}
		}

		/// <summary>
		///   Create the calculation .dat file from template.
		/// </summary>
		/// <returns>True if the file was created, false if there where errors.</returns>
		public bool CreateCalculationFile()
		{
			// UpdateCdb has to run first. It sets _gravityDirectionNegZ, which the SWDIRE agent
			// reads, and it stores the reinforcement parameters in the cdb.
			if( !UpdateCdb() )
			{
				return( false );
			}
			InitVariableAgents();

			FileInfo templateFile = new FileInfo( GetDatTemplateFilePath() );
			if( !templateFile.Exists )
			{
				MessageBox.warning( "WARNING_MISSING_TEMPLATE_DAT" );
				return( false );
			}

			if( !PrepareDatWorkerFile() )
			{
				return( false );
			}

			string targetFilePath = GetDatFilePath();
			using( DatFile dat = new DatFile( targetFilePath ) )
			{
				StreamWriter dw = dat.Writer;

				// write the leading blanks of the template line
				void TakeIndent( string current )
				{
					char[] indent = current.TakeUntil( c => c != ' ' ).ToArray();
					int count = indent.Length - 1;
					if( count > 0 )
					{
						dw.Write( indent, 0, count );
					}
				}

				// replace language dependent deflection bezeichnung and limit
				_nf = dat.NumberFormat;
				InitDeflectionLimitOutput();

				// load slab_template and replace
				StreamReader reader = null;
				// The brand mark is always the first line, above all template content.
				dw.WriteLine( AnalysisAndDesignVersionAgent.Instance.BrandMark );
				try
				{
					// Locking processes are only logged to help diagnose a failed open. They do
					// not stop the run.
					var lockingProcesses = FileSystem.ProcessInfo.WhoIsLocking( templateFile.FullName );
					var sbProcessInfo = new StringBuilder();
					sbProcessInfo.Append( "Create Dat-File for Slab Calculation: " );
					sbProcessInfo.Append( "Processes locking '" ).Append( templateFile.FullName ).Append( "':" ).AppendLine();
					if( lockingProcesses.Count > 0 )
					{
						lockingProcesses.ForEach( p =>
							sbProcessInfo.Append( "       " ).Append( p.ProcessName ).Append( ", Id= " ).Append( p.Id ).AppendLine()
						);
					}
					else
					{
						sbProcessInfo.AppendLine( "        No process locks!" );
					}
					Application.Instance.logMessage( sbProcessInfo.ToString() );

					reader = templateFile.OpenText();
					char[] delimiters = { ' ', '=' };
					while( !reader.EndOfStream )
					{
						string line = reader.ReadLine();
						if( SkipLine( line ) )
						{
							continue; // skip current lt line
						}

						bool handled = false;
						// The line is split into at most three parts on blanks and '='. So
						// "#DEFINE NAME = value" gives the keyword, the name and the rest.
						string[] input = line.Split( delimiters, 3, StringSplitOptions.RemoveEmptyEntries );
						if( input.Count() > 1 )
						{
							// Only the keyword is upper-cased. The lookup by name uses input[1] as
							// written, so template names must match the keys exactly.
							string keyword = input[ 0 ].ToUpper();
							if( keyword == "#DEFINE" )
							{
								if( _variableAgents.ContainsKey( input[ 1 ] ) )
								{
									TakeIndent( line );
									_variableAgents[ input[ 1 ] ].Invoke( dw );
									handled = true;
								}
							}
							else if( keyword == "!*!" )
							{
								// A "!*! X" label line is handled by the agent "LBL_X". That agent
								// writes its own label line instead of the template one.
								var key = "LBL_" + input[ 1 ];
								if( _variableAgents.ContainsKey( key ) )
								{
									_variableAgents[ key ].Invoke( dw );
									handled = true;
								}
							}
							else if( keyword.StartsWith( "STO#" ) )
							{
								// The "STO#" prefix is removed from the upper-cased keyword, so
								// storage keys must be upper case to match.
								var storageKey = keyword.Substring( 4 );
								if( _variableAgents.ContainsKey( storageKey ) )
								{
									TakeIndent( line );
									_variableAgents[ storageKey ].Invoke( dw );
									handled = true;
								}
							}
						}

						if( !handled )
						{
							// Lines with no agent, including #DEFINEs not in the dictionary, are
							// copied unchanged.
							dw.WriteLine( line );
						}
					}
				}
				catch( SecurityException errMsg )
				{
					string errorMessage = string.Format( "Exception: {0}\nSource: {1}\nTrace: {2}", errMsg.Message, errMsg.Source, errMsg.StackTrace );
					Application.Instance.logError( errorMessage );
					MessageBox.abort( string.Format( LocalResources.Instance.GetString( "WARNING_FILE_OPEN_SECURITY_VIOLATION" ), templateFile.Name ) );
					return( false );
				}
				catch( Exception errMsg )
				{
					string errorMessage = string.Format( "Exception: {0}\nSource: {1}\nTrace: {2}", errMsg.Message, errMsg.Source, errMsg.StackTrace );
					Application.Instance.logError( errorMessage );
					MessageBox.abort( string.Format( LocalResources.Instance.GetString( "WARNING_CANT_READ_FROM_SD_TEMPL_DAT" ), templateFile.Name ) );
					return( false );
				}
				finally
				{
					if( reader != null )
					{
						reader.Close();
					}
				}
			}
			return( true );
		}

		/// <summary>
		///   Update the contents of the input CDB with additional information to be visualized in calculation log.
		/// </summary>
		/// <returns>True if the cdb was updated, false if it could not be opened.</returns>
		private bool UpdateCdb()
		{
			if( _areas == null )
			{
				// read structural areas from revit
				_areas = ReadStructuralAreaInfos();
			}
			using( var cdb = new FileCdb() )
			{
				if( cdb.open( _cdbFullPath ) != CdbError.NO_ERROR )
				{
					MessageBox.abort( "MSG_OPEN_CDB_FAILED" );
					return( false );
				}
				List<AreaReinforcementParameters> reinforcementList = new List<AreaReinforcementParameters>();

				foreach( StructuralArea area in _areas )
				{
					AreaReinforcementParameters reinforcementParameter = new AreaReinforcementParameters();
					reinforcementParameter.SelectionType = AreaReinforcementParameters.SelectionTypeEnum.Area_id;
					reinforcementParameter.IdSelection = area.Id;
					// Layers must hold at least four entries. Index 0..3 stand for upper main,
					// upper secondary, lower secondary and lower main.
					reinforcementParameter.BoundaryOffsetUpperMain = _designItem.Layers[ 0 ].BoundaryOffset;
					reinforcementParameter.BoundaryOffsetUpperSecondary = _designItem.Layers[ 1 ].BoundaryOffset;
					reinforcementParameter.BoundaryOffsetLowerSecondary = _designItem.Layers[ 2 ].BoundaryOffset;
					reinforcementParameter.BoundaryOffsetLowerMain = _designItem.Layers[ 3 ].BoundaryOffset;
					reinforcementParameter.BarDiameterUpperMain = _designItem.Layers[ 0 ].BarDiameter;
					reinforcementParameter.BarDiameterUpperSecondary = _designItem.Layers[ 1 ].BarDiameter;
					reinforcementParameter.BarDiameterLowerSecondary = _designItem.Layers[ 2 ].BarDiameter;
					reinforcementParameter.BarDiameterLowerMain = _designItem.Layers[ 3 ].BarDiameter;
					reinforcementParameter.CrackWidthUpperMain = reinforcementParameter.CrackWidthUpperSecondary = _designItem.PermissibleCrackWidthTop;
					reinforcementParameter.CrackWidthLowerMain = reinforcementParameter.CrackWidthLowerSecondary = _designItem.PermissibleCrackWidthBottom;
					// The minimum reinforcement is always written as 0.0 for every layer.
					reinforcementParameter.MinimumReinforcementUpperMain = 0.0;
					reinforcementParameter.MinimumReinforcementUpperSecondary = 0.0;
					reinforcementParameter.MinimumReinforcementLowerSecondary = 0.0;
					reinforcementParameter.MinimumReinforcementLowerMain = 0.0;
					// The secondary boundary offset is raised to at least the main one on each
					// face. Example: upper main 0.05 and secondary 0.03 give a secondary of 0.05.
					reinforcementParameter.BoundaryOffsetUpperSecondary = Math.Max( reinforcementParameter.BoundaryOffsetUpperSecondary, reinforcementParameter.BoundaryOffsetUpperMain );
					reinforcementParameter.BoundaryOffsetLowerSecondary = Math.Max( reinforcementParameter.BoundaryOffsetLowerSecondary, reinforcementParameter.BoundaryOffsetLowerMain );
					reinforcementList.Add( reinforcementParameter );
				}
				SlabDesignHelper.UpdateReinforcementParameters( cdb.Index, reinforcementList );
				// vertical direction of gravity
				BrarerioSystem system = new BrarerioSystem( cdb );
				_gravityDirectionNegZ = system.GravityDirection.Z < 0.0;
			}
			return( true );
		}

		/// <summary>
		///   Read Structural Area infos from Revit.
		/// </summary>
		/// <returns>Structural Area Items from Input CDB</returns>
		private List<StructuralArea> ReadStructuralAreaInfos()
		{
			List<Floor> floors = RetrieveFloors();

			// !: mind that not all found Revit floors, which may be considered for analytical design,
			//    could be found within cdb - if this happens problems will occur later in further steps
			List<StructuralArea> areas = new List<StructuralArea>();
			try
			{
				using( var cdb = new FileCdb() )
				{
					if( cdb.open( _cdbFullPath ) != CdbError.NO_ERROR )
					{
						throw new Exception( "Unable to open source database " + _cdbFullPath );
					}
					using( var data = new AnalysisModel( cdb.Index ) )
					{
						// the structural areas are the main source for determination of areas to design.
						// Structural areas contain all information needed from analyis to design slabs.
						Dictionary<string, StructuralArea> uuid2Area = 
							data.Data.GetStructuralAreaInfos().ToDictionary( ar => ar.Guid );

						foreach( Floor floor in floors )
						{
							// since floor candidates are elements which may have assigned analytical model with same Guid, 
							// they also need to be a result of reading cdb to create designs.
							if( uuid2Area.ContainsKey( floor.UniqueId ) )
							{
								areas.Add( uuid2Area[ floor.UniqueId ] );
							}
						}
					}
					SetSystemType( cdb );
					SetLevelName( floors );
				}
			}
			catch( System.Exception errMsg )
			{
				string errorMessage = string.Format( "Exception: {0}\nSource: {1}\nTrace: {2}", errMsg.Message, errMsg.Source, errMsg.StackTrace );
				Debug.rvt_assert( false, errorMessage );
				Application.Instance.logError( errorMessage );
				// On any failure the list is emptied. If floors were found, the count check below
				// then shows the inconsistency warning.
				areas.Clear();
			}
			// inform user if there was missing data within cdb or structural areas of revit.
			if( areas.Count != floors.Count )
			{
				MessageBox.warning( "WARNING_INCONSITENT_DATA_IN_CDB" );
			}
			// every things done
			SetCharacteristicLen( areas );
			return( areas );
		}

		/// <summary>
		///   Retrive Floors from Design Object
		/// </summary>
		/// <returns>The floors of the design followers.</returns>
		private List<Floor> RetrieveFloors()
		{
			List<Floor> retval = new List<Floor>();
			foreach( DesignFollower follower in _designItem.Followers )
			{
				Element e = _doc.GetElement( follower.UniqueId );
				AnalyticalModel am = e as AnalyticalModel;
				// A follower counts only when it resolves to an analytical model whose associated
				// element is a Floor. Others are skipped after the assert.
				if( am != null )
				{
					Floor flr = _doc.GetElement( am.GetElementId() ) as Floor;
					if( flr != null )
					{
						retval.Add( flr );
					}
					else
					{
						Debug.rvt_assert( false, "Failure in determining stored element" );
					}
				}
				else
				{
					Debug.rvt_assert( false, "Unable to find analytical element by uuid in document" );
				}
			}
			return( retval );
		}

		/// <summary>
		///   Triggers if model is 3D.
		/// </summary>
		/// <param name="cdb">The Cdb from the model.</param>
		private void SetSystemType( FileCdb cdb )
		{
			BrarerioSystem system = new BrarerioSystem( cdb );
			switch( system.SystemType )
			{
			// Axisymmetric systems are also written as 3D.
			case BrarerioSystem.SystemTypeEnum.AxisSymmetric3D_A: // Axial-symmetrical
			case BrarerioSystem.SystemTypeEnum.AxisSymmetric3D_B:
			case BrarerioSystem.SystemTypeEnum.General3D: // Space system 3D, most 3D planar shell structures
				_is3DSystem = true;
				break;
			default:
				_is3DSystem = false;
				break;
			}
		}

		/// <summary>
		///   Set Level Name, in which the slab belongs.
		/// </summary>
		/// <param name="floors">List of floor on a specific level.</param>
		private void SetLevelName( IEnumerable<Floor> floors )
		{
			HashSet<int> levelIds = new HashSet<int>();
			foreach( Floor floor in floors )
			{
				if( floor.LevelId != ElementId.InvalidElementId )
				{
					levelIds.Add( floor.LevelId.IntegerValue );
				}
			}
			// With no valid level ids, _level keeps its earlier value, which starts as empty.
			if( levelIds.Count > 0 )
			{
				StringBuilder sb = new StringBuilder();
				foreach( int id in levelIds )
				{
					if( sb.Length > 0 )
					{
						sb.Append( ", " );
					}
					Level level = _doc.GetElement( new ElementId( id ) ) as Level;
					if( level != null )
					{
						sb.Append( level.Name );
					}
				}
				_level = sb.ToString();
			}
		}

		/// <summary>
		///   Create the number sequenze of items in a coma separated string.
		/// </summary>
		/// <param name="items">The items to be listed in output line.</param>
		/// <returns>The genrated string to pass in the input file as list of elements.</returns>
		private static string CreateNumberList( IEnumerable<int> items )
		{
			// An empty input gives an empty string, so the #DEFINE is written with no value.
			// Example: {3, 7} gives "3,7".
			if( items.Count() == 0 )
			{
				return( string.Empty );
			}
			StringBuilder listResult = new StringBuilder();
			listResult.Append( items.First() );
			foreach( int id in items.Skip( 1 ) )
			{
				listResult.Append( ',' ).Append( id );
			}
			return( listResult.ToString() );
		}
		#endregion


		#region fields_and_properties
		private readonly Document _doc;

		// all the options to consider in the design later
		private readonly SlabDesignEchoSet _outputSetting = null;
		private readonly SlabDesignItem _designItem = null;

		private List<StructuralArea> _areas = null;
		private bool _is3DSystem = false;
		private bool _gravityDirectionNegZ = false;

		// load combinations - a LC could exist as both ULS and SLS type (therefore 3 loadCombinations var still needed)
		private readonly IEnumerable<DesignCombination> _designLoadCombinations;
		private readonly IEnumerable<DesignCombination> _crackLoadCombinations;
		private readonly IEnumerable<DesignCombination> _deflectionLoadCombinations;

		private readonly string _cdbFullPath = string.Empty;
		private readonly string _datDirPath = string.Empty;
		private readonly string _cdbProjectFile = string.Empty;
		private string _level = string.Empty;
		private double _characteristicLen = 10.0; // default von 10m
		private const string DatTemplateFilename = "slab_design_template.dat";
		private const string DatWorkerFilename = "slab_design_calc.dat";
		private int _curNumberDesignLC = 200; // numbers less 200 are used by the revit exchange atm. see RevitToBrarerioWriter

		private NumberFormatInfo _nf = new CultureInfo( "de-DE", false ).NumberFormat; // Representation of, e.g. 10.00
		private readonly int _ilang;
		private string _deflUnit = string.Empty;
		private string _deflLimit = string.Empty;
		private Dictionary<string, VariableWriter> _variableAgents = new Dictionary<string, VariableWriter>();
		private string _skipUntil;

		private delegate void VariableWriter( StreamWriter dw );
		#endregion
	}
}
