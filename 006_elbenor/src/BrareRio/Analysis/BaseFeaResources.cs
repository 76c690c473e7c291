/*
 * Lazily creates one shared instance that looks up strings in the resource set built into the
 * assembly of the running application object's type. Any lookup falls back to the requested key
 * when there is no resource manager, when the lookup throws, or when it yields null.
 */
namespace BrareRio.Analysis
{
    public class BaseFeaResources
    {
        private System.Resources.ResourceManager _resmgr;

        public static BaseFeaResources Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BaseFeaResources();
                }
                return _instance;
            }
        }

        public string GetString(string resname)
        {
            try
            {
                var res = _resmgr?.GetString(resname) ?? resname;
                // An entry that exists but is empty is also returned as its key.
                return string.IsNullOrEmpty(res) ? resname : res;
            }
            catch (System.Exception)
            {
            }
            return resname;
        }
        private BaseFeaResources()
        {
            _resmgr = null;
            var assembly = System.Reflection.Assembly.GetAssembly(BrareRio.Application.Instance.GetType());
            if (assembly != null)
            {
                _resmgr = new System.Resources.ResourceManager("BrareRio.Properties.Resources", assembly);
            }
        }
        private static BaseFeaResources _instance = null;
    }
}
