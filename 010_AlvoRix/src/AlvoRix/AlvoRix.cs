/*
 * Declares internal enum types in the AlvoRix namespace, each with exactly one member that shares
 * its type's name and has an explicit int value; the file has no methods, fields or logic, only
 * named integer constants. Because every constant is its own type, two of them can be compared,
 * added or ORed only after each is cast to int. A variable of one type cannot take another's
 * member without a cast. Within a name prefix some values are single bits and others are small
 * consecutive integers, and the types themselves do not enforce how values combine. The region has
 * no using directives.
 */
#region Usings.

#endregion

namespace AlvoRix
{
    /// <summary>
    /// Of the SECT_ADD values, only 9 is neither below 5, -1, nor a power of two: 9 is 8 + 1, so 9
    /// &amp; 1 gives 1 once both are cast to int.
    /// </summary>
    internal enum SECT_ADD_HYD
    {
        /// <summary>
        /// Like every enum here, its underlying type is int and default(SECT_ADD_HYD) is 0, which
        /// matches no member of this type. Enum.IsDefined(typeof(SECT_ADD_HYD), 0) is therefore
        /// false, and a zero-initialised field of this type holds an unnamed value.
        /// </summary>
        SECT_ADD_HYD = 9,
    }

    internal enum SECT_ADD_MOD
    {
        SECT_ADD_MOD = 0,
    }

    /// <summary>
    /// As an int, -1 has every bit set in two's complement, so -1 &amp; x equals x for any int x;
    /// it is also the only negative SECT_ADD value.
    /// </summary>
    internal enum SECT_ADD_MODONLY
    {
        SECT_ADD_MODONLY = -1,
    }

    internal enum SECT_ADD_NEFF
    {
        SECT_ADD_NEFF = 512,
    }

    /// <summary>
    /// The value 3 equals SECT_ADD_VAL | SECT_ADD_TYP once both are cast to int, because 1 | 2 is
    /// 3.
    /// </summary>
    internal enum SECT_ADD_PLA
    {
        SECT_ADD_PLA = 3,
    }

    internal enum SECT_ADD_REFP
    {
        SECT_ADD_REFP = 8192,
    }

    /// <summary>
    /// RF_GROSS, RF_GAM and RF_Eff take bits 15, 16 and 17 (32768, 65536, 131072). ORed as ints
    /// they give 229376, and none of these bits is used by another SECT_ADD value.
    /// </summary>
    internal enum SECT_ADD_RF_Eff
    {
        SECT_ADD_RF_Eff = 131072,
    }

    internal enum SECT_ADD_RF_GAM
    {
        SECT_ADD_RF_GAM = 65536,
    }

    internal enum SECT_ADD_RF_GROSS
    {
        SECT_ADD_RF_GROSS = 32768,
    }

    internal enum SECT_ADD_SOL
    {
        SECT_ADD_SOL = 4,
    }

    internal enum SECT_ADD_TEMP
    {
        /// <summary>
        /// The larger SECT_ADD values use bits 8, 9, 11, 12 and 13 (256, 512, 2048, 4096, 8192); no
        /// member takes bit 10 (1024) or bit 14 (16384).
        /// </summary>
        SECT_ADD_TEMP = 2048,
    }

    internal enum SECT_ADD_TYP
    {
        SECT_ADD_TYP = 2,
    }

    internal enum SECT_ADD_USER
    {
        SECT_ADD_USER = 256,
    }

    internal enum SECT_ADD_VAL
    {
        SECT_ADD_VAL = 1,
    }

    internal enum SECT_ADD_VARI
    {
        SECT_ADD_VARI = 4096,
    }

    internal enum SECT_IBC_A
    {
        /// <summary>
        /// SECT_IBC_A through SECT_IBC_E hold the consecutive values 1 to 5, and A0 stands apart at
        /// 8; all six are below OFF's 30.
        /// </summary>
        SECT_IBC_A = 1,
    }

    internal enum SECT_IBC_A0
    {
        SECT_IBC_A0 = 8,
    }

    internal enum SECT_IBC_B
    {
        SECT_IBC_B = 2,
    }

    internal enum SECT_IBC_C
    {
        SECT_IBC_C = 3,
    }

    internal enum SECT_IBC_D
    {
        SECT_IBC_D = 4,
    }

    internal enum SECT_IBC_DEFAULT
    {
        /// <summary>
        /// DEFAULT 31 and OFF 30 are both under SECT_IBC_MULT's 32, so every non-negative SECT_IBC
        /// value up to 31 fits in five bits and leaves bit 5 clear, for example 31 &amp; 32 is 0.
        /// </summary>
        SECT_IBC_DEFAULT = 31,
    }

    internal enum SECT_IBC_E
    {
        SECT_IBC_E = 5,
    }

    internal enum SECT_IBC_MULT
    {
        SECT_IBC_MULT = 32,
    }

    internal enum SECT_IBC_NONE
    {
        SECT_IBC_NONE = 0,
    }

    internal enum SECT_IBC_OFF
    {
        SECT_IBC_OFF = 30,
    }

    internal enum SECT_IBC_UNCHANGED
    {
        /// <summary>
        /// -1 is the only negative SECT_IBC value, so a below-zero test singles it out among these
        /// constants.
        /// </summary>
        SECT_IBC_UNCHANGED = -1,
    }

    internal enum SECT_PLA_INFO_COMPRESSION
    {
        /// <summary>
        /// COMPRESSION 1 and NEFF 2 are separate bits that OR to 3, while SECT_PLA_INFO_MULT's
        /// 10000 is not a power of two; 10000 &amp; 3 is 0, so it shares no bit with them.
        /// </summary>
        SECT_PLA_INFO_COMPRESSION = 1,
    }

    internal enum SECT_PLA_INFO_MULT
    {
        SECT_PLA_INFO_MULT = 10000,
    }

    internal enum SECT_PLA_INFO_NEFF
    {
        SECT_PLA_INFO_NEFF = 2,
    }

    internal enum SECT_PLA_INFO_NONE
    {
        SECT_PLA_INFO_NONE = 0,
    }

    internal enum SECT_PLA_KIND_COMBINATION
    {
        SECT_PLA_KIND_COMBINATION = 2,
    }

    internal enum SECT_PLA_KIND_COMB_NONSYMM
    {
        SECT_PLA_KIND_COMB_NONSYMM = 3,
    }

    internal enum SECT_PLA_KIND_ELASTIC
    {
        /// <summary>
        /// Being 0, this is the one SECT_PLA_KIND member equal to its type's default; the four KIND
        /// constants run 0 to 3 without gaps.
        /// </summary>
        SECT_PLA_KIND_ELASTIC = 0,
    }

    internal enum SECT_PLA_KIND_SINGLE
    {
        SECT_PLA_KIND_SINGLE = 1,
    }

    internal enum SECT_PLA_VAL_CHARACTERISTIC
    {
        SECT_PLA_VAL_CHARACTERISTIC = 1,
    }

    internal enum SECT_PLA_VAL_DESIGN
    {
        SECT_PLA_VAL_DESIGN = 0,
    }

    internal enum SECT_PLA_VAL_MULT
    {
        /// <summary>
        /// DESIGN 0 and CHARACTERISTIC 1 both lie below 100, and 100 × 100 gives
        /// SECT_PLA_INFO_MULT's 10000.
        /// </summary>
        SECT_PLA_VAL_MULT = 100,
    }

    internal enum SECT_REC_BUNDLE
    {
        SECT_REC_BUNDLE = 128,
    }

    internal enum SECT_REC_CORNER
    {
        SECT_REC_CORNER = 8,
    }

    /// <summary>
    /// SECT_REC_FIXLAY and SECT_REC_REFPT both have the value 256, so once cast to int they cannot
    /// be told apart.
    /// </summary>
    internal enum SECT_REC_FIXLAY
    {
        SECT_REC_FIXLAY = 256,
    }

    internal enum SECT_REC_IBCOFF
    {
        SECT_REC_IBCOFF = 32768,
    }

    internal enum SECT_REC_PLATE
    {
        /// <summary>
        /// PLATE 0, RECT 1, TBEAM 2, TTBEAM 3, VPLAT 4, VHREC 5, VBREC 6 and VRECT 7 fill 0 to 7,
        /// the low three bits. SECT_REC_CORNER's 8 is the next bit up, so (8 | 5) &amp; 7 is 5.
        /// </summary>
        SECT_REC_PLATE = 0,
    }

    internal enum SECT_REC_RECT
    {
        SECT_REC_RECT = 1,
    }

    internal enum SECT_REC_REFPT
    {
        SECT_REC_REFPT = 256,
    }

    internal enum SECT_REC_RF_ASB
    {
        SECT_REC_RF_ASB = 4,
    }

    internal enum SECT_REC_RF_AST
    {
        SECT_REC_RF_AST = 3,
    }

    internal enum SECT_REC_RF_ASY
    {
        SECT_REC_RF_ASY = 2,
    }

    internal enum SECT_REC_RF_CU
    {
        /// <summary>
        /// RF_CU 0 to RF_ASB 4 run without gaps and reuse the shape values as ints, for example
        /// SECT_REC_RF_SYM and SECT_REC_RECT are both 1.
        /// </summary>
        SECT_REC_RF_CU = 0,
    }

    internal enum SECT_REC_RF_SYM
    {
        SECT_REC_RF_SYM = 1,
    }

    internal enum SECT_REC_RF_TRA
    {
        /// <summary>
        /// RF_TRA 64, BUNDLE 128, SCLOC 8192 and IBCOFF 32768 are single bits above 7, so ORing one
        /// onto a value from 0 to 7 keeps the low bits: 64 | 3 is 67, and 67 &amp; 7 is 3.
        /// </summary>
        SECT_REC_RF_TRA = 64,
    }

    internal enum SECT_REC_SCLOC
    {
        SECT_REC_SCLOC = 8192,
    }

    internal enum SECT_REC_TBEAM
    {
        SECT_REC_TBEAM = 2,
    }

    internal enum SECT_REC_TTBEAM
    {
        SECT_REC_TTBEAM = 3,
    }

    internal enum SECT_REC_VBREC
    {
        SECT_REC_VBREC = 6,
    }

    internal enum SECT_REC_VHREC
    {
        SECT_REC_VHREC = 5,
    }

    internal enum SECT_REC_VPLAT
    {
        SECT_REC_VPLAT = 4,
    }

    internal enum SECT_REC_VRECT
    {
        SECT_REC_VRECT = 7,
    }

    internal enum SLN_BEAM_CABLE
    {
        SLN_BEAM_CABLE = 3,
    }

    internal enum SLN_BEAM_CCOLUMN
    {
        SLN_BEAM_CCOLUMN = 4,
    }

    internal enum SLN_BEAM_CENTRIC
    {
        SLN_BEAM_CENTRIC = 0,
    }

    internal enum SLN_BEAM_COLUMN
    {
        SLN_BEAM_COLUMN = 5,
    }

    /// <summary>
    /// SLN_BEAM values run from -1 to 5 without gaps and then skip 6 to reach SECTION at 7.
    /// </summary>
    internal enum SLN_BEAM_NONE
    {
        SLN_BEAM_NONE = -1,
    }

    internal enum SLN_BEAM_REFERENCE
    {
        SLN_BEAM_REFERENCE = 1,
    }

    internal enum SLN_BEAM_SECTION
    {
        SLN_BEAM_SECTION = 7,
    }

    /// <summary>
    /// As ints, the 0 to 5 run lines up value for value with the USR_IVAL_IBTYP run, so
    /// SLN_BEAM_TRUSS and USR_IVAL_IBTYP_TRUSS are both 2. Because they are separate types, moving
    /// a value between them needs a cast through int.
    /// </summary>
    internal enum SLN_BEAM_TRUSS
    {
        SLN_BEAM_TRUSS = 2,
    }

    /// <summary>
    /// No SPRI_WL0 member has the value 0, so the default of each of these types is an unnamed
    /// value; LTYP runs 1 to 3 and MTYP runs 1 to 4.
    /// </summary>
    internal enum SPRI_WL0_LTYP_IHNG
    {
        SPRI_WL0_LTYP_IHNG = 2,
    }

    internal enum SPRI_WL0_LTYP_PMM
    {
        SPRI_WL0_LTYP_PMM = 3,
    }

    internal enum SPRI_WL0_LTYP_STD
    {
        SPRI_WL0_LTYP_STD = 1,
    }

    internal enum SPRI_WL0_MTYP_HYPE
    {
        SPRI_WL0_MTYP_HYPE = 3,
    }

    internal enum SPRI_WL0_MTYP_PISO
    {
        SPRI_WL0_MTYP_PISO = 2,
    }

    internal enum SPRI_WL0_MTYP_PKIN
    {
        SPRI_WL0_MTYP_PKIN = 4,
    }

    internal enum SPRI_WL0_MTYP_PLAS
    {
        SPRI_WL0_MTYP_PLAS = 1,
    }

    internal enum SPRI_WL_ID_CM
    {
        SPRI_WL_ID_CM = 3,
    }

    internal enum SPRI_WL_ID_CP
    {
        /// <summary>
        /// SPRI_WL_ID values form two runs, CP 1 to CM 3 and NX 11 to MB 17, and 4 to 10 are
        /// unassigned.
        /// </summary>
        SPRI_WL_ID_CP = 1,
    }

    internal enum SPRI_WL_ID_CQ
    {
        SPRI_WL_ID_CQ = 2,
    }

    internal enum SPRI_WL_ID_MB
    {
        SPRI_WL_ID_MB = 17,
    }

    internal enum SPRI_WL_ID_MT
    {
        SPRI_WL_ID_MT = 14,
    }

    internal enum SPRI_WL_ID_MY
    {
        SPRI_WL_ID_MY = 15,
    }

    internal enum SPRI_WL_ID_MZ
    {
        SPRI_WL_ID_MZ = 16,
    }

    internal enum SPRI_WL_ID_NX
    {
        SPRI_WL_ID_NX = 11,
    }

    internal enum SPRI_WL_ID_VY
    {
        SPRI_WL_ID_VY = 12,
    }

    internal enum SPRI_WL_ID_VZ
    {
        SPRI_WL_ID_VZ = 13,
    }

    internal enum SPRI_WL_NTYP_BILIN
    {
        SPRI_WL_NTYP_BILIN = 2,
    }

    internal enum SPRI_WL_NTYP_LIN
    {
        SPRI_WL_NTYP_LIN = 1,
    }

    internal enum SPRI_WL_NTYP_PLAS
    {
        SPRI_WL_NTYP_PLAS = 4,
    }

    internal enum SPRI_WL_NTYP_TRILIN
    {
        SPRI_WL_NTYP_TRILIN = 3,
    }

    internal enum SPRI_WL_NTYP_USER
    {
        /// <summary>
        /// SPRI_WL_NTYP runs 0 to 4 without gaps, and USER at 0 is its only member equal to its
        /// type's default.
        /// </summary>
        SPRI_WL_NTYP_USER = 0,
    }

    internal enum SPT_IDP_C2T
    {
        SPT_IDP_C2T = 2,
    }

    internal enum SPT_IDP_FEM
    {
        SPT_IDP_FEM = 32,
    }

    internal enum SPT_IDP_FIBRE
    {
        SPT_IDP_FIBRE = 128,
    }

    internal enum SPT_IDP_GENERATED
    {
        SPT_IDP_GENERATED = 64,
    }

    internal enum SPT_IDP_IN
    {
        /// <summary>
        /// The nine SPT_IDP members are the single bits 1 through 256 (bits 0 to 8) with no value
        /// shared, so their ints can be ORed and tested one by one; all nine together give 511.
        /// </summary>
        SPT_IDP_IN = 1,
    }

    internal enum SPT_IDP_NEFF_N
    {
        SPT_IDP_NEFF_N = 16,
    }

    internal enum SPT_IDP_NEFF_Y
    {
        SPT_IDP_NEFF_Y = 4,
    }

    internal enum SPT_IDP_NEFF_Z
    {
        SPT_IDP_NEFF_Z = 8,
    }

    internal enum SPT_IDP_NUMBER
    {
        SPT_IDP_NUMBER = 256,
    }

    internal enum STEEL_SHAPE_BLOCK_BEGIN
    {
        STEEL_SHAPE_BLOCK_BEGIN = 100,
    }

    internal enum TXT_IDS_CS_BIRTH
    {
        /// <summary>
        /// TXT_IDS values sit in two clusters, 0 and 1, and 90, 91, 99 and 100.
        /// </summary>
        TXT_IDS_CS_BIRTH = 99,
    }

    internal enum TXT_IDS_EXTERNAL_CDB
    {
        TXT_IDS_EXTERNAL_CDB = 91,
    }

    internal enum TXT_IDS_GENERATED_TEXT
    {
        TXT_IDS_GENERATED_TEXT = 0,
    }

    internal enum TXT_IDS_INTERNAL_CDB
    {
        TXT_IDS_INTERNAL_CDB = 90,
    }

    internal enum TXT_IDS_TEMPLATE
    {
        TXT_IDS_TEMPLATE = 100,
    }

    internal enum TXT_IDS_USER_TEXT
    {
        TXT_IDS_USER_TEXT = 1,
    }

    internal enum TYPE_BHR
    {
        /// <summary>
        /// A sign test splits the TYPE_ constants: INT -1, CHR -2, STR -3 and BHR -4 are negative,
        /// while STRUCT 0, FLOAT 1, DOUBLE 2 and GENERIC 3 are not.
        /// </summary>
        TYPE_BHR = -4,
    }

    internal enum TYPE_CHR
    {
        TYPE_CHR = -2,
    }

    internal enum TYPE_DOUBLE
    {
        TYPE_DOUBLE = 2,
    }

    internal enum TYPE_FLOAT
    {
        TYPE_FLOAT = 1,
    }

    internal enum TYPE_GENERIC
    {
        TYPE_GENERIC = 3,
    }

    internal enum TYPE_INT
    {
        TYPE_INT = -1,
    }

    internal enum TYPE_STR
    {
        TYPE_STR = -3,
    }

    internal enum TYPE_STRUCT
    {
        TYPE_STRUCT = 0,
    }

    internal enum USR_ITP_AG
    {
        /// <summary>
        /// USR_ITP values 100 (BEAM_X) to 116 (AG) are all taken, one member each. The run from 120
        /// to 128 is also complete, and 117 to 119 are unused.
        /// </summary>
        USR_ITP_AG = 116,
    }

    internal enum USR_ITP_AK
    {
        USR_ITP_AK = 101,
    }

    internal enum USR_ITP_AKTZ
    {
        USR_ITP_AKTZ = 112,
    }

    internal enum USR_ITP_AY
    {
        USR_ITP_AY = 102,
    }

    internal enum USR_ITP_AYZ
    {
        USR_ITP_AYZ = 107,
    }

    internal enum USR_ITP_AZ
    {
        USR_ITP_AZ = 103,
    }

    internal enum USR_ITP_B2TF
    {
        USR_ITP_B2TF = 114,
    }

    internal enum USR_ITP_B2TW
    {
        USR_ITP_B2TW = 115,
    }

    internal enum USR_ITP_BEAM_TYPE
    {
        USR_ITP_BEAM_TYPE = 4,
    }

    internal enum USR_ITP_BEAM_X
    {
        USR_ITP_BEAM_X = 100,
    }

    internal enum USR_ITP_BUCKLING
    {
        USR_ITP_BUCKLING = 10,
    }

    internal enum USR_ITP_CM
    {
        USR_ITP_CM = 105,
    }

    internal enum USR_ITP_CMS
    {
        USR_ITP_CMS = 106,
    }

    internal enum USR_ITP_DEFF
    {
        USR_ITP_DEFF = 113,
    }

    internal enum USR_ITP_FACE
    {
        USR_ITP_FACE = 7,
    }

    internal enum USR_ITP_FACE_CTRL
    {
        USR_ITP_FACE_CTRL = 213,
    }

    internal enum USR_ITP_FIRST_CONTROL
    {
        /// <summary>
        /// From 201 to 233 the USR_ITP values are sparse: only 201, 211 to 213, 216 to 222, 226,
        /// 227, 230, 231 and 233 are used.
        /// </summary>
        USR_ITP_FIRST_CONTROL = 201,
    }

    /// <summary>
    /// Taken as inclusive bounds, 293 to 356 covers 64 values. USR_ITP_FIRST_MAT at 357 follows
    /// USR_ITP_LAST_CS directly, 357 to 420 covers another 64, and no other USR_ITP member falls
    /// between 293 and 420.
    /// </summary>
    internal enum USR_ITP_FIRST_CS
    {
        USR_ITP_FIRST_CS = 293,
    }

    internal enum USR_ITP_FIRST_MAT
    {
        USR_ITP_FIRST_MAT = 357,
    }

    internal enum USR_ITP_FIXL
    {
        USR_ITP_FIXL = 212,
    }

    internal enum USR_ITP_GDIV
    {
        USR_ITP_GDIV = 227,
    }

    internal enum USR_ITP_HDIV
    {
        USR_ITP_HDIV = 221,
    }

    internal enum USR_ITP_HMIN
    {
        USR_ITP_HMIN = 220,
    }

    internal enum USR_ITP_HTOL
    {
        USR_ITP_HTOL = 222,
    }

    internal enum USR_ITP_HYMIN
    {
        USR_ITP_HYMIN = 110,
    }

    internal enum USR_ITP_HZMIN
    {
        USR_ITP_HZMIN = 111,
    }

    internal enum USR_ITP_IT
    {
        USR_ITP_IT = 104,
    }

    internal enum USR_ITP_LAST_CS
    {
        USR_ITP_LAST_CS = 356,
    }

    internal enum USR_ITP_LAST_MAT
    {
        USR_ITP_LAST_MAT = 420,
    }

    internal enum USR_ITP_LCTEMP
    {
        USR_ITP_LCTEMP = 233,
    }

    internal enum USR_ITP_LSIG
    {
        USR_ITP_LSIG = 81,
    }

    /// <summary>
    /// LTAU 80, LSIG 81 and POIS 82 form a run of three between the small USR_ITP values and the
    /// block that starts at 100.
    /// </summary>
    internal enum USR_ITP_LTAU
    {
        USR_ITP_LTAU = 80,
    }

    internal enum USR_ITP_MAX_COOR
    {
        USR_ITP_MAX_COOR = 230,
    }

    internal enum USR_ITP_MBPL
    {
        USR_ITP_MBPL = 127,
    }

    internal enum USR_ITP_MBR
    {
        USR_ITP_MBR = 3,
    }

    internal enum USR_ITP_MBW
    {
        USR_ITP_MBW = 2,
    }

    internal enum USR_ITP_MIN_COOR
    {
        USR_ITP_MIN_COOR = 231,
    }

    internal enum USR_ITP_MIN_RF
    {
        USR_ITP_MIN_RF = 211,
    }

    internal enum USR_ITP_MNR
    {
        USR_ITP_MNR = 1,
    }

    internal enum USR_ITP_MT2PL
    {
        USR_ITP_MT2PL = 128,
    }

    internal enum USR_ITP_MTPL
    {
        USR_ITP_MTPL = 124,
    }

    internal enum USR_ITP_MYPL
    {
        USR_ITP_MYPL = 125,
    }

    internal enum USR_ITP_MZPL
    {
        USR_ITP_MZPL = 126,
    }

    internal enum USR_ITP_NPL
    {
        USR_ITP_NPL = 121,
    }

    internal enum USR_ITP_NPLT
    {
        USR_ITP_NPLT = 120,
    }

    internal enum USR_ITP_NRQMASTER
    {
        USR_ITP_NRQMASTER = 6,
    }

    internal enum USR_ITP_PLAS
    {
        USR_ITP_PLAS = 226,
    }

    internal enum USR_ITP_POIS
    {
        USR_ITP_POIS = 82,
    }

    internal enum USR_ITP_SCL
    {
        USR_ITP_SCL = 14,
    }

    internal enum USR_ITP_SDIV
    {
        USR_ITP_SDIV = 217,
    }

    internal enum USR_ITP_SHEAR_CUT
    {
        USR_ITP_SHEAR_CUT = 219,
    }

    internal enum USR_ITP_SINT
    {
        USR_ITP_SINT = 218,
    }

    internal enum USR_ITP_STYP
    {
        USR_ITP_STYP = 216,
    }

    internal enum USR_ITP_SYMMETRY
    {
        USR_ITP_SYMMETRY = 11,
    }

    internal enum USR_ITP_TRANS
    {
        USR_ITP_TRANS = 13,
    }

    internal enum USR_ITP_UNIT_IN
    {
        USR_ITP_UNIT_IN = 8,
    }

    /// <summary>
    /// The small USR_ITP values are 0 to 4, 6 to 8, 10, 11, 13 and 14, and UNIT_OUT at 0 is the
    /// only USR_ITP member equal to its type's default.
    /// </summary>
    internal enum USR_ITP_UNIT_OUT
    {
        USR_ITP_UNIT_OUT = 0,
    }

    internal enum USR_ITP_VYPL
    {
        USR_ITP_VYPL = 122,
    }

    internal enum USR_ITP_VZPL
    {
        USR_ITP_VZPL = 123,
    }

    internal enum USR_ITP_YSC
    {
        USR_ITP_YSC = 108,
    }

    internal enum USR_ITP_ZSC
    {
        USR_ITP_ZSC = 109,
    }

    /// <summary>
    /// 999 lies far above the other USR_IVAL values, whose largest is USR_IVAL_PLAS_M0 at 256.
    /// </summary>
    internal enum USR_IVAL_BUCK_DEFAULT
    {
        USR_IVAL_BUCK_DEFAULT = 999,
    }

    internal enum USR_IVAL_FACE_DOWN
    {
        USR_IVAL_FACE_DOWN = 2,
    }

    internal enum USR_IVAL_FACE_HORIZONTAL_DEFAULT
    {
        USR_IVAL_FACE_HORIZONTAL_DEFAULT = 1,
    }

    internal enum USR_IVAL_FACE_HORIZONTAL_INVERSE
    {
        USR_IVAL_FACE_HORIZONTAL_INVERSE = 3,
    }

    internal enum USR_IVAL_FACE_UPPER
    {
        USR_IVAL_FACE_UPPER = 4,
    }

    internal enum USR_IVAL_IBTYP_CABLE
    {
        USR_IVAL_IBTYP_CABLE = 3,
    }

    internal enum USR_IVAL_IBTYP_CENTRIC_BEAM
    {
        USR_IVAL_IBTYP_CENTRIC_BEAM = 0,
    }

    internal enum USR_IVAL_IBTYP_CENTRIC_COLUMN
    {
        USR_IVAL_IBTYP_CENTRIC_COLUMN = 4,
    }

    internal enum USR_IVAL_IBTYP_ECCENTRIC_BEAM
    {
        USR_IVAL_IBTYP_ECCENTRIC_BEAM = 1,
    }

    internal enum USR_IVAL_IBTYP_ECCENTRIC_COLUMN
    {
        USR_IVAL_IBTYP_ECCENTRIC_COLUMN = 5,
    }

    internal enum USR_IVAL_IBTYP_PIPE
    {
        USR_IVAL_IBTYP_PIPE = 9,
    }

    internal enum USR_IVAL_IBTYP_TRUSS
    {
        USR_IVAL_IBTYP_TRUSS = 2,
    }

    internal enum USR_IVAL_PLAS_AREA
    {
        USR_IVAL_PLAS_AREA = 16,
    }

    internal enum USR_IVAL_PLAS_BUCK
    {
        USR_IVAL_PLAS_BUCK = 64,
    }

    internal enum USR_IVAL_PLAS_COMP
    {
        USR_IVAL_PLAS_COMP = 32,
    }

    internal enum USR_IVAL_PLAS_LINE
    {
        USR_IVAL_PLAS_LINE = 1,
    }

    internal enum USR_IVAL_PLAS_M0
    {
        USR_IVAL_PLAS_M0 = 256,
    }

    internal enum USR_IVAL_PLAS_NEFF
    {
        USR_IVAL_PLAS_NEFF = 128,
    }

    internal enum USR_IVAL_PLAS_NONL
    {
        USR_IVAL_PLAS_NONL = 2,
    }

    internal enum USR_IVAL_PLAS_TABLE
    {
        USR_IVAL_PLAS_TABLE = 0,
    }

    internal enum USR_IVAL_POIS_NO
    {
        USR_IVAL_POIS_NO = 0,
    }

    internal enum USR_IVAL_POIS_YES
    {
        USR_IVAL_POIS_YES = 1,
    }

    internal enum USR_IVAL_RFCS_ALL
    {
        USR_IVAL_RFCS_ALL = 3,
    }

    internal enum USR_IVAL_RFCS_DEFAULT
    {
        USR_IVAL_RFCS_DEFAULT = 1,
    }

    internal enum USR_IVAL_RFCS_EFECTIVE
    {
        USR_IVAL_RFCS_EFECTIVE = 4,
    }

    internal enum USR_IVAL_RFCS_NO
    {
        USR_IVAL_RFCS_NO = 0,
    }

    /// <summary>
    /// USR_IVAL_RFCS_WEIGHT and USR_IVAL_RFCS_ALL both hold 3, so an int comparison cannot separate
    /// them.
    /// </summary>
    internal enum USR_IVAL_RFCS_WEIGHT
    {
        USR_IVAL_RFCS_WEIGHT = 3,
    }

    internal enum USR_IVAL_RFCS_YES
    {
        USR_IVAL_RFCS_YES = 2,
    }

    /// <summary>
    /// Each USR_IVAL_SCL_CLASS_n has the value n from 1 to 4, and NO_C2T takes 0.
    /// </summary>
    internal enum USR_IVAL_SCL_CLASS_1
    {
        USR_IVAL_SCL_CLASS_1 = 1,
    }

    internal enum USR_IVAL_SCL_CLASS_2
    {
        USR_IVAL_SCL_CLASS_2 = 2,
    }

    internal enum USR_IVAL_SCL_CLASS_3
    {
        USR_IVAL_SCL_CLASS_3 = 3,
    }

    internal enum USR_IVAL_SCL_CLASS_4
    {
        USR_IVAL_SCL_CLASS_4 = 4,
    }

    internal enum USR_IVAL_SCL_NO_C2T
    {
        USR_IVAL_SCL_NO_C2T = 0,
    }

    internal enum USR_IVAL_SCUT_AXIS
    {
        USR_IVAL_SCUT_AXIS = 32,
    }

    internal enum USR_IVAL_SCUT_BOTH
    {
        USR_IVAL_SCUT_BOTH = 2,
    }

    internal enum USR_IVAL_SCUT_CORNER
    {
        USR_IVAL_SCUT_CORNER = 16,
    }

    internal enum USR_IVAL_SCUT_FORC
    {
        USR_IVAL_SCUT_FORC = 8,
    }

    /// <summary>
    /// SCUT MAIN 1, BOTH 2, FORC 8, CORNER 16 and AXIS 32 are single bits with 4 unused, and NO is
    /// 0; ORing all five gives 59.
    /// </summary>
    internal enum USR_IVAL_SCUT_MAIN
    {
        USR_IVAL_SCUT_MAIN = 1,
    }

    internal enum USR_IVAL_SCUT_NO
    {
        USR_IVAL_SCUT_NO = 0,
    }

    internal enum USR_IVAL_SC_CENTER
    {
        USR_IVAL_SC_CENTER = 2,
    }

    internal enum USR_IVAL_SC_VALUE
    {
        USR_IVAL_SC_VALUE = 1,
    }

    /// <summary>
    /// For each USR_IVAL_SDIV_n, the value v satisfies 1 &lt;&lt; v == n, for example SDIV_16 is 4
    /// and 1 &lt;&lt; 4 is 16; the rule does not carry over to SDIV_NO.
    /// </summary>
    internal enum USR_IVAL_SDIV_16
    {
        USR_IVAL_SDIV_16 = 4,
    }

    internal enum USR_IVAL_SDIV_2
    {
        USR_IVAL_SDIV_2 = 1,
    }

    internal enum USR_IVAL_SDIV_32
    {
        USR_IVAL_SDIV_32 = 5,
    }

    internal enum USR_IVAL_SDIV_4
    {
        USR_IVAL_SDIV_4 = 2,
    }

    internal enum USR_IVAL_SDIV_8
    {
        USR_IVAL_SDIV_8 = 3,
    }

    internal enum USR_IVAL_SDIV_NO
    {
        USR_IVAL_SDIV_NO = 0,
    }

    internal enum USR_IVAL_SECTVAL_CALCULATED
    {
        USR_IVAL_SECTVAL_CALCULATED = 0,
    }

    internal enum USR_IVAL_SECTVAL_SPECIAL
    {
        /// <summary>
        /// UNDFEFINED -1 and SPECIAL -2 are the negative SECTVAL codes, while CALCULATED 0, USER 1
        /// and USER_SPECIAL 2 are not, so a sign test separates the two sets.
        /// </summary>
        USR_IVAL_SECTVAL_SPECIAL = -2,
    }

    internal enum USR_IVAL_SECTVAL_UNDFEFINED
    {
        USR_IVAL_SECTVAL_UNDFEFINED = -1,
    }

    internal enum USR_IVAL_SECTVAL_USER
    {
        USR_IVAL_SECTVAL_USER = 1,
    }

    internal enum USR_IVAL_SECTVAL_USER_SPECIAL
    {
        USR_IVAL_SECTVAL_USER_SPECIAL = 2,
    }

    /// <summary>
    /// SINT runs 1 to 4 with no member at 0, so the default of each SINT type is unnamed.
    /// </summary>
    internal enum USR_IVAL_SINT_ELEM
    {
        USR_IVAL_SINT_ELEM = 1,
    }

    internal enum USR_IVAL_SINT_GAUSS
    {
        USR_IVAL_SINT_GAUSS = 4,
    }

    internal enum USR_IVAL_SINT_LOBATTO
    {
        USR_IVAL_SINT_LOBATTO = 3,
    }

    internal enum USR_IVAL_SINT_NODE
    {
        USR_IVAL_SINT_NODE = 2,
    }

    /// <summary>
    /// USR_IVAL_STYP runs 0 to 7 without gaps, then FEM at 11 and FEMX at 15; 8 to 10 and 12 to 14
    /// are unused.
    /// </summary>
    internal enum USR_IVAL_STYP_BEM
    {
        USR_IVAL_STYP_BEM = 4,
    }

    internal enum USR_IVAL_STYP_BEM_1
    {
        USR_IVAL_STYP_BEM_1 = 5,
    }

    internal enum USR_IVAL_STYP_BEM_2
    {
        USR_IVAL_STYP_BEM_2 = 6,
    }

    internal enum USR_IVAL_STYP_BEM_3
    {
        USR_IVAL_STYP_BEM_3 = 7,
    }

    internal enum USR_IVAL_STYP_FEM
    {
        USR_IVAL_STYP_FEM = 11,
    }

    internal enum USR_IVAL_STYP_FEMX
    {
        USR_IVAL_STYP_FEMX = 15,
    }

    internal enum USR_IVAL_STYP_FORC
    {
        USR_IVAL_STYP_FORC = 0,
    }

    internal enum USR_IVAL_STYP_FULL
    {
        USR_IVAL_STYP_FULL = 3,
    }

    internal enum USR_IVAL_STYP_IT_ONLY
    {
        USR_IVAL_STYP_IT_ONLY = 1,
    }

    internal enum USR_IVAL_STYP_TORSION
    {
        USR_IVAL_STYP_TORSION = 2,
    }

    internal enum USR_IVAL_SYMM_DEPEND_ON_VALUES
    {
        USR_IVAL_SYMM_DEPEND_ON_VALUES = 0,
    }

    internal enum USR_IVAL_SYMM_NO
    {
        /// <summary>
        /// SYMM_NO is 2, not 0, so YES 1 and NO 2 are both nonzero and a plain nonzero test on the
        /// int treats them alike; 0 belongs to DEPEND_ON_VALUES.
        /// </summary>
        USR_IVAL_SYMM_NO = 2,
    }

    internal enum USR_IVAL_SYMM_REFERENCE_1M
    {
        USR_IVAL_SYMM_REFERENCE_1M = -1,
    }

    internal enum USR_IVAL_SYMM_YES
    {
        USR_IVAL_SYMM_YES = 1,
    }

    /// <summary>
    /// TRANS IYZ 1, YS 2, ZS 4 and APPLY 8 are distinct bits that OR to 15, and USER at 0 adds
    /// none; for example 2 | 8 is 10, and 10 &amp; 4 is 0.
    /// </summary>
    internal enum USR_IVAL_TRANS_APPLY
    {
        USR_IVAL_TRANS_APPLY = 8,
    }

    internal enum USR_IVAL_TRANS_IYZ
    {
        USR_IVAL_TRANS_IYZ = 1,
    }

    internal enum USR_IVAL_TRANS_USER
    {
        USR_IVAL_TRANS_USER = 0,
    }

    internal enum USR_IVAL_TRANS_YS
    {
        USR_IVAL_TRANS_YS = 2,
    }

    internal enum USR_IVAL_TRANS_ZS
    {
        USR_IVAL_TRANS_ZS = 4,
    }

    internal enum USR_RVAL_BUCK_I
    {
        /// <summary>
        /// Both USR_RVAL_BUCK constants are negative, -1 and -2, while the USR_RVAL_PROG pair uses
        /// 0 and 1.
        /// </summary>
        USR_RVAL_BUCK_I = -1,
    }

    internal enum USR_RVAL_BUCK_SH
    {
        USR_RVAL_BUCK_SH = -2,
    }

    internal enum USR_RVAL_PROG_ABS_COOR
    {
        USR_RVAL_PROG_ABS_COOR = 0,
    }

    internal enum USR_RVAL_PROG_REF_COOR
    {
        USR_RVAL_PROG_REF_COOR = 1,
    }
}
