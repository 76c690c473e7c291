/*
 * Exercises SystemCdb, which reads a structural model and its results from a CDB file. TestCdb
 * writes records into a temporary FileCdb under two-number keys, and Model builds a small frame
 * from them: nodes, a beam, a quad, load cases, forces, displacements and design results. Each
 * test reads the model with initSystem before calling initResults and getResults. Only then does
 * it query elements by number or GUID, and it removes the file at the end.
 */
using System;
using System.IO;
using System.Linq;
using AlvoRix;
using BrareRio.Analysis.Import;
using BrareRio.DB;
using BrareRio.Integration;
using Xunit;

namespace BrareRio.Tests.Import
{
    /// <summary>
    /// Writes CDB records through the CDB replacement (FileCdb) the way the analysis writes them.
    /// </summary>
    internal static unsafe class TestCdb
    {
        public static FileCdb Create()
        {
            // A fresh GUID in the file name gives each test its own file, so tests running in
            // parallel never share records.
            string path = Path.Combine(Path.GetTempPath(), "import_" + Guid.NewGuid().ToString("N") + ".cdb");
            var cdb = new FileCdb();
            Assert.Equal(CdbError.NONE, cdb.open(path));
            return cdb;
        }

        public static void Put<T>(ICdb cdb, int kwh, int kwl, params T[] records) where T : unmanaged
        {
            // The first record is written with kNew and the rest with kNext, so Put replaces
            // whatever the key held while Append adds to it. Tests rely on this to rewrite a key
            // written by Model.
            var mode = CdbReadWriteMode.kNew;
            foreach (T record in records)
            {
                // The copy is needed because the address of a foreach variable cannot be taken.
                T r = record;
                // The record goes out as its raw bytes, sizeof(T) long, which is why T must be
                // unmanaged.
                Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, &r, (ulong)sizeof(T), mode));
                mode = CdbReadWriteMode.kNext;
            }
        }

        /// <summary>Appends one record to the key.</summary>
        public static void Append<T>(ICdb cdb, int kwh, int kwl, T record) where T : unmanaged
        {
            Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, &record, (ulong)sizeof(T), CdbReadWriteMode.kNext));
        }

        /// <summary>UTF-16 text, zero-terminated, into an int buffer.</summary>
        public static void Text(int* field, string text)
        {
            // The int buffer is treated as chars, two per int, and the field must have room for
            // the text plus the terminator.
            char* c = (char*)field;
            for (int i = 0; i < text.Length; i++)
                c[i] = text[i];
            c[text.Length] = '\0';
        }

        /// <summary>Text packed four characters to an int.</summary>
        public static void Pack(int* field, string text)
        {
            // Only the low byte of each character is kept, lowest byte first within its int. The
            // bits are ORed in, so the field must start zeroed, as it is in a newly created
            // record.
            for (int i = 0; i < text.Length; i++)
                field[i / 4] |= (text[i] & 0xFF) << (8 * (i % 4));
        }

        public static cs_node Node(int nr, float x, float y, float z)
        {
            var n = new cs_node { m_nr = nr };
            n.m_xyz[0] = x; n.m_xyz[1] = y; n.m_xyz[2] = z;
            return n;
        }

        public static cs_lc LoadCase(int type, string title)
        {
            var lc = new cs_lc { m_typ = type };
            Text(lc.m_rtex, title);
            return lc;
        }

        /// <summary>
        /// Nodes 1..4 of a 2 x 3 rectangle, beam 1 (line 7) from node 1 to 2 with cross section 5,
        /// quad 1 on all four nodes in region 2, load case 1 with results, superposition case 2,
        /// beam and quad design case 1.
        /// </summary>
        public static FileCdb Model()
        {
            var cdb = Create();
            var sys = new cs_syst { m_ngrp = 1000, m_grav = 1 };
            Text(sys.m_txt, "Frame");
            Put(cdb, 10, 0, sys);
            // The four nodes form a 2 × 3 rectangle, which gives the quad an area of 6.
            Put(cdb, 20, 0, Node(1, 0, 0, 0), Node(2, 2, 0, 0), Node(3, 2, 3, 0), Node(4, 0, 3, 0));

            var beam = new cs_beam { m_nr = 1, m_nref = 7 };
            beam.m_node[0] = 1; beam.m_node[1] = 2;
            Put(cdb, 100, 0, beam);
            var sct = new cs_beam_sct { m_id = 0, m_nq = 5, m_x = 0 };
            // the section record follows its beam in the same key
            Append(cdb, 100, 0, sct);
            // These are reinforcement records for cross section 5: layer 0 twice (2 and 1, read
            // back summed as 3) and layer 3 once (4).
            Put(cdb, 9, 5, new cs_sect_rein { m_id = 20, m_lay = 0, m_as = 2 }, new cs_sect_rein { m_id = 20, m_lay = 0, m_as = 1 },
                new cs_sect_rein { m_id = 20, m_lay = 3, m_as = 4 });

            // Region 2 of the summary is stored as 2 × 8192 in m_nra.
            var quad = new cs_quad { m_nr = 1, m_nra = 2 * 8192 };
            for (int i = 0; i < 4; i++) quad.m_node[i] = i + 1;
            // m_thick is a fixed buffer, so the address of its first element is used to fill all
            // five thicknesses.
            float* t = &quad.m_thick.FixedElementField;
            for (int i = 0; i < 5; i++) t[i] = 0.2f;
            Put(cdb, 200, 0, quad);

            var lc1 = LoadCase((int)CdbLoadCase.LoadCaseType.Standard, "Dead load");
            Text(lc1.m_atxt, "G");
            Put(cdb, 12, 1, lc1);
            // The superposition case gets no results, and initResults drops it by default.
            Put(cdb, 12, 2, LoadCase((int)CdbLoadCase.LoadCaseType.Superposition, "Sup"));

            Put(cdb, 24, 1, new cs_n_disp { m_nr = 3, m_uz = -0.004f });
            // Beam 1's moment is 10 at x = 0 and −5 at x = 2, its end node.
            Put(cdb, 102, 1, new cs_beam_for { m_nr = 1, m_x = 0, m_my = 10 }, new cs_beam_for { m_nr = 1, m_x = 2, m_my = -5 });
            // Each quad node n gets mxx = n, so node 3 reads back 3.
            Put(cdb, 211, 1, Enumerable.Range(1, 4).Select(n => new cs_quad_nfo { m_nr = n, m_mxx = n }).ToArray());

            // A record numbered 0 carries the design case title ahead of the beam's design values
            // under the same key.
            var rf0 = new cs_beam_rf0 { m_nr = 0 };
            Text(rf0.m_text, "ULS");
            Put(cdb, 106, 1, rf0);
            var rfc = new cs_beam_rfc { m_nr = 1, m_x = 0, m_aso = 1.5f };
            Append(cdb, 106, 1, rfc);

            var ric = new cs_quad_ric { m_nr = 0 };
            Text(ric.m_text, "SLS");
            Put(cdb, 260, 1, ric);
            // Record 0 holds 9, which readMaximunReinforcementQuad returns. Each of the four nodes
            // then has Aso 2 and Asu −1, and the negative area reads as none.
            Put(cdb, 261, 1, new[] { new cs_quad_rfc { m_nr = 0, m_aso = 9 } }
                .Concat(Enumerable.Range(1, 4).Select(n => new cs_quad_rfc { m_nr = n, m_aso = 2, m_asu = -1 })).ToArray());
            return cdb;
        }
    }

    public unsafe class ImportModelTests
    {
        [Fact]
        public void ModelAndResultsWrittenToTheCdbAreReadByTheImportModel()
        {
            using (var cdb = TestCdb.Model())
            {
                var sys = new SystemCdb(cdb);
                sys.initSystem(SystemCdb.ModelItems.AllStructuralModel);
                Assert.Equal("Frame", sys.systemName());
                Assert.True(sys.initResults());
                Assert.True(sys.getResults(SystemCdb.CdbResults.DesignResults));

                Assert.Equal(new double[] { 2, 3, 0 }, sys.nodeByNr(3).xyz());
                CdbBeam beam = sys.beamByNr(1);
                Assert.Equal(2, beam.node(CdbBeam.Location.End).Id);
                // quadByInr takes 0 for the only quad, whereas beamByNr takes the beam's number 1.
                CdbQuad quad = sys.quadByInr(0);
                Assert.Equal(6.0, quad.quadArea(), 6);
                Assert.Equal(4, quad.node(3).Id);

                // the superposition case is left out by default
                Assert.Equal(new[] { 1 }, sys.loadCaseIds());
                Assert.Equal("Dead load", sys.loadCase(1).Name);
                Assert.Equal("G", sys.loadCase(1).actionName());
                Assert.Equal(-0.004, sys.nodeByNr(3).getDisplacements(1).UZ, 6);
                Assert.Equal(-5.0, beam.forces(1, CdbBeam.Location.End).MY, 6);
                // Node 3's mxx was written as 3 in load case 1.
                Assert.Equal(3.0, sys.getQuadForces(3, 1).Mxx, 6);
                Assert.Single(quad.forces(1, 3));

                Assert.Contains((1, "ULS"), sys.readDesignCases()[SystemCdb.ElementCode.beam]);
                CdbBeamRFC rfc = beam.reinforcement(1, CdbBeam.Location.Begining);
                Assert.Equal(1.5, rfc.Aso, 6);
                // the layer areas come from the beam's cross section
                Assert.Equal(3.0, rfc.getAsl_req(0), 6);
                Assert.Equal(4.0, rfc.getAsl_req(3), 6);

                // Bilinear over the 2 × 3 quad with 2 at every node gives 6 × 2 = 12, and the
                // negative Asu gives 0.
                Assert.Equal(12.0, quad.reinforcementVolumne(1).Aso, 6);
                Assert.Equal(0.0, quad.reinforcementVolumne(1).Asu, 6);
                // The maximum comes from record 0, not from the nodes.
                Assert.Equal(9.0, sys.readMaximunReinforcementQuad(1).Aso, 6);
                cdb.remove();
            }
        }

        [Fact]
        public void StructuralPointsLinesAndRegionsAreFoundByGuidWithTheirElements()
        {
            using (var cdb = TestCdb.Model())
            {
                var pt = new cs_gpt { m_id = 0 };
                pt.m_xyz[0] = 1; pt.m_xyz[1] = 2; pt.m_xyz[2] = 3;
                // The structural point's records share one key: geometry first, then its GUID,
                // footing reinforcement and footing definition appended after it.
                TestCdb.Put(cdb, 30, 1, pt);
                var ptGuid = new cs_spt_guid { m_id = 999 };
                // GUIDs are stored with Pack, one byte per character, and looked up by the same
                // text.
                TestCdb.Pack(ptGuid.m_idbim, "P-1");
                TestCdb.Append(cdb, 30, 1, ptGuid);
                var frr = new cs_gpt_frr { m_id = 1005, m_type = (int)CdbSptFootRfc.FootingReinforcementType.LowerXdir, m_n_as = 3 };
                float* a = &frr.m_as.FixedElementField;
                a[0] = 1; a[1] = 2; a[2] = 3;
                TestCdb.Append(cdb, 30, 1, frr);
                TestCdb.Append(cdb, 30, 1, new cs_gpt_foo { m_id = 5, m_bx = 1.5f });

                TestCdb.Put(cdb, 31, 7, new cs_gln { m_id = 0 });
                var slnBeam = new cs_sln_beam { m_id = 101 };
                slnBeam.m_nq[0] = 5;
                TestCdb.Append(cdb, 31, 7, slnBeam);
                var lnGuid = new cs_sln_guid { m_id = 999 };
                TestCdb.Pack(lnGuid.m_idbim, "L-7");
                TestCdb.Append(cdb, 31, 7, lnGuid);

                // m_nom 3 is what materialId reads back.
                TestCdb.Put(cdb, 32, 2, new cs_gar { m_id = 0, m_nom = 3 });
                TestCdb.Append(cdb, 32, 2, new cs_gar_boun { m_id = 1, m_ng = 7 });
                var arGuid = new cs_sar_guid { m_id = 999 };
                TestCdb.Pack(arGuid.m_idbim, "A-2");
                TestCdb.Append(cdb, 32, 2, arGuid);

                var sys = new SystemCdb(cdb);
                sys.initSystem(SystemCdb.ModelItems.AllStructuralModel);

                CdbStructuralPoint spt = sys.structuralPointByGuid("P-1");
                Assert.Equal(new double[] { 1, 2, 3 }, spt.geometry());
                Assert.True(spt.HasFootingDenition);
                Assert.Equal(1.5, spt.FootingDenition.Bx, 6);
                Assert.Equal(new double[] { 1, 2, 3 }, spt.getFootingReinforcement(CdbSptFootRfc.FootingReinforcementType.LowerXdir).getAs());

                // structuralLineByGuid returns a collection, and Single asserts that exactly one
                // line matches.
                CdbStructuralLine sln = Assert.Single(sys.structuralLineByGuid("L-7"));
                Assert.True(sln.hasBeam());
                Assert.Equal(5, sln.crossSectionId());
                Assert.Equal(0, sys.beamsAlongSLN(7).First);

                CdbStructuralRegion sre = Assert.Single(sys.structuralRegionsByGuid("A-2"));
                Assert.Equal(3, sre.materialId());
                Assert.Same(sln, Assert.Single(sre.outerGeometry()));
                Assert.Equal(new[] { 2 }, sys.getSREInSystem());
                Assert.Equal(0, sys.quadsInsideSRE(2).Second);
                cdb.remove();
            }
        }

        [Fact]
        public void MissingRecordsAndUnknownNumbersReadAsNothing()
        {
            using (var cdb = TestCdb.Create())
            {
                // without the system record nothing of the model is read
                TestCdb.Put(cdb, 20, 0, TestCdb.Node(1, 0, 0, 0));
                var empty = new SystemCdb(cdb);
                empty.initSystem(SystemCdb.ModelItems.AllStructuralModel);
                Assert.False(empty.hasNodes());
                // With no model read, initResults fails as well.
                Assert.False(empty.initResults());
                cdb.remove();
            }
            using (var cdb = TestCdb.Model())
            {
                var sys = new SystemCdb(cdb);
                sys.initSystem(SystemCdb.ModelItems.AllStructuralModel);
                // LoadCaseType.None keeps the superposition case
                Assert.True(sys.initResults(CdbLoadCase.LoadCaseType.None));
                Assert.Equal(new[] { 1, 2 }, sys.loadCaseIds().OrderBy(i => i));
                Assert.Null(sys.nodeByNr(99));
                Assert.Null(sys.beamByNr(2));
                Assert.Null(sys.loadCase(5));
                // Asking for the absent load cases 5 and 7 still succeeds, but no forces get
                // attached, so forces(5) is null.
                Assert.True(sys.getResults(SystemCdb.CdbResults.Forces, 5, 7));
                Assert.Null(sys.beamByNr(1).forces(5));
                cdb.remove();
            }
        }

        [Fact]
        public void EmptyElementListsAndANodeWithoutDesignValuesReadAsNothing()
        {
            using (var cdb = TestCdb.Model())
            {
                // the quad's fourth node has no design values
                TestCdb.Put(cdb, 261, 1, Enumerable.Range(1, 3).Select(n => new cs_quad_rfc { m_nr = n, m_aso = 2 }).ToArray());
                // Put has just replaced key 261, dropping record 0 and node 4's values.
                var nodesOnly = new SystemCdb(cdb);
                // Reading only the nodes leaves the beams unread, so beamByNr finds nothing.
                nodesOnly.initSystem(SystemCdb.ModelItems.StructuralNodes);
                Assert.Null(nodesOnly.beamByNr(1));

                var sys = new SystemCdb(cdb);
                sys.initSystem(SystemCdb.ModelItems.AllStructuralModel);
                // No record exists for this number, so dslnByNr returns null.
                Assert.Null(sys.dslnByNr(1));
                Assert.True(sys.initResults());
                Assert.True(sys.getResults(SystemCdb.CdbResults.DesignResults));
                // bilinear over 2 x 3 with 2 at three corners and none at the fourth
                Assert.Equal(9.0, sys.quadByInr(0).reinforcementVolumne(1).Aso, 6);
                cdb.remove();
            }
        }
    }
}
