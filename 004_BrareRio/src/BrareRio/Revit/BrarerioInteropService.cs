/*
 * Reads native control value 102 and returns it as the general language.
 */
namespace BrareRio.Revit
{
    public class BrarerioInteropService
    {
        public static int getGeneralLanguage()
        {
            return NativeMethods.elbenor_get_ctrl(102);            
        }
    }
}
