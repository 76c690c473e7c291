using System;
using System.Collections.Generic;

namespace BrareRio.DB
{
    /// <summary>
    /// The design code of a database: read from its design code record (key 10/1, one int, the
    /// DesignCodeCountry) or made for a country to initialize a database with.
    /// </summary>
    public class DesignCodeProvider
    {
        public const int DesignCodeKwh = 10;
        public const int DesignCodeKwl = 1;

        private static readonly Dictionary<DesignCodeCountry, string> s_readableNames = new Dictionary<DesignCodeCountry, string>
        {
            { DesignCodeCountry.UnitedKingdom, "BS EN1992-2004" },
            { DesignCodeCountry.Germany, "DIN EN1992-2004" },
            { DesignCodeCountry.CodeGroup, "EN 1992-2004" },
            { DesignCodeCountry.France, "NF EN1992-2004" },
            { DesignCodeCountry.Austria, "OEN EN1992-2004" },
            { DesignCodeCountry.Switzerland, "SIA 262" },
            { DesignCodeCountry.Italy, "UNI DM-2018" },
            { DesignCodeCountry.US_ACI_318_14, "US_ACI-318-14" },
        };

        private DesignCodeProvider(DesignCodeCountry country)
        {
            Country = country;
        }

        public DesignCodeCountry Country { get; }

        /// <summary>The code's name as the design code selection shows it; empty for an unknown code.</summary>
        public string ReadableName => s_readableNames.TryGetValue(Country, out string name) ? name : string.Empty;

        public static DesignCodeProvider Create(DesignCodeCountry country)
        {
            return new DesignCodeProvider(country);
        }

        /// <summary>The code the database holds; CountryUnknown when it holds none.</summary>
        public static DesignCodeProvider Create(ICdb cdb)
        {
            if (cdb == null)
                throw new ArgumentNullException(nameof(cdb));
            int? code = cdb.readData<int>(DesignCodeKwh, DesignCodeKwl);
            DesignCodeCountry country = code.HasValue && Enum.IsDefined(typeof(DesignCodeCountry), code.Value) ? (DesignCodeCountry)code.Value : DesignCodeCountry.CountryUnknown;
            return new DesignCodeProvider(country);
        }

        /// <summary>Writes the code into the database's design code record.</summary>
        public unsafe bool WriteTo(ICdb cdb)
        {
            int code = (int)Country;
            return cdb.write(DesignCodeKwh, DesignCodeKwl, &code, sizeof(int), CdbReadWriteMode.kNew) == CdbError.NONE;
        }
    }
}
