using System;
using elbenor.fea;
using elbenor.geo;

namespace BrareRio.Analysis.Data
{
    public partial class AnalysisModel
    {
        /// <summary>
        /// Opens the analysis model of the database with the given index: the native user model,
        /// the results and an identity transformation, read through Data and Result.
        /// </summary>
        public unsafe AnalysisModel(int cdb_index)
        {
            CdbIndex = cdb_index;
            _pStructuralUserModel = StructuralUserModel.Create((StructuralUserModel*)Module1.@new(8), cdb_index);
            _pAnalysisResults = elbenor.fea.AnalysisResults.Create((elbenor.fea.AnalysisResults*)Module1.@new(144), cdb_index);
            _pTransformation = Xform.Create((Xform*)Module1.@new(128));
            Data = new AnalysisDataReader(this);
            Result = new AnalysisResultReader(this);
        }

        /// <summary>
        /// Sets the transformation applied to the positions read afterwards: basis vectors x, y, z
        /// and the origin, each as three coordinates.
        /// </summary>
        public unsafe void SetTransformation(double[] x, double[] y, double[] z, double[] origin)
        {
            Xform.Set(_pTransformation, x, y, z, origin);
        }

        internal unsafe Vector Rotate(double x, double y, double z)
        {
            Point o = Transform(0.0, 0.0, 0.0);
            Point p = Transform(x, y, z);
            return new Vector(p.X - o.X, p.Y - o.Y, p.Z - o.Z);
        }

        internal unsafe Point Transform(double x, double y, double z)
        {
            Xform.Apply(_pTransformation, ref x, ref y, ref z);
            return new Point(x, y, z);
        }
    }
}
