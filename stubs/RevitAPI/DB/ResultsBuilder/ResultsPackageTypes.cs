// Stand-in for the Revit API (Autodesk.Revit.DB.ResultsBuilder.ResultsPackageTypes): not Revit's code, written from the add-ins' calls.
namespace Autodesk.Revit.DB.ResultsBuilder
{
    /// <summary>What a results package holds; Results and Reinforcement are bits that combine.</summary>
    public enum ResultsPackageTypes
    {
        None = 0,
        Results = 1,
        Reinforcement = 2,
        All = Results | Reinforcement,
        Modal = 4,

        // Other names the callers use for the same contents: analysis (nodal) results and
        // design (element) results.
        Nodal = Results,
        ElementResults = Reinforcement,
        Design = Reinforcement,

        // Static load-case results; element results of several measurements (design results, meshes).
        AnalysisStaticLoadResults = Results,
        SimpleLoadCasePackage = Results,
        DesignReinforcementResults = Reinforcement,
        MultiplexPackage = Reinforcement,
    }
}
