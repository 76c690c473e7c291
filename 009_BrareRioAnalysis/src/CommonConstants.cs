namespace BrareRio.Analysis.UI
{
    /// <summary>Rules for the names of design items; the names become file names of the designs.</summary>
    public static class CommonConstants
    {
        /// <summary>The characters a file name on Windows cannot hold.</summary>
        public static readonly char[] InvalidDesignNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>The name of a design item not named yet: it holds invalid characters, so no named item has it.</summary>
        public const string InvalidName = "<invalid>";

        public const int MaxDesignNameLength = 64;
    }
}
