// Interface of the beam design dialog's model queries (missing from the repo): written from its implementation BeamDesignDataModelBusiness.
namespace BrareRio.Analysis
{
    /// <summary>
    /// What the beam design dialog asks the model while the user edits.
    /// </summary>
    public interface IBeamDesignDataModelBusiness
    {
        /// <summary>The grid mark at s m along the beam, searching snapwidth m around it.</summary>
        string GetGridLocationMark(double s, double snapwidth);
    }
}
