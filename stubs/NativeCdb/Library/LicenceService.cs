// Stand-in for the dongle and licence-server calls of the maker's native library (elbenor_hl_*, ExecuteLicenseUpdate): not the maker's code. It always refuses: no licence exists, no login succeeds.
namespace NativeCdb
{
    public static class LicenceService
    {
        /// <summary>Code returned for a refused login: no entitlement for the licence.</summary>
        public const int NoEntitlement = 10;

        /// <summary>No licence is known: 0.</summary>
        public static unsafe int elbenor_hl_exist(sbyte* licence)
        {
            return 0;
        }

        /// <summary>Every login is refused.</summary>
        public static unsafe int elbenor_hl_login(sbyte* licence)
        {
            return NoEntitlement;
        }

        /// <summary>Nothing is logged in, so logging out does nothing.</summary>
        public static unsafe int elbenor_hl_logout(sbyte* licence)
        {
            return 0;
        }

        /// <summary>No licence, no expiry date: an empty string.</summary>
        public static unsafe void elbenor_hl_get_expire_date(sbyte* text)
        {
            if (text != null)
                *text = 0;
        }

        /// <summary>The licence update wizard is not available: false.</summary>
        public static bool ExecuteLicenseUpdate()
        {
            return false;
        }
    }
}
