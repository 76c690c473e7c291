using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BrareRio.DB;
using AlvoRix;

namespace BrareRio.Analysis.Import
{
	/// <summary>
	/// Reading of the finite elements (beams, design elements, quads) and of their
	/// reinforcement.
	/// </summary>
	public partial class SystemCdb
	{
		/// <summary>
		/// A record under a beam key: a beam (number &gt; 0) or one of its sections (first int 0).
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		private struct U_beamData
		{
			[FieldOffset(0)]
			public cs_beam beam;
			[FieldOffset(0)]
			public cs_beam_sct section;
		}

		/// <summary>
		/// Read the structural lines written in the cdb (key 31/line number)
		/// </summary>
		void readStructuralLines()
		{
			if (m_structuralLines.Count > 0)
				return;

			int kwh = (int)ElementCode.StrLine;
			int kwl = 0;
			CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			while (kwh == (int)ElementCode.StrLine)
			{
				CdbStructuralLine sln = createFromCdb<CdbStructuralLine>(m_cdb, kwh, kwl, CdbStructuralLine.newFromCdb);
				if (sln != null)
				{
					m_structuralLines[kwl] = sln;
					if (!m_guidSlnMapping.ContainsKey(sln.Guid))
						m_guidSlnMapping[sln.Guid] = new List<int>();
					m_guidSlnMapping[sln.Guid].Add(kwl);
				}

				CdbHelper.getNextKey(m_cdb, ref kwh, ref kwl);
			}
		}

		/// <summary>
		/// Read the beams (key 100/0)
		/// </summary>
		void readBeams(int kwh = (int)ElementCode.beam, int kwl = 0)
		{
			if (m_beams.Count > 0)
				return;
			m_beams = readLineElements(kwh, kwl);
		}

		/// <summary>
		/// Read the design elements (key 120/0)
		/// </summary>
		void readDslns(int kwh = (int)ElementCode.dslns, int kwl = 0)
		{
			if (m_dslns.Count > 0)
				return;
			m_dslns = readLineElements(kwh, kwl);
		}

		/// <summary>
		/// Each beam record is followed by its section records. The end nodes are looked up among
		/// the nodes read before, and the cross sections used are read too.
		/// </summary>
		private unsafe List<CdbBeam> readLineElements(int kwh, int kwl)
		{
			var elements = new List<CdbBeam>();
			var sections = new List<cs_beam_sct?>();
			CdbBeam beam = null;
			for (var dat = m_cdb.readData<U_beamData>(kwh, kwl); dat.HasValue; dat = m_cdb.readData<U_beamData>(kwh, kwl, CdbReadWriteMode.NextRecord))
			{
				var rec = dat.Value;
				if (rec.beam.m_nr > 0)
				{
					if (beam != null)
						beam.setSections(sections.ToArray());
					sections.Clear();
					beam = new CdbBeam();
					beam.setData(rec.beam);
					beam.setNode(CdbBeam.Location.Begining, nodeByNr(rec.beam.m_node[0]));
					beam.setNode(CdbBeam.Location.End, nodeByNr(rec.beam.m_node[1]));
					elements.Add(beam);
				}
				else if (beam != null)
				{
					sections.Add(rec.section);
					if (rec.section.m_nq > 0)
						initCrossSection(rec.section.m_nq);
				}
			}
			if (beam != null)
				beam.setSections(sections.ToArray());
			return elements;
		}

		/// <summary>
		/// Read the quads (key 200/0) and attach their corner nodes
		/// </summary>
		unsafe void readQuads(int kwh = (int)ElementCode.quad, int kwl = 0)
		{
			if (m_quads.Count > 0)
				return;
			for (var dat = m_cdb.readData<cs_quad>(kwh, kwl); dat.HasValue; dat = m_cdb.readData<cs_quad>(kwh, kwl, CdbReadWriteMode.NextRecord))
			{
				var rec = dat.Value;
				if (rec.m_nr <= 0)
					continue;
				var quad = new CdbQuad();
				quad.setData(rec);
				for (int i = 0; i < 4; i++)
				{
					CdbNode node = nodeByNr(rec.m_node[i]);
					if (node != null)
						quad.setNode(i, node);
				}
				m_quads.Add(quad);
			}
		}

		/// <summary>
		/// Read the quad properties (key 211/0): per node the quads that share a group
		/// </summary>
		unsafe void readQuadProperties(int kwh = (int)ElementCode.quad + 11, int kwl = 0)
		{
			if (m_quadProp.Count > 0)
				return;
			for (var dat = m_cdb.readData<CdbQuadProperties.UndefinedProp>(kwh, kwl); dat.HasValue; dat = m_cdb.readData<CdbQuadProperties.UndefinedProp>(kwh, kwl, CdbReadWriteMode.NextRecord))
			{
				var rec = dat.Value;
				var prop = new CdbQuadProperties(rec.ng, rec.nr);
				for (int i = 0; i < prop.MaxConnected && rec.elemSet[i] != 0; i++)
					prop.addRelated(rec.elemSet[i]);
				if (!m_quadProp.ContainsKey(rec.nr))
					m_quadProp[rec.nr] = new List<CdbQuadProperties>();
				m_quadProp[rec.nr].Add(prop);
			}
		}

		/// <summary>
		/// Read the beam reinforcement of a design case (key 106/dc)
		/// </summary>
		void initReinforcementBeams(int dc)
		{
			initReinforcementLines(m_beams, (int)ElementCode.beam + 6, dc, beamByNr);
		}

		/// <summary>
		/// Read the design element reinforcement of a design case (key 126/dc)
		/// </summary>
		void initReinforcementDslns(int dc)
		{
			initReinforcementLines(m_dslns, (int)ElementCode.dslns + 6, dc, dslnByNr);
		}

		/// <summary>
		/// The record numbered 0 is the case header and is skipped; records of unknown elements
		/// are dropped.
		/// </summary>
		private void initReinforcementLines(List<CdbBeam> elements, int kwh, int dc, Func<int, CdbBeam> byNr)
		{
			if (elements.Count < 1)
				return;
			for (var rfc = m_cdb.readData<cs_beam_rfc>(kwh, dc); rfc.HasValue; rfc = m_cdb.readData<cs_beam_rfc>(kwh, dc, CdbReadWriteMode.NextRecord))
			{
				if (rfc.Value.m_nr == 0)
					continue;
				CdbBeam beam = byNr(rfc.Value.m_nr);
				if (beam == null)
					continue;
				CdbBeamRFC beamRfc = new CdbBeamRFC(dc);
				beamRfc.setData(rfc.Value);
				beam.insertReinforcement(beamRfc);
			}
		}
	}
}
