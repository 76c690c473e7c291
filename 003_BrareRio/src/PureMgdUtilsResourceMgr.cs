/*
 * Keeps one lazily created ResourceProvider for this assembly's strings; instance() builds it on
 * the first call and getProvider() hands it out.
 */
namespace BrareRio
{
  /// <summary>The strings of the BrareRio core assembly.</summary>
  public sealed class PureMgdUtilsResourceMgr
  {
    private static PureMgdUtilsResourceMgr s_instance;
    private readonly ResourceProvider m_provider;

    private PureMgdUtilsResourceMgr()
    {
      // The two-argument create binds RVT_ADDIN_REVIT, so lookups follow that add-in's language
      // setting.
      m_provider = ResourceProvider.create("BrareRio.Properties.Resources", typeof(PureMgdUtilsResourceMgr).Assembly);
    }

    public static PureMgdUtilsResourceMgr instance()
    {
      if (s_instance == null)
        s_instance = new PureMgdUtilsResourceMgr();
      return s_instance;
    }

    public ResourceProvider getProvider()
    {
      return m_provider;
    }
  }
}
