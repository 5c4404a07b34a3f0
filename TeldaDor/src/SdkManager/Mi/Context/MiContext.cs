using TeldaDor.Common;
using VelsaRo.SDK.Mi.Context;
using VelsaRo.SDK.Mi.Descriptor;

namespace TeldaDor.SdkManager.Mi.Context
{
    /// <summary>
    /// Per-plugin services, each keyed by the descriptor's short name and id.
    /// </summary>
    public class MiContext : IContext
    {
        public ILogger Log { get; private set; }
        public IRegistration Register { get; private set; }
        public IStorage Storage { get; private set; }
        public IKpi Kpi { get; private set; }

        public MiContext(BaseDescriptor descr)
        {
            Log = new NLogAdapter(descr.ShortName, descr.Id);
            Register = new RegistrationService(descr.LocalTsConvert);
            Storage = new StorageService(AppPaths.DataDirectory, descr.ShortName, descr.Id);
            Kpi = new KpiService();
        }
    }
}
