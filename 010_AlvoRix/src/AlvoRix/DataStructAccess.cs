using System;
using System.Linq;


namespace AlvoRix
{
	/// <summary>
	/// Field order and types must match cs_rec_pub exactly, since both describe the same record
	/// layout; reordering fields changes offsets.
	/// </summary>
	unsafe public struct cs_rec_int   // intern struct
	{
		public int m_id;
		public int m_kwh;
		public int m_kwl;
		/// <summary>
		/// Fixed two-int fields keep the struct blittable, so it can be copied straight from a raw
		/// record buffer without marshalling.
		/// </summary>
		public fixed int m_sel1[2];
		public fixed int m_sel2[2];
		public fixed int m_name[2];
		public int m_version;

		public int m_option;
		public int m_type;
	};

	unsafe public struct cs_rec_item  // Input description of aqua-records
	{
		public int m_id;             // ICARYP 
		public int m_nr;            // item-number
		public int m_index;         // sub-index
		public int m_typ;           // data-type (IAQTYP)
		public int m_offset;        // item offset in data field
		public fixed int m_name[2];   // Name of item in sel structure

		// structure description if m_typ = 98
		public int m_dim;           // dimension
		public int m_type;          // type 
		public int m_dim1;

		/// <summary>
		/// A value of -1 means the item has no array element begin.
		/// </summary>
		public int m_beg1;          // array element begin (-1) = none  
		public int m_dim2;
		public int m_beg2;          // array element begin (-1) = none 
		public int m_bits;
		/// <summary>
		/// Embedded by value, so its fields follow m_bits directly in memory and add to this
		/// record's size.
		/// </summary>
		public cs_rec_item_stru m_structur;
	};



	public struct cs_rec_item_stru  // structure description of an item
	{
		unsafe public fixed int m_name[2];   // Name of item in sel structure
		public int m_dim;           // dimension
		public int m_type;          // type 
		public int m_dim1;
	};


	unsafe public struct cs_rec_indx    // Document structure
	{
		public fixed int m_name[2];
		public int m_kwh;
		public int m_kwl;
		public fixed int m_sel1[2];
		public fixed int m_sel2[2];
	};

	unsafe public struct cs_rec_pub    // public interface
	{
		public int m_id;       ///< id
		public int m_kwh;       ///< table key
		public int m_kwl;       ///< table key
		public fixed int m_sel1[2];   ///< selection field 1
		public fixed int m_sel2[2];   ///< selection field 2
		public fixed int m_name[2];   ///< name (struct type name eg 'zallalin_ISetUp')
		public int m_version;  ///< ISUVER - version number of sel-structure

		public int m_option;   ///< usage option 
		public int m_type;     ///< data structure type (for user programs)
	};

	unsafe public struct cs_rec_desc   // Description of data structure in T50
	{
		public int m_id;
		public int m_lang;
		/// <summary>
		/// 64 ints of name text; resizing shifts the size of every record read into this struct.
		/// </summary>
		public fixed int m_name[64];
	};

	unsafe public struct cs_rec_dad   // Link to data address
	{
		public int m_id;
		public int m_kwh;
		public int m_kwl;
	};

	unsafe public struct cs_rec_vers   // Version information
	{
	  public int m_vers;
	};

	unsafe public struct cs_rec_defi   // DEFI definition table
	{
		public int m_id;   /// < id
		/// <summary>
		/// Name and value are each 65 ints wide; these widths fix the record size, so they cannot
		/// change without changing how records are read.
		/// </summary>
		public fixed int m_name[65];  /// < name to find DEFI
		public fixed int m_value[65]; /// < value
	};

	unsafe public struct cs_rec_mhd   // Logging information
	{
		public int m_id;           // ICAMHD=401 to display BERSAVE
		public int m_nkey;        // log key (offsetof)   
		public int m_nlen;        // data length  
		public int m_nmixflag;    // mix-flag  := 1   
		public int m_selector;    // reserved 
		/// <summary>
		/// Embedded by value; its three ints form the tail of the record.
		/// </summary>
		public cs_rec_mhd_mixi m_mixinfo; // mixinfo variable 
	};

	unsafe public struct cs_rec_mhd_mixi   // mixinfo part of logging information
	{
	   public int m_typ;         // typ of log entry  := ICAMIX
		public int m_keytyp;      // key type  
		public int m_mixfrom;     // from offset 
	};

	unsafe public struct cs_rec_mix  // Logging information
	{
		public int m_id;           // ICAMIX 
		public int m_nkey;        // log key (offsetof)  
		public int m_nlen;        // data length  
		public int m_nmixflag;    // mix-flag  := not used   
		public int m_selector;    // reserved 
		public cs_rec_mix_mixi m_mixinfo; // mixinfo variable 
	};


	unsafe public struct cs_rec_mix_mixi  // mixinfo part of logging information
	{
		public int m_typ;         // typ of log entry  := ICAMIX
		public int m_keytyp;      // key type  
		public int m_mixfrom;     // from offset 
	};


	unsafe public struct cs_quad_str_sg  // stresses
	{
		public float m_sigx;
		public float m_sigy;
		public float m_tau;
		public float m_sigz;
	};


	unsafe public struct cs_sar_cpi  // sarin ques record
	{
		public int m_id;            // ICACPI 
		public int m_it;            // IT
		public int m_iu0;         // IU0  
		public int m_iu1;         // IU1 
		public int m_iv0;         // IV0 
		public int m_iv1;         // IV1
	};

	unsafe public struct cs_quad_seq    // sequential stiffness
	{
		public int m_nr;         ///< seq nr
		public float m_x;          ///< length
	};

	unsafe public struct cs_quad_stp_htyp    // height-type
	{
		/// <summary>
		/// Only the values 1, 2 and 3 are described here.
		/// </summary>
		public int m_id;         // 1=HISO node 2=HBIM node 3=HQUA 
		public int m_idim;           // dim 
		public float m_maxval; // value 
	};

	unsafe public struct cs_quad_stp   // height-type
	{
		public int m_typ;           // slab type  
		public cs_quad_stp_htyp m_htyp;
	};

	unsafe public struct cs_sect_cpl  // section outline points
	{
		public int m_id;           // cpl_id = SRINCS 
		public int m_mno;        // material
		public int m_idp;        // pile id   
		public int m_tnr;        // Temp 

		/// <summary>
		/// m_yz holds 1022 floats, read as interleaved y,z pairs, so at most 511 outline points;
		/// point k is at m_yz[2*k] (y) and m_yz[2*k+1] (z). The record size depends on this fixed
		/// length, so changing it breaks reading stored records.
		/// </summary>
		public fixed float m_yz[1022];       // y z(2) points       
	}; // sect_cpl

	unsafe public struct cs_sect_apl  // section outline points
	{
		public int m_id;           // cpl_id = SRINCS 
		public int m_mno;        // material
		public int m_idp;        // pile id   
		public int m_tnr;        // Temp 

		/// <summary>
		/// Same 1022-float layout as cs_sect_cpl, giving up to 511 y,z pairs; both structs must
		/// keep identical sizes to be read by the same code.
		/// </summary>
		public fixed float m_yz[1022];       // y z(2) points       
	}; // sect_apl
}
