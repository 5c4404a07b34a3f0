using TeldaDor.Common;
using TeldaDor.Common.Configuration;

namespace TeldaDor.Common.Configuration.ScreenModes
{
    /// <summary>
    /// The default layout shows KPI columns on both screens.
    /// </summary>
    class NormalScreenMode : BaseScreenMode
    {
        public NormalScreenMode() : base(PlanScreenModeEnum.ColumnKpi, SellersScreenModeEnum.ColumnKpi)
        {
        }
    }
}
