/*
 * Private forwarders that pass a native elbenor.desi.EffectiveLengthTask pointer, and any values,
 * to that type's static methods: the upper and lower degree setters, Calculate, GetBeta and
 * Destroy, plus std.delete for the memory.
 */
namespace elbenor.desi.wrapper
{
    /// <summary>Native calls of the wrapper, forwarded to the stand-in for the native design code (stubs/NativeFea).</summary>
    public partial class EffectiveLengthTask
    {
        /// <summary>
        /// Calls Destroy only; the memory behind p is given back separately through delete below.
        /// </summary>
        private static unsafe void EffectiveLengthTask_delete(elbenor.desi.EffectiveLengthTask* p) => elbenor.desi.EffectiveLengthTask.Destroy(p);
        private static unsafe void delete(void* p) => std.delete.Invoke(p);
        private static unsafe void EffectiveLengthTask_SetUpperDegree(elbenor.desi.EffectiveLengthTask* p, double t, double r) => elbenor.desi.EffectiveLengthTask.SetUpperDegree(p, t, r);
        private static unsafe void EffectiveLengthTask_SetLowerDegree(elbenor.desi.EffectiveLengthTask* p, double t, double r) => elbenor.desi.EffectiveLengthTask.SetLowerDegree(p, t, r);
        private static unsafe void EffectiveLengthTask_Calculate(elbenor.desi.EffectiveLengthTask* p) => elbenor.desi.EffectiveLengthTask.Calculate(p);
        /// <summary>
        /// Returns the double of the native GetBeta unchanged.
        /// </summary>
        private static unsafe double EffectiveLengthTask_GetBeta(elbenor.desi.EffectiveLengthTask* p) => elbenor.desi.EffectiveLengthTask.GetBeta(p);
    }
}
