// An action (load nature) of the analysis results, as the Excel results export lists it beside the load cases.
namespace BrareRio.Analysis.Data.Info
{
    public class LoadAction
    {
        /// <summary>Short name, e.g. "G"; load cases name their action by it.</summary>
        public string Id;
        public string Name;
    }
}
