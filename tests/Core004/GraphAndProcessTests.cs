/*
 * Covers two helpers. GraphHelper's private addCurveVertexToGraph is reached through a
 * DynamicMethod so that a raw graph address can be passed to it. It is expected to give one vertex
 * id per distinct point and to reuse an id for a point within tolerance of one already in the
 * dictionary. ProcessHelper is expected to search its directories in order for a program, quote
 * the program path and the file argument, and append further arguments unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Autodesk.Revit.DB;
using BrareRio.Analysis;
using BrareRio.Utils;
using Xunit;

namespace BrareRio.Tests.Core004
{
    public class GraphAndProcessTests
    {
        [Fact]
        public unsafe void CurveVerticesAreAddedOnceAndFoundAgainWithinTolerance()
        {
            // The method is private and static, so it is looked up with NonPublic and Static.
            MethodInfo add = typeof(GraphHelper).GetMethod("addCurveVertexToGraph", BindingFlags.NonPublic | BindingFlags.Static);
            // The method takes a native graph pointer: called through IL, the address passes as it is.
            var call = new DynamicMethod("add", typeof(ulong), new[] { typeof(IntPtr), typeof(XYZ), typeof(Dictionary<XYZ, ulong>) }, typeof(GraphHelper).Module, true);
            // The dynamic method lives in GraphHelper's module with visibility checks skipped,
            // which lets it call the private method. The IL passes the three arguments through in
            // order and returns the called method's ulong.
            ILGenerator il = call.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Call, add);
            il.Emit(OpCodes.Ret);
            var invoke = (Func<IntPtr, XYZ, Dictionary<XYZ, ulong>, ulong>)call.CreateDelegate(typeof(Func<IntPtr, XYZ, Dictionary<XYZ, ulong>, ulong>));
            // The graph is stack memory that stays valid only until this test returns, so every
            // call through vertex must happen before then.
            byte* storage = stackalloc byte[56];
            IntPtr graph = (IntPtr)storage;
            var map = new Dictionary<XYZ, ulong>();
            // The lambda captures one graph and one dictionary, so all three calls add to the same
            // state.
            Func<XYZ, ulong> vertex = p => invoke(graph, p, map);

            ulong a = vertex(new XYZ(0, 0, 0));
            ulong b = vertex(new XYZ(1, 0, 0));
            // A point 1e-12 from the origin counts as the origin: its id is reused, and the
            // dictionary keeps two entries, not three.
            ulong again = vertex(new XYZ(1e-12, 0, 0));

            Assert.NotEqual(a, b);
            Assert.Equal(a, again);
            Assert.Equal(2, map.Count);
        }

        [Fact]
        public void ACoreProgramIsFoundOnTheSearchPathsAndGetsItsFileQuoted()
        {
            string dir = Path.Combine(Path.GetTempPath(), "core004_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "ssd.exe"), string.Empty);
                // The first directory does not exist and the second holds an empty ssd.exe; only
                // the file's existence matters for the lookup.
                var helper = new ProcessHelper(new[] { Path.Combine(dir, "missing"), dir });

                // No searched directory holds wingraf.exe, so no process is made.
                Assert.Null(helper.createProcess("wingraf.exe", "model.cdb"));
                var proc = helper.createProcess("ssd.exe", "my model.cdb", " -reinit");
                Assert.Equal("\"" + Path.Combine(dir, "ssd.exe") + "\"", proc.StartInfo.FileName);
                // The file argument comes back quoted, and " -reinit" follows it with the leading
                // space it was given.
                Assert.Equal("\"my model.cdb\" -reinit", proc.StartInfo.Arguments);
                Assert.False(ProcessHelper.postMessage(System.Diagnostics.Process.GetCurrentProcess(), (uint)ProcessHelper.Messages.kELBENOR_MESSAGE_REINIT_FOOTING, 1, 0));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
