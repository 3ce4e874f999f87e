// Stand-in for the plugin host's contract types, which are not part of this project: only the
// members that the plugin uses.
using System.Collections.Generic;
using System.Threading.Tasks;
using EVBERO.PluginHost.Common.DataContract.Adapter;

namespace EVBERO.PluginHost.Common.DataContract
{
    /// <summary>
    /// Values handed between pipeline steps, by string key.
    /// </summary>
    public class DataBag<T> : Dictionary<string, T>
    {
    }
}

namespace EVBERO.PluginHost.Common.DataContract.Adapter
{
    public class AdapterResult
    {
        public ResultBag ResultBag { get; } = new ResultBag();
    }

    public class ResultBag
    {
        public Dictionary<string, object> ContextData { get; } = new Dictionary<string, object>();
    }
}

namespace EVBERO.PluginHost.Common.DataContract.Plugin
{
    public interface IBasePluginAsync
    {
        int PluginID { get; set; }

        Task<AdapterResult> RunAsync(DataBag<object> adapterDataBag);
    }
}
