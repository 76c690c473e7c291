namespace BrareRio.Analysis {
  using Autodesk.Revit.DB;
  using Autodesk.Revit.DB.Analysis;
  using BrareRio.Analysis.Data;
  using System.Windows;
  
  /// <summary>
  /// The different <see cref="ResultsProvider"/> components
  /// </summary>
  public enum GlobalResultType
  {
    /// <summary>
    /// The mesh part
    /// </summary>
    Mesh,
    /// <summary>
    /// The lyoadcase part
    /// </summary>
    Loadcase,
    /// <summary>
    /// The designcase part
    /// </summary>
    Designcase
  }

  /// <summary>
  /// Category types.
  /// </summary>
  public enum CategoryType
  {
    /// <summary>
    /// Mesh.
    /// </summary>
    mesh,
    /// <summary>
    /// Beam.
    /// </summary>
    beam,
    /// <summary>
    /// Column.
    /// </summary>
    column,
    /// <summary>
    /// Support.
    /// </summary>
    support,
    /// <summary>
    /// Slab.
    /// </summary>
    slab,
    /// <summary>
    /// Wall.
    /// </summary>
    wall,
    /// <summary>
    /// Cutline.
    /// </summary>
    cutline,
    /// <summary>
    /// Reinforcement beam.
    /// </summary>
    reinforcement_beam,
    /// <summary>
    /// Reinforcement column.
    /// </summary>
    reinforcement_column,
    /// <summary>
    /// Reinforcement slab.
    /// </summary>
    reinforcement_slab,
    /// <summary>
    /// Reinforcement wall.
    /// </summary>
    reinforcement_wall,
    /// <summary>
    /// Reinforcement cutline.
    /// </summary>
    reinforcement_cutline
  }

  /// <summary>
  /// Result types.
  /// </summary>
  public enum ResultType
  {
    /// <summary>
    /// Nodal.
    /// </summary>
    Nodal,
    /// <summary>
    /// Resultant.
    /// </summary>
    Resultant,
    /// <summary>
    /// Distributed.
    /// </summary>
    Distributed,
    /// <summary>
    /// Averaged.
    /// </summary>
    Averaged
  }

  /// <summary>
  /// Display types.
  /// </summary>
  public enum DisplayType
  {
    /// <summary>
    /// Scalar.
    /// </summary>
    scalar,
    /// <summary>
    /// Vector.
    /// </summary>
    vector
  }

  /// <summary>
  /// Display values.
  /// </summary>
  public enum DisplayValue
  {
    /// <summary>
    /// Member N.
    /// </summary>
    member_N,
    /// <summary>
    /// Member VY.
    /// </summary>
    member_VY,
    /// <summary>
    /// Member VZ.
    /// </summary>
    member_VZ,
    /// <summary>
    /// Member MY.
    /// </summary>
    member_MY,
    /// <summary>
    /// Member MZ.
    /// </summary>
    member_MZ,
    /// <summary>
    /// Support PX.
    /// </summary>
    support_PX,
    /// <summary>
    /// Support PY.
    /// </summary>
    support_PY,
    /// <summary>
    /// Support PZ.
    /// </summary>
    support_PZ,
    /// <summary>
    /// Support MX.
    /// </summary>
    support_MX,
    /// <summary>
    /// Support MY.
    /// </summary>
    support_MY,
    /// <summary>
    /// Support MZ.
    /// </summary>
    support_MZ,
    /// <summary>
    /// Support P.
    /// </summary>
    support_P,
    /// <summary>
    /// Support M.
    /// </summary>
    support_M,
    /// <summary>
    /// Area NXX.
    /// </summary>
    area_NXX,
    /// <summary>
    /// Area NYY.
    /// </summary>
    area_NYY,
    /// <summary>
    /// Area NXY.
    /// </summary>
    area_NXY,
    /// <summary>
    /// Area MXX.
    /// </summary>
    area_MXX,
    /// <summary>
    /// Area MYY.
    /// </summary>
    area_MYY,
    /// <summary>
    /// Area MXY.
    /// </summary>
    area_MXY,
    /// <summary>
    /// Area VX.
    /// </summary>
    area_VX,
    /// <summary>
    /// Area VY.
    /// </summary>
    area_VY,
    /// <summary>
    /// Area N1.
    /// </summary>
    area_N1,
    /// <summary>
    /// Area N2.
    /// </summary>
    area_N2,
    /// <summary>
    /// Area M1.
    /// </summary>
    area_M1,
    /// <summary>
    /// Area m2.
    /// </summary>
    area_M2,
    /// <summary>
    /// Area mesh.
    /// </summary>
    area_MESH,
    /// <summary>
    /// Cutline NXI.
    /// </summary>
    cutline_NXI,
    /// <summary>
    /// Cutline NETA.
    /// </summary>
    cutline_NETA,
    /// <summary>
    /// Cutline NXIETA.
    /// </summary>
    cutline_NXIETA,
    /// <summary>
    /// Cutline MXI.
    /// </summary>
    cutline_MXI,
    /// <summary>
    /// Cutline META.
    /// </summary>
    cutline_META,
    /// <summary>
    /// Cutline MXIETA.
    /// </summary>
    cutline_MXIETA,
    /// <summary>
    /// Cutline VXI.
    /// </summary>
    cutline_VXI,
    /// <summary>
    /// Cutline VETA.
    /// </summary>
    cutline_VETA,
    /// <summary>
    /// Reinforcement beam upper longitudinal.
    /// </summary>
    reinforcement_beam_LongitudinalUpper,
    /// <summary>
    /// Reinforcement beam lower longitudinal.
    /// </summary>
    reinforcement_beam_LongitudinalLower,
    /// <summary>
    /// Reinforcement beam lateral longitudinal.
    /// </summary>
    reinforcement_beam_LongitudinalLateral,
    /// <summary>
    /// Reinforcement beam shear.
    /// </summary>
    reinforcement_beam_Shear,
    /// <summary>
    /// Reinforcement beam shear flange.
    /// </summary>
    reinforcement_beam_ShearFlange,
    /// <summary>
    /// Reinforcement column longitudinal.
    /// </summary>
    reinforcement_column_Longitudinal,
    /// <summary>
    /// Reinforcement column constructive.
    /// </summary>
    reinforcement_column_Constructive,
    /// <summary>
    /// Reinforcement column shear.
    /// </summary>
    reinforcement_column_Shear,
    /// <summary>
    /// Reinforcement area upper longitudinal.
    /// </summary>
    reinforcement_area_UpperLongitudinal,
    /// <summary>
    /// Reinforcement area upper transverse.
    /// </summary>
    reinforcement_area_UpperTransverse,
    /// <summary>
    /// Reinforcement area lower longitudinal.
    /// </summary>
    reinforcement_area_LowerLongitudinal,
    /// <summary>
    /// Reinforcement area lower transverse.
    /// </summary>
    reinforcement_area_LowerTransverse,
    /// <summary>
    /// Reinforcement area shear.
    /// </summary>
    reinforcement_area_Shear

  }

  /// <summary>
  /// Case Types.
  /// </summary>
  public enum CaseType
  {
    /// <summary>
    /// The loadcase.
    /// </summary>
    Loadcase,
    /// <summary>
    /// The designcase.
    /// </summary>
    Designcase
  }

  /// <summary>
  /// Source where the results are read from.
  /// </summary>
  public enum ResultSource
  {
    /// <summary>
    /// Analtyical model results set.
    /// </summary>
    Cdb,

    /// <summary>
    /// Results retrieved from result packages.
    /// </summary>
    ResultPackage
  }

  /// <summary>
  /// Display styles.
  /// </summary>
  public enum DisplayStyle
  {
    /// <summary>
    /// Diagram.
    /// </summary>
    Diagram,
    /// <summary>
    /// Colored surface.
    /// </summary>
    Colored_Surface,
    /// <summary>
    /// Vector.
    /// </summary>
    Vector
  }

  /// <summary>
  /// Scalebar types. Indicating the variable name and element type.
  /// </summary>
  public enum ScaleType
  {
    /// <summary>
    /// No scale.
    /// </summary>
    noScale,

    /// <summary>
    /// Beam normal force.
    /// </summary>
    beam_N,
    /// <summary>
    /// Beam shear in local Y axis.
    /// </summary>
    beam_VY,
    /// <summary>
    /// Beam shear in local Z axis.
    /// </summary>
    beam_VZ,
    /// <summary>
    /// Beam moment around local Y axis.
    /// </summary>
    beam_MY,
    /// <summary>
    /// Beam moment around local Z axis.
    /// </summary>
    beam_MZ,

    /// <summary>
    /// Column normal force.
    /// </summary>
    column_N,
    /// <summary>
    /// Column shear in local Y axis.
    /// </summary>
    column_VY,
    /// <summary>
    /// Column shear in local Z axis.
    /// </summary>
    column_VZ,
    /// <summary>
    /// Column moment around local Y axis.
    /// </summary>
    column_MY,
    /// <summary>
    /// Column moment around local Z axis.
    /// </summary>
    column_MZ,

    /// <summary>
    /// Support nodal shear.
    /// </summary>
    support_P_Nodal,
    /// <summary>
    /// Support nodal moment.
    /// </summary>
    support_M_Nodal,
    /// <summary>
    /// Support distributed shear.
    /// </summary>
    support_P_Distributed,
    /// <summary>
    /// Support distributed moment.
    /// </summary>
    support_M_Distributed,

    /// <summary>
    /// Slab normal forces.
    /// </summary>
    area_N,
    /// <summary>
    /// Slab moments.
    /// </summary>
    area_M,
    /// <summary>
    /// Slab shear.
    /// </summary>
    area_V,

    /// <summary>
    /// Longitudinal reinforcement for beams.
    /// </summary>
    reinforcement_beam_Longitudinal,
    /// <summary>
    /// Shear reinforcement for beams.
    /// </summary>
    reinforcement_beam_Shear,

    /// <summary>
    /// Longitudinal reinforcement for columns.
    /// </summary>
    reinforcement_column_Longitudinal,
    /// <summary>
    /// Shear reinforcement for columns.
    /// </summary>
    reinforcement_column_Shear,

    /// <summary>
    /// Total reinforcement for areas.
    /// </summary>
    reinforcement_area_Total,
    /// <summary>
    /// Shear reinforcement for areas.
    /// </summary>
    reinforcement_area_Shear,
  }

  /// <summary>
  /// Package of results for visualisation.
  /// </summary>
  public enum ResultPackageType
  {
    /// <summary>
    /// Mesh.
    /// </summary>
    Mesh,
    /// <summary>
    /// Static result.
    /// </summary>
    Static,
    /// <summary>
    /// Design results for reinforcement.
    /// </summary>
    Reinforcement,
    /// <summary>
    /// Unknown type.
    /// </summary>
    Unknown
  }
}
