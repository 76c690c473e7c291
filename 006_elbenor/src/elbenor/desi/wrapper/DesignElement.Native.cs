namespace elbenor.desi.wrapper
{
  /// <summary>Native calls of the wrapper, forwarded to the stand-in for the native design code (stubs/NativeFea).</summary>
  public partial class DesignElement
  {
    private static unsafe int DesignElement_Id(elbenor.desi.DesignElement* p) => elbenor.desi.DesignElement.Id(p);
  }
}
