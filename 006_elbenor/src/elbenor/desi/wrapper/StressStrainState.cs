namespace elbenor.desi.wrapper
{
    /// <summary>Design (stress/strain) state of the AQB interface.</summary>
    public enum StressStrainState
    {
        Undefined = 0,
    }
}
