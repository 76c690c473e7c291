/*
 * Wraps native finite-element objects (a cross-section, a cross-section writer and reader, a
 * material reader and a prestressing-system reader) in managed IDisposable classes. Each reader or
 * writer constructor gets a fixed-size raw block from std.new, builds the native object in that
 * block with Create and a database index, and keeps the result as a pointer. Disposal ends in
 * ReleaseNative, which frees the block through std.delete with the same byte count used when it
 * was allocated. The shown ReleaseNative methods null the pointer afterwards, so a repeated
 * Dispose finds null and does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using fea = elbenor.fea;

namespace BrareRio.Analysis.Data
{
	public partial class CrossSection : IDisposable
	{
		/// <summary>
		/// Native cross-section that data() hands out as a raw pointer; callers share it with this
		/// wrapper.
		/// </summary>
		protected unsafe fea.CrossSection *_data;
		CrossSectionPhysics _phy;
		CrossSectionBoundingBox _boundingBox;

		/// <summary>
		/// The accessors below return these list instances themselves, so a caller that edits a
		/// returned list changes what later callers see.
		/// </summary>
		List<CrossSectionBoundaryLoop> _loops;
		List<CrossSectionPolygonPoint> _points;
		List<CrossSectionPointReinforcement> _allPointReinforcements;
		List<CrossSectionPointReinforcement> _pointReinforcements;
		List<CrossSectionLineReinforcement> _lineReinforcements;
		/// <summary>
		/// The SCHW_* and EXPLZ members are aliases that reuse existing values; for example, SCHW_Q
		/// is 3, the same as ZNegYNeg.
		/// </summary>
		public enum ReferencePositionEnum
		{
			Undefined = 0,
			Center = 1,
			ShearCenter = 2,
			ZNegYNeg = 3,
			ZNegYPos = 4,
			ZNeg = 5,
			YNeg = 6,
			YPos = 7,
			Z0Y0 = 8,
			ZPosYNeg = 9,
			ZPosYPos = 10,
			ZPos = 11,
			PR = 12,
			PL = 13,
			PM = 14,
			Explicit = 15,
			SCHW_Q = ZNegYNeg,
			SCHW_M = ZNeg,
			SCHW_H = ZNegYPos,
			SCHW_L = YNeg,
			SCHW_S = Z0Y0,
			SCHW_R = YPos,
			SCHW_U = ZPosYNeg,
			SCHW_O = ZPos,
			SCHW_P = ZPosYPos,
			EXPLZ = Explicit
		}

		private void Destruct()
		{
			ReleaseNative();
		}

		public CrossSectionPhysics Physics
		{
			get { return _phy; }
		}

		public CrossSectionBoundingBox BoundingBox
		{
			get { return _boundingBox; }
		}

		public List<CrossSectionBoundaryLoop> GetBoundaries()
		{
			return _loops;
		}

		public List<CrossSectionPolygonPoint> GetOuterBoundaryPoints()
		{
			return _points;
		}

		public List<CrossSectionPointReinforcement> GetAllReinforcementPoints()
		{
			return _allPointReinforcements;
		}

		public List<CrossSectionPointReinforcement> GetPointReinforcements()
		{
			return _pointReinforcements;
		}

		public List<CrossSectionLineReinforcement> GetLineReinforcements()
		{
			return _lineReinforcements;
		}

		public unsafe fea.CrossSection *data()
		{
			return _data;
		}

		/// <summary>
		/// This method and the next build their lists with the same helper, passing false here and
		/// true there, and store the results in separate fields.
		/// </summary>
		unsafe void initAllCrossSectionPointReinforcementList(std.PointReinforcementVector *pointReinforcements)
		{
			_allPointReinforcements = InitializeCrossSectionPointReinforcementList(pointReinforcements, false);
		}

		unsafe void initCrossSectionPointReinforcementList(std.PointReinforcementVector *pointReinforcements)
		{
			_pointReinforcements = InitializeCrossSectionPointReinforcementList(pointReinforcements, true);
		}

		/// <summary>
		/// Both branches reach ReleaseNative; the disposing branch goes through Destruct.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destruct();
			}
			else
			{
				ReleaseNative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class CrossSectionWriter : IDisposable
	{
		private unsafe fea.CrossSectionWriter *_pData;
		/// <summary>
		/// The 128-byte block is the native writer's storage. If std.new returns null, Create is
		/// skipped and _pData stays null.
		/// </summary>
		public unsafe CrossSectionWriter(int cdb_index)
		{
			_pData = null;
			fea.CrossSectionWriter *pData;
			// The 128 here must equal the size passed to std.delete in ReleaseNative, or the block
			// is freed with a different size than it was allocated with.
			fea.CrossSectionWriter *ptr = (fea.CrossSectionWriter *) std.@new.Invoke(128uL);
			if (ptr != null)
			{
				pData = fea.CrossSectionWriter.Create(ptr, cdb_index);
			}
			else
			{
				pData = null;
			}
			_pData = pData;
		}

		private void Destruct()
		{
			ReleaseNative();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destruct();
			}
			else
			{
				ReleaseNative();
			}
		}

		/// <summary>
		/// Release tears down the native writer before its memory is freed. Doing it the other way
		/// round would run Release on freed memory. Clearing _pData makes a second call a no-op.
		/// </summary>
		private unsafe void ReleaseNative()
		{
			fea.CrossSectionWriter *pData = _pData;
			if (pData != null)
			{
				fea.CrossSectionWriter.Release(pData);
				std.delete.Invoke(pData, 128uL);
				_pData = null;
			}
		}

		/// <summary>
		/// Forwards section_id and the native writer pointer as they are; no check is made here.
		/// </summary>
		public unsafe void DeleteSectionCdb(int section_id)
		{
			fea.CrossSectionWriter.DeleteSectionCdb(_pData, section_id);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class CrossSectionReader : IDisposable
	{
		private unsafe fea.CrossSectionReader *_pData;
		public unsafe CrossSectionReader(int cdb_index)
		{
			_pData = null;
			fea.CrossSectionReader *pData;
			fea.CrossSectionReader *ptr = (fea.CrossSectionReader *) std.@new.Invoke(8uL);
			// If Create throws, constructed stays false and the finally block frees the raw 8-byte
			// block, since nothing else holds it yet. On success, ownership passes to _pData.
			bool constructed = false;
			try
			{
				if (ptr != null)
				{
					pData = fea.CrossSectionReader.Create(ptr, cdb_index);
				}
				else
				{
					pData = null;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					std.delete.Invoke(ptr, 8uL);
				}
			}
			_pData = pData;
		}

		private void Destruct()
		{
			ReleaseNative();
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destruct();
			}
			else
			{
				ReleaseNative();
			}
		}

		/// <summary>
		/// Calls Release first, then frees the 8 bytes allocated in the constructor, matching the
		/// writer's order.
		/// </summary>
		private unsafe void ReleaseNative()
		{
			fea.CrossSectionReader *pData = _pData;
			if (pData != null)
			{
				fea.CrossSectionReader.Release(pData);
				std.delete.Invoke(pData, 8uL);
				_pData = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class MaterialReader : IDisposable
	{
		private unsafe fea.MaterialReader *_pData;
		public unsafe MaterialReader(int cdb_index)
		{
			_pData = null;
			fea.MaterialReader *pData;
			// Follows the reader's pattern with a 4-byte block: if Create throws, the finally
			// below frees the block.
			fea.MaterialReader *ptr = (fea.MaterialReader *) std.@new.Invoke(4uL);
			bool constructed = false;
			try
			{
				if (ptr != null)
				{
					pData = fea.MaterialReader.Create(ptr, cdb_index);
				}
				else
				{
					pData = null;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					std.delete.Invoke(ptr, 4uL);
				}
			}
			_pData = pData;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseNative();
			}
			else
			{
				ReleaseNative();
			}
		}

		/// <summary>
		/// Unlike the cross-section writer and reader, this frees the 4-byte block without calling
		/// a native Release first.
		/// </summary>
		private unsafe void ReleaseNative()
		{
			fea.MaterialReader *pData = _pData;
			if (pData != null)
			{
				std.delete.Invoke(pData, 4uL);
				_pData = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class PrestressingSystemReader : IDisposable
	{
		private unsafe fea.PrestressingSystemDataReader *_pReader;
		public unsafe PrestressingSystemReader(int cdb_index)
		{
			_pReader = null;
			fea.PrestressingSystemDataReader *pReader;
			fea.PrestressingSystemDataReader *ptr = (fea.PrestressingSystemDataReader *) std.@new.Invoke(4uL);
			bool constructed = false;
			try
			{
				if (ptr != null)
				{
					pReader = fea.PrestressingSystemDataReader.Create(ptr, cdb_index);
				}
				else
				{
					pReader = null;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					std.delete.Invoke(ptr, 4uL);
				}
			}
			_pReader = pReader;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseNative();
			}
			else
			{
				ReleaseNative();
			}
		}

		private unsafe void ReleaseNative()
		{
			// Binding a ref to the field lets the later assignment clear _pReader itself. The
			// field is set to null even when it already held null.
			ref fea.PrestressingSystemDataReader *ptr = ref _pReader;
			fea.PrestressingSystemDataReader *pReader = ptr;
			if (pReader != null)
			{
				std.delete.Invoke(pReader, 4uL);
			}
			ptr = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
