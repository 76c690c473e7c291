using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Analysis;
using Xunit;

namespace BrareRio.Tests.Analysis
{
    /// <summary>
    /// Job 10 (part 009): the FE system of the active 3D view is written to the main system's .dat
    /// and the solver (the sps stand-in) is started on it, from SystemGenerateWorker.Generate3DFEAModel
    /// with the data SystemGenerateCmd gives its dialog; job 12, the stability check on a temporary
    /// system, run behind its licence check through subExecute.
    /// </summary>
    [Collection("ProgramStandIns")]
    public class SystemGenerateTests
    {
        /// <summary>A saved project (with its work database) whose active 3D view shows one structural point (number 1001).</summary>
        internal static Document ProjectWithPoint(out View3D view)
        {
            SubsystemTests.NewProject(out Document doc);
            view = new View3D { Name = "3D / system" };
            doc.AddElement(view);
            doc.ActiveView = view;
            var point = new ReferencePoint { Position = new XYZ(1, 2, 3) };
            point.AddParameter(BuiltInParameter.ANALYTICALMODEL_CONNECTION_ID, StorageType.Integer, 1001);
            doc.AddElement(point);
            BrareRio.Tests.SystemGenerate.Building.WriteWorkDatabase(doc);
            return doc;
        }

        /// <summary>Generates the main system of the view as SystemGenerateCmd does once its dialog is confirmed (to be processed at once); returns the .dat path.</summary>
        internal static string Generate(Document doc, View3D view, out bool result)
        {
            SystemGenerateData data = SystemGenerateCmd.CreateData(doc, view);
            data.ViewData.IsProcessImmediately = true;
            result = SystemGenerateWorker.Generate3DFEAModel(doc, data);
            return Path.Combine(data.MainSystemDirectory, data.ProjectName + ".dat");
        }

        /// <summary>The calls the program stand-ins logged: program, working folder, arguments.</summary>
        internal static string[][] Calls(string log) =>
            File.Exists(log) ? File.ReadAllLines(log).Select(l => l.Split('\t')).ToArray() : new string[0][];

        [Fact]
        public void SystemGenerationWritesTheDatOfTheViewAndStartsTheSolverOnIt()
        {
            Document doc = ProjectWithPoint(out View3D view);
            string log = CommandsAcTests.UseStandIns();

            string dat = Generate(doc, view, out bool result);

            Assert.True(result);
            Assert.Contains("SPT 1001", File.ReadAllText(dat));
            string[] call = Calls(log).Single();
            Assert.Equal("sps", call[0]);
            Assert.Equal(dat, call[2]);
        }

        /// <summary>
        /// The solver's error records in the system database become the failure messages the
        /// commands then report (the stability check of job 12 rests on this): here an instability
        /// (FES message 60012) at the structural point.
        /// </summary>
        [Fact]
        public void TheSolversErrorsBecomeFailureMessagesOfTheirElements()
        {
            Document doc = ProjectWithPoint(out View3D view);
            Element point = new FilteredElementCollector(doc).OfClass(typeof(ReferencePoint)).First();
            CommandsAcTests.UseStandIns();
            WriteInstabilityError(doc, point);
            BrareRio.Revit.Supplements.FailureHandler.ClearMessages();

            Generate(doc, view, out bool result);

            Assert.True(result);
            var failure = Assert.Single(BrareRio.Revit.Supplements.FailureHandler.GetFailures());
            Assert.Equal(point.Id.IntegerValue, failure.element);
            Assert.Equal(BrareRio.Revit.Supplements.FailureHandler.FailureMessage(BrareRio.Revit.Supplements.FailureHandler.FailureCode.KinematicInstabilityDetected), failure.message);
            BrareRio.Revit.Supplements.FailureHandler.ClearMessages();
        }

        /// <summary>
        /// After a generation the main system the result dialogs offer (jobs 41 and 60) is the
        /// database beside the system's .dat, once the solver's records are in it.
        /// </summary>
        [Fact]
        public void TheResultDialogsOfferTheMainSystemsDatabaseBesideItsDat()
        {
            Document doc = ProjectWithPoint(out View3D view);
            CommandsAcTests.UseStandIns();
            string dat = Generate(doc, view, out _);
            WriteInstabilityError(doc, new FilteredElementCollector(doc).OfClass(typeof(ReferencePoint)).First());

            string cdb = ResultsVisualiser.GetNamePathMapOfExistingCdbs(doc)[BrareRio.Analysis.Texts.TextResources.Instance.GetString("STR_MAIN_SYSTEM")];
            Assert.Equal(Path.ChangeExtension(dat, ".cdb"), cdb);
            Assert.True(File.Exists(cdb));
        }

        /// <summary>The solver's error record (60012, kinematic instability at the element) in the system's .cdb.</summary>
        internal static unsafe void WriteInstabilityError(Document doc, Element element)
        {
            var record = new MemoryStream();
            using (var w = new BinaryWriter(record))
            {
                byte[] program = System.Text.Encoding.UTF8.GetBytes("ASE");
                byte[] guid = System.Text.Encoding.UTF8.GetBytes(element.UniqueId);
                w.Write(2); w.Write(60012); w.Write(program.Length); w.Write(program);
                w.Write(1); w.Write(1); w.Write(1001); w.Write(guid.Length); w.Write(guid);
            }
            byte[] bytes = record.ToArray();
            using (var cdb = new BrareRio.DB.FileCdb())
            {
                Assert.Equal(BrareRio.DB.CdbError.NONE, cdb.open(BrareRio.Application.Instance.MainSystemPathName(doc)));
                fixed (byte* p = bytes)
                    Assert.Equal(BrareRio.DB.CdbError.NONE, cdb.write(BrareRio.DB.CdbErrorMessages.ErrorKwh, 1, p, (ulong)bytes.Length, BrareRio.DB.CdbReadWriteMode.kNew));
            }
        }

        [Fact]
        public void TheStabilityCheckHasTheSolverCheckATemporarySystemAndRemovesIt()
        {
            Document doc = ProjectWithPoint(out View3D view);
            string log = CommandsAcTests.UseStandIns();
            string main = BrareRio.Application.Instance.MainSystemPathName(doc);
            string dir = Path.GetDirectoryName(main), temporary = Path.GetFileNameWithoutExtension(main) + "_tmp_check";

            string notice = null;
            RvtUIMessage saved = MessageBox.notification;
            MessageBox.notification = (t, s) => { notice = t; return true; };
            try
            {
                Assert.Equal(Result.Succeeded, BrareRio.Tests.Export.ExportCommandsTests.Run(new SystemStabilityCheckCmd(), BrareRio.Application.Instance.RevitUIApplication));
            }
            finally
            {
                MessageBox.notification = saved;
            }

            // no failures: the notice of the check
            Assert.Equal("STR_COMMAND_ANALYTICAL_CHECK", notice);

            string[] call = Calls(log).Single();
            Assert.Equal(new[] { "sps", dir, Path.Combine(dir, temporary + ".dat") }, call.Take(3));
            Assert.Empty(Directory.GetFiles(dir, temporary + "*"));
        }
    }
}
