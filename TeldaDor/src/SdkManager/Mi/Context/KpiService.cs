using System.Collections.Generic;
using TeldaDor.ServicePart.Event;
using VelsaRo.SDK.Kpi;
using VelsaRo.SDK.Mi.Context;

namespace TeldaDor.SdkManager.Mi.Context
{
    /// <summary>
    /// Passes plugin KPI values straight to the event sender's queue.
    /// </summary>
    public class KpiService : IKpi
    {
        public bool SetKpiValues(List<KpiValueModel> kpiValueModels)
        {
            return EventSenderThread.Instance.SetKpiValues(kpiValueModels);
        }
    }
}
