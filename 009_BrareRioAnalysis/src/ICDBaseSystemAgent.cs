/*
 * Reads, writes and initializes design code and system settings: Z-axis direction, project title
 * and group divisor, each result returned as bool. StartAdvancedDialog takes a native window
 * handle.
 */
using BrareRio.DB;


namespace BrareRio.Analysis
{
    public interface ICDBaseSystemAgent
    {
        bool IsDesignCodeInitialized();

        DesignCodeCountry ReadDesignCode();

        bool Read(out int directionOfZAxis, out string projectTitle, out int groupDivisor);

        bool Write(int directionOfZAxis, string projectTitle, int groupDivisor);

        bool Initialize(DesignCodeCountry designCode, int directionOfZAxis, string projectTitle, int groupDivisor);

        bool StartAdvancedDialog(nint hWnd);

    }
}
