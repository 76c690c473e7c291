/*
 * Converts Revit structural elements into cross-section records written through a
 * CrossSectionWriter that is bound to one cdb index. The public CreateSection picks a path by the
 * exportable's type. Structural lines have their outer boundary profile-identified and become
 * circular, rectangular column, beam, T-beam, steel profile or polygonal sections. Design elements
 * become polygonal sections whose boundaries and reinforcements come straight from the geometry.
 * For steel profiles, dimensions parsed from the family's section parameters replace the
 * identifier's values. Failures are logged with the writer's messages and reported to
 * FailureHandler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.Analysis.Data;
using BrareRio.Analysis.Exportables;
using BrareRio.DBUtils;
using BrareRio.Revit.Supplements;
using BrareRio.Utils;

namespace BrareRio.Analysis {
	/// <summary>
	/// Owns one CrossSectionWriter for its whole lifetime, so callers should dispose it once they
	/// have finished creating or deleting sections.
	/// </summary>
	public class CdbSectionFactory : IDisposable {
		#region Public / Overrides

		/// <summary>
		/// Releases the writer; no other member can be used after this call.
		/// </summary>
		public void Dispose() {
			_factory.Dispose();
		}
		#endregion Public / Overrides
		#region private members
		private Autodesk.Revit.DB.Document _document;
		/// <summary>
		/// Handles profile identification, section creation and deletion, and collects the error
		/// messages read after a failed creation.
		/// </summary>
		private CrossSectionWriter _factory; 
		#endregion private members

		public CdbSectionFactory(Autodesk.Revit.DB.Document doc, int cdb_index) {
            _document = doc;
			_factory = new CrossSectionWriter(cdb_index) {
				OriginatingSystem = "FEAX"
			};
        }

		/// <summary>
		/// Holds the profile type name and dimensions read from the family. An empty name means the
		/// key was not recognized. A val1 of zero means no dimensions were parsed, and
		/// CreateSection then uses the identifier's values instead.
		/// </summary>
		class FamilyNameKeyInfo {
            public string name = string.Empty;
            public double val1 = 0;
            public double val2 = 0;
            public double val3 = 0;
            public double angle = 0;
            public bool bisected = false;
        }
        /// <summary>
        /// Maps section-table keys to profile type names, folding several variants into one type,
        /// e.g. "IPEa" and "IPEv" both become "IPE" and "IPN" becomes "I". Keys must match exactly,
        /// after "Column" and "Bisected" have been removed.
        /// </summary>
        private static readonly Dictionary<string, string> _family_name_key_map = new Dictionary<string, string>() {
            { "I", "I" },
            { "IPE", "IPE" },
            { "IPEa", "IPE" },
            { "IPEo", "IPE" },
            { "IPEv", "IPE" },
            { "IPN", "I" },
            { "HE-A", "HEA" },
            { "HE-B", "HEB" },
            { "HE-C", "HEB" },
            { "HE-AA", "HEAA" },
            { "HE-M", "HEM" },
            { "U", "U" },
            { "UPE", "UPE" },
            { "UPN", "U" },
            { "UAP", "UAP" },
            { "UAP-A", "UAP" },
            { "T", "T" },
        };

        /// <summary>
        /// Upper-cases the label, splits it on 'X', removes ASCII letters from each piece and
        /// parses what is left. For example, "RHS 100x50x5" gives the pieces "RHS 100", "50" and
        /// "5", which parse to 100, 50 and 5. Pieces that do not parse are skipped, so the list can
        /// be shorter than the number of pieces.
        /// </summary>
        private static List<double> StripDimensions(string section_name_key) {
            var strippedDims = new List<double>();

            var styles = NumberStyles.Any;
            var provider = CultureInfo.InvariantCulture;

            // A null label throws inside ToUpper; the catch then returns whatever has been
            // collected so far, here an empty list.
            try {
                string[] dimensionList = section_name_key.ToUpper().Split('X');
                for (int i = 0; i < dimensionList.Length; i++) {
                    string tObject = Regex.Replace(dimensionList[i], "[a-zA-Z]", string.Empty);
                    double dims;
                    bool success = double.TryParse(tObject, styles, provider, out dims);
                    if (success) {
                        strippedDims.Add(dims);
                    }
                }
            }
            catch (Exception) { }

            return strippedDims;
        }

        /// <summary>
        /// Reads the family's section-table key and the type's section name, and returns an empty
        /// record whenever either is missing or the key matches no known family. The key selects
        /// the profile name, and the section name supplies the dimensions.
        /// </summary>
        private static FamilyNameKeyInfo ReadFamilyNameKeyData(FamilyInstance fi) {
            var retval = new FamilyNameKeyInfo();

            if (fi == null || fi.Symbol == null)
                return retval;

            string section_name_key = string.Empty;
            // The key is a family parameter, not a type parameter, and "Column" is removed so that
            // column and beam families share the same keys.
            var secnamekey_param = fi.Symbol.Family?.get_Parameter(BuiltInParameter.SECTION_NAME_TABLE);
            if(secnamekey_param?.HasValue ?? false) {
                section_name_key = secnamekey_param.AsString()?.Replace("Column", string.Empty).Trim();
            }

            if (string.IsNullOrEmpty(section_name_key))
                return retval;

            string section_name = string.Empty;
            var secname_param = fi.Symbol.get_Parameter(BuiltInParameter.SECTION_NAME);
            if(secname_param?.HasValue ?? false) {
                section_name = secname_param.AsString()?.Trim();
            }

            // The "Bisected" prefix is removed before the lookup so bisected families resolve to
            // the same entry; the flag is kept separately.
            bool bisected = false;
            if (section_name_key.StartsWith("Bisected")) {
                bisected = true;
                section_name_key = section_name_key.Replace("Bisected", string.Empty).Trim();
            }

            // Mapped families take only the first dimension. The bisected flag is stored only when
            // a dimension was found, because without val1 the caller ignores this record.
            if (_family_name_key_map.ContainsKey(section_name_key)) {
                retval.name = _family_name_key_map[section_name_key];
                var dimsFromLabel = StripDimensions(section_name);

                if (dimsFromLabel.Count > 0) {
                    retval.val1 = dimsFromLabel[0];
                    retval.bisected = bisected;
                }
            }
            else if (section_name_key.StartsWith("Flat Bars")) {
                retval.name = "BARF";
                var dimsFromLabel = StripDimensions(section_name);
                if (dimsFromLabel.Count > 1) {
                    // The larger side always ends up in val1 and the thinner side in val3. For
                    // "100x10", the result is val1 100, val3 10 and angle 0. For "10x100", the
                    // result is val1 100, val3 10 and angle π/2. Equal sides fall into the rotated
                    // branch.
                    if (dimsFromLabel[1] < (dimsFromLabel[0] - 1e-6)) {
                        retval.val1 = dimsFromLabel[0];
                        retval.val3 = dimsFromLabel[1];
                        retval.angle = 0;
                    }
                    else {
                        retval.val1 = dimsFromLabel[1];
                        retval.val3 = dimsFromLabel[0];
                        retval.angle = System.Math.PI / 2;
                    }
                }
            }
            else if (section_name_key.StartsWith("Round Bars")) {
                retval.name = "BAR";
                var dimsFromLabel = StripDimensions(section_name);
                if (dimsFromLabel.Count > 0) {
                    retval.val1 = dimsFromLabel[0];
                }
            }
            else if (section_name_key.StartsWith("Square Bars")) {
                retval.name = "BARQ";
                var dimsFromLabel = StripDimensions(section_name);
                if (dimsFromLabel.Count > 0) {
                    retval.val1 = dimsFromLabel[0];
                }
            }
            else if (section_name_key.StartsWith("RHS")) {
                // Hollow sections default to "SHC", and the key containing "EN 10210" switches
                // them to "SH"; width, height and wall thickness come from the first three
                // dimensions.
                retval.name = "SHC";
                if (section_name_key.Contains("EN 10210")) {
                    retval.name = "SH";
                }
                var dimsFromLabel = StripDimensions(section_name);
                if (dimsFromLabel.Count > 2) {
                    retval.val1 = dimsFromLabel[0];
                    retval.val2 = dimsFromLabel[1];
                    retval.val3 = dimsFromLabel[2];
                }
            }
            else if (section_name_key.StartsWith("SHS")) {
                // A square hollow section repeats its first dimension as both width and height,
                // with the second dimension as the wall thickness.
                retval.name = "SHC";
                if (section_name_key.Contains("EN 10210")) {
                    retval.name = "SH";
                }
                var dimsFromLabel = StripDimensions(section_name);
                if (dimsFromLabel.Count > 1) {
                    retval.val1 = dimsFromLabel[0];
                    retval.val2 = dimsFromLabel[0];
                    retval.val3 = dimsFromLabel[1];
                }
            }
            else if (section_name_key.StartsWith("RO")) {
                // Circular hollow sections follow the same standard check ("COLD" or "WARM"), with
                // the diameter repeated in val1 and val2.
                retval.name = "COLD";
                if (section_name_key.Contains("EN 10210")) {
                    retval.name = "WARM";
                }
                var dimsFromLabel = StripDimensions(section_name);
                if (dimsFromLabel.Count > 1) {
                    retval.val1 = dimsFromLabel[0];
                    retval.val2 = dimsFromLabel[0];
                    retval.val3 = dimsFromLabel[1];
                }
            }
            else if (section_name_key.StartsWith("Equal L")) {
                // Equal angles repeat the leg length, while unequal angles below need three
                // dimensions.
                retval.name = "L";
                var dimsFromLabel = StripDimensions(section_name);
                if (dimsFromLabel.Count > 1) {
                    retval.val1 = dimsFromLabel[0];
                    retval.val2 = dimsFromLabel[0];
                    retval.val3 = dimsFromLabel[1];
                }
            }
            else if (section_name_key.StartsWith("Unequal L")) {
                retval.name = "L";
                var dimsFromLabel = StripDimensions(section_name);
                if (dimsFromLabel.Count > 2) {
                    retval.val1 = dimsFromLabel[0];
                    retval.val2 = dimsFromLabel[1];
                    retval.val3 = dimsFromLabel[2];
                }
            }

            // Keys that match no branch leave the name empty, so the caller falls back to the type
            // name as designation.
            return retval;
        }

		/// <summary>
		/// Maps the identifier's offsets onto a 3×3 grid of reference points within 5e-4. The row
		/// is chosen by Z (−h/2, 0, +h/2) and the column by Y (−w/2, 0, +w/2). For example, with
		/// height 0.4, width 0.2, OffsetZ −0.2 and OffsetY 0, the result is SCHW_M. If Z matches a
		/// row but Y matches none of its columns, the other rows are not tried and EXPLZ is
		/// returned.
		/// </summary>
		private CrossSection.ReferencePositionEnum DetermineReferencePosition(CrossSectionProfileIdentificationResult ir) {

			var height = ir.ExtendZ;
			var width = ir.ExtendY;
			var offsetY = ir.OffsetY;
			var offsetZ = ir.OffsetZ;
			var tolerance = 5e-4;

			//pos5
			if(offsetZ.isAlmostEqualTo(-0.5 * height, tolerance)) {
				if(offsetY.isAlmostEqualTo(-0.5 * width, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_Q;
				if(offsetY.isAlmostEqualTo(0.0, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_M;
				if(offsetY.isAlmostEqualTo(0.5 * width, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_H;
			}
			//pos 8
			else if(offsetZ.isAlmostEqualTo(0.0, tolerance)) {
				if(offsetY.isAlmostEqualTo(-0.5 * width, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_L;
				if(offsetY.isAlmostEqualTo(0.0, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_S;
				if(offsetY.isAlmostEqualTo(0.5 * width, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_R;
			}
			//pos 4
			else if(offsetZ.isAlmostEqualTo(0.5 * height, tolerance)) {
				if(offsetY.isAlmostEqualTo(-0.5 * width, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_U;
				if(offsetY.isAlmostEqualTo(0.0, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_O;
				if(offsetY.isAlmostEqualTo(0.5 * width, tolerance))
					return CrossSection.ReferencePositionEnum.SCHW_P;
			}
			return CrossSection.ReferencePositionEnum.EXPLZ;
		}

		/// <summary>
		/// StructuralLine is tested first. Any other exportable type creates nothing and returns
		/// false.
		/// </summary>
		public bool CreateSection(IExportableWithSection exp, int cdb_section_id, SectionGeometry geometry) {
            if (exp is StructuralLine) {
                return CreateSection(exp as StructuralLine, cdb_section_id, geometry);
            }
            if (exp is DesignElementExportable) {
                return CreateSection(exp as DesignElementExportable, cdb_section_id, geometry);
            }

            return false;
        }

		/// <summary>
		/// Checks come in a fixed order: a missing family instance returns quietly, a missing
		/// material only asserts, and missing geometry is reported against the element.
		/// </summary>
		private bool CreateSection(StructuralLine sln, int cdb_section_id, SectionGeometry geometry) {

			var fam_inst = sln.FamilyInstance; 
			if (fam_inst == null) {
                return false;
			}

			if (sln.BrarerioMaterialId == 0) {
				Debug.rvt_assert(false, "No material given for structural line");
				return false;
			}
			if (geometry == null || geometry.OuterBoundary == null) {
				FailureHandler.AddMessage(FailureHandler.FailureCode.ErrorInSectionCreation, fam_inst.Id);
				return false;
			}

            // Only an analytical model of the column class counts as a column. Everything else,
            // including no analytical model at all, is treated as a beam.
            CrossSectionPolygonal.ElementTypeEnum se = (fam_inst.GetAnalyticalModel() 
				is Autodesk.Revit.DB.Structure.AnalyticalModelColumn)
				? CrossSectionPolygonal.ElementTypeEnum.column
				: CrossSectionPolygonal.ElementTypeEnum.beam;

            var famNameKeyInfo = ReadFamilyNameKeyData(fam_inst);
            // The profile name parsed from the family is preferred as the identification hint,
            // with the type name as fallback.
            var bak_designation = string.IsNullOrEmpty(famNameKeyInfo.name) ? fam_inst.Symbol?.Name : famNameKeyInfo.name;
            
			var ir = _factory.ProfileIdentify(bak_designation, geometry.OuterBoundary);
			var mt = MaterialHelper.getMaterialType(sln.Material);
			var bSuccess = false;
			// For circles the identifier's Y extent is used as the diameter.
			if (ir.Identifier == "CIRC") {
                var cs_circ = new CrossSectionCircular {
                    IdMaterial = sln.BrarerioMaterialId,
                    IdReinforcementMaterial = sln.BrarerioReinforcementMaterialId,
					OuterDiameter = ir.ExtendY
				};
                bSuccess = _factory.CreateSectionCdb(cdb_section_id, cs_circ);
			} else if (ir.Identifier == "RECT") {
				if (se == CrossSectionPolygonal.ElementTypeEnum.column) {
                    var cs_rect = new CrossSectionRectangularColumn {
                        IdMaterial = sln.BrarerioMaterialId,
                        IdReinforcementMaterial = sln.BrarerioReinforcementMaterialId,
                        Height = ir.ExtendZ,
                        Width = ir.ExtendY,
                        BoundaryOffset = sln.ReinforcementBoundaryOffsetLower
                    };
                    bSuccess = _factory.CreateSectionCdb(cdb_section_id, cs_rect);
				}
				else {
					// A T-beam is built only when a plate is present and wider than the web;
					// otherwise the plain beam branch is used.
					if (geometry.TBeamPlateThickness > 0 && geometry.TBeamPlateWidth > ir.ExtendY) {
						var cs_rect = new CrossSectionRectangularTBeam {
                            IdMaterial = sln.BrarerioMaterialId,
                            IdReinforcementMaterial = sln.BrarerioReinforcementMaterialId,
							Height = ir.ExtendZ,
							Width = ir.ExtendY,
                            ReferencePosition = CrossSection.ReferencePositionEnum.SCHW_S,
							PlateThickness = geometry.TBeamPlateThickness,
							PlateWidth = geometry.TBeamPlateWidth,
                            BoundaryOffsetLower = sln.ReinforcementBoundaryOffsetLower,
						    BoundaryOffsetUpper = sln.ReinforcementBoundaryOffsetUpper
					    };
						// Flags an upstand when the web offset plus half the plate thickness
						// exceeds 0.1. For example, OffsetZ 0.05 with a plate of 0.2 gives 0.15,
						// so the beam is marked as an upstand.
						if (ir.OffsetZ + 0.5 * cs_rect.PlateThickness > 0.1) {
							cs_rect.UpstandBeam = true;
						}
						bSuccess = _factory.CreateSectionCdb(cdb_section_id, cs_rect);
					} else {
						var cs_rect = new CrossSectionRectangularBeam {
							IdMaterial = sln.BrarerioMaterialId,
                            IdReinforcementMaterial = sln.BrarerioReinforcementMaterialId,
							Height = ir.ExtendZ,
							Width = ir.ExtendY,
						    BoundaryOffsetLower = sln.ReinforcementBoundaryOffsetLower,
						    BoundaryOffsetUpper = sln.ReinforcementBoundaryOffsetUpper,
						    ReferencePosition = DetermineReferencePosition(ir)
					    };
						// Off-grid beams keep their actual centre through the explicit offsets.
						if(cs_rect.ReferencePosition == CrossSection.ReferencePositionEnum.EXPLZ) {
							cs_rect.ExplicitCenterY = ir.OffsetY;
							cs_rect.ExplicitCenterZ = ir.OffsetZ;
						}
                        bSuccess = _factory.CreateSectionCdb(cdb_section_id, cs_rect);
					}

				}
			} else {
				// Steel profile sections are used only for steel or aluminium with a non-empty
				// identifier and a result of at least Correct. Every other case falls through to
				// the general polygon.
				if ((mt == StructuralMaterialType.Steel || mt == StructuralMaterialType.Aluminum)
					&& ir.Identifier.Length > 0 && ir.Result >= CrossSectionProfileIdentificationResult.ResultType.Correct) {
                        var cs_prof = new CrossSectionSteelProfile {
                            IdMaterial = sln.BrarerioMaterialId,
                            ProfileType = ir.Identifier
                        };
                        // Parsed family dimensions take precedence over the identifier's values.
                        // Rotation and the bisected flag exist only in that case.
                        if (famNameKeyInfo.val1 > 0) {
                            cs_prof.Value1 = famNameKeyInfo.val1;
                            cs_prof.Value2 = famNameKeyInfo.val2;
                            cs_prof.Value3 = famNameKeyInfo.val3;
                            cs_prof.RotationAngle = famNameKeyInfo.angle;
                            cs_prof.Bisected = famNameKeyInfo.bisected;
                        } else {
                            cs_prof.Value1 = ir.Val1;
                            cs_prof.Value2 = ir.Val2;
                            cs_prof.Value3 = ir.Val3;
                        }
                        // When the profile's reference position is EXPLZ, the identifier offsets
                        // are copied as the explicit centre.
                        if (cs_prof.ReferencePosition == CrossSection.ReferencePositionEnum.EXPLZ) {
                            cs_prof.ExplicitCenterY = ir.OffsetY;
                            cs_prof.ExplicitCenterZ = ir.OffsetZ;
                        }
                        bSuccess = _factory.CreateSectionCdb(cdb_section_id, cs_prof);
				} else {
                    // The fallback polygon section keeps the real type name as its designation,
                    // not the mapped profile name.
                    var cs_poly = new CrossSectionPolygonal {
                        IdMaterial = sln.BrarerioMaterialId,
                        IdReinforcementMaterial = sln.BrarerioReinforcementMaterialId,
                        Designation = fam_inst.Symbol?.Name ?? string.Empty,
                        ElementType = se
                    };

                    var cs_boundary = new CrossSectionBoundaryLoop(geometry.OuterBoundary, CrossSectionBoundaryLoop.LoopType.outer);
                    // add reinf to comp section
                    if (sln.BrarerioReinforcementMaterialId > 0) {
                        if (se == CrossSectionPolygonal.ElementTypeEnum.column) {
                            // col reinf
                            var refinf_col = geometry.CreateDefaultColumnReinforcement(sln.BrarerioReinforcementMaterialId, 0.012, sln.ReinforcementBoundaryOffsetLower);
                            if (refinf_col.Item1 != null) {
                                cs_boundary.BoundaryReinforcement?.Add(refinf_col.Item1);
                            } else {
                                cs_poly.SetPointReinforcements(refinf_col.Item2);
                            }
                        } else {
                            // Default beam line reinforcement is added only when the section has
                            // no line reinforcement yet.
                            if (cs_poly.GetLineReinforcements().Count == 0) {
                                var refinf_beam = geometry.CreateDefaultBeamReinforcement(sln.BrarerioReinforcementMaterialId, 0.02, 0.01, sln.ReinforcementBoundaryOffsetUpper, sln.ReinforcementBoundaryOffsetLower);
                                cs_poly.SetLineReinforcements(refinf_beam);
                            }
                        }
                    }
                    // The loop is added after its peripheral reinforcement is attached, so that
                    // reinforcement goes into the section along with it.
                    cs_poly.AddBoundary(cs_boundary);
                    bSuccess = _factory.CreateSectionCdb(cdb_section_id, cs_poly);
				}
			}
            
           
            // Every writer message is logged. A message containing "12474" switches the reported
            // failure code, and one failure is recorded per element.
            if (!bSuccess) {
                var defaultDeserror = FailureHandler.FailureCode.ErrorInSectionCreation;

                var errMessages = _factory.GetErrorMessages();
				Application.Instance.logError(string.Format("Error in generating cdb section of Family Instance {0}",
					fam_inst.Symbol.Name
				));
                foreach (var msg in errMessages) {
                    if (msg.Contains("12474")) {
                        defaultDeserror = FailureHandler.FailureCode.FEASurfaceLoadProjectionAreaIsZero;
                    }
                    Application.Instance.logError(msg);

                }
                FailureHandler.AddMessage(defaultDeserror, fam_inst.Id);
				
				return false;
			}
			return true;
		}

		/// <summary>
		/// Design elements skip profile identification and always become polygons. The outer loop,
		/// any inner loops and reinforcements all come directly from the geometry.
		/// </summary>
		private bool CreateSection(DesignElementExportable de, int cdb_section_id, SectionGeometry geometry) {

			if (de.BrarerioMaterialId == 0) {
				Debug.rvt_assert(false, "No material given for structural line");
				return false;
			}

			// Create Boundary
			var poly_section = new CrossSectionPolygonal {
				IdMaterial = de.BrarerioMaterialId,
                IdReinforcementMaterial = de.BrarerioReinforcementMaterialId,
                Designation = de.GetSectionName()
			};
			var cs_boundary = new CrossSectionBoundaryLoop(geometry.OuterBoundary, CrossSectionBoundaryLoop.LoopType.outer);

			// Add reinforcement of de to poly
			if (de.BrarerioReinforcementMaterialId > 0) {
				// Geometry reinforcements are copied only when a reinforcement material is set.
				// Peripheral bars go onto the outer loop before it is added.
				if (geometry.PointReinforcements != null) {
					poly_section.SetPointReinforcements(geometry.PointReinforcements);
				}
				if (geometry.LineReinforcements != null) {
					foreach(var lref in geometry.LineReinforcements) {
						poly_section.AddLineReinforcement(lref);
					}
				}
				if (geometry.PeripheralReinforcements != null) {
					foreach (var pref in geometry.PeripheralReinforcements) {
						cs_boundary.BoundaryReinforcement.Add(pref);
					}
				}
            }
			// Add boundary with reinforcement to poly
			poly_section.AddBoundary(cs_boundary);

			// Add inner boundaries if present
			if (geometry.InnerBoundaries != null) {
				// Each inner boundary is added as a loop of type inner after the outer loop.
				foreach (var ib in geometry.InnerBoundaries) {
					CrossSectionBoundaryLoop innerb = new CrossSectionBoundaryLoop(ib, CrossSectionBoundaryLoop.LoopType.inner);
					poly_section.AddBoundary(innerb);
				}
			}

			// generate cdb
			if (!_factory.CreateSectionCdb(cdb_section_id, poly_section)) {
                var sb = new StringBuilder();
                sb.AppendFormat("Error generating section with id {0}: ", cdb_section_id);
                var errMessages = _factory.GetErrorMessages();
                foreach (var msg in errMessages) {
                    sb.Append(msg).AppendLine();
                }
                Application.Instance.logError(sb.ToString());
                FailureHandler.AddMessage(FailureHandler.FailureCode.ErrorInSectionCreation, ElementId.InvalidElementId);

                return false;
            }
            return true;
		}

		/// <summary>
		/// Deletion is passed straight to the writer, with no check of its result here.
		/// </summary>
		public void DeleteSectionCdb(int section_id) {
            _factory.DeleteSectionCdb(section_id);
        }

    }
}
