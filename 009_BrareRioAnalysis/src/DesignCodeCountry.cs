namespace BrareRio.DB
{
    /// <summary>
    /// The design codes a project can be set up with, named after their country (CodeGroup: the
    /// plain European code); OTHER is a code the add-in does not offer, CountryUnknown a
    /// database that holds none.
    /// </summary>
    public enum DesignCodeCountry
    {
        CountryUnknown = 0,
        UnitedKingdom,
        Germany,
        CodeGroup,
        France,
        Austria,
        Switzerland,
        Italy,
        US_ACI_318_14,
        OTHER
    }

    /// <summary>The groups of design codes, in the order the selection lists them.</summary>
    public enum DesignCodePrimaryGroup
    {
        /// <summary>The European codes.</summary>
        Eq = 0,
        /// <summary>The US code.</summary>
        Sp = 1
    }
}
