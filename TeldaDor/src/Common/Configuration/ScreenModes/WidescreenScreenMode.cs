using TeldaDor.Common;
using TeldaDor.Common.Configuration;

namespace TeldaDor.Common.Configuration.ScreenModes
{
    /// <summary>
    /// The widescreen layout shows period columns on both screens.
    /// </summary>
    public class WidescreenScreenMode : BaseScreenMode
    {
        public WidescreenScreenMode() : base(PlanScreenModeEnum.ColumnPeriods, SellersScreenModeEnum.ColumnPeriods)
        {
        }
    }
}
