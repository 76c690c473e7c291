namespace elbenor.desi.wrapper
{
    /// <summary>Type of a load case handed to the design.</summary>
    public enum LoadCaseType
    {
        Undefined = 0,
    }
}
