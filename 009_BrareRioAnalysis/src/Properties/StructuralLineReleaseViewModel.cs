namespace BrareRio.Analysis.Properties
{
    /// <summary>
    /// The release at one place of a line (start, end, connections): the release bitmask, or a
    /// work law number; a mask that differs between the elements is VariousValue.ComboVaries.
    /// </summary>
    public class StructuralLineReleaseViewModel
    {
        public int ReleaseCondition;
        public int WorkLaw;

        public void collect(ESLineReleaseProperties release, bool isFirst)
        {
            if (isFirst)
            {
                ReleaseCondition = release.releaseCondition;
                WorkLaw = release.idWorkLaw;
            }
            else
            {
                ReleaseCondition = ReleaseCondition.CollectIndex(release.releaseCondition);
                WorkLaw = WorkLaw.Collect(release.idWorkLaw);
            }
        }

        public void update(ESLineReleaseProperties release)
        {
            ReleaseCondition.UpdateIndex(ref release.releaseCondition);
            WorkLaw.Update(ref release.idWorkLaw);
        }
    }
}
