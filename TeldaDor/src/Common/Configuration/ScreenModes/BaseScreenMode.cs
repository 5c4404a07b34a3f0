using IniParser.Model;
using TeldaDor.Common;
using TeldaDor.Common.Configuration;
using System;

namespace TeldaDor.Common.Configuration.ScreenModes
{
    public class BaseScreenMode
    {

        public enum PlanScreenModeEnum
        {
            ColumnKpi,
            ColumnPeriods
        }

        public enum SellersScreenModeEnum
        {
            ColumnKpi,
            ColumnPeriods
        }

        private static String TAG = "ScreenMode";

        public PlanScreenModeEnum PlanScreenMode { get; private set; }

        public SellersScreenModeEnum SellersScreenMode { get; private set; }

        public BaseScreenMode(PlanScreenModeEnum planScreenMode, SellersScreenModeEnum sellersScreenMode)
        {
            PlanScreenMode = planScreenMode;
            SellersScreenMode = sellersScreenMode;
        }

        /// <summary>
        /// Values from the ini override the defaults set by the subclass. Matching is exact and
        /// case-sensitive, and unknown values keep the current mode. This throws if ini is null.
        /// </summary>
        public void CheckOverridesFromConfig(KeyDataCollection ini)
        {
            if (ini.ContainsKey("plan_screen"))
            {
                string val = ini["plan_screen"];
                // A key that is present but null would throw here.
                if (val.Equals("column_kpi"))
                {
                    PlanScreenMode = PlanScreenModeEnum.ColumnKpi;
                    Log.Debug(TAG, "Plan Screen overriden to KPI");
                }
                else if (val.Equals("column_periods"))
                {
                    PlanScreenMode = PlanScreenModeEnum.ColumnPeriods;
                    Log.Debug(TAG, "Plan Screen overriden to periods");
                }
                else
                {
                    Log.Debug(TAG, "Plan Screen override failed - unknown mode " + val);
                }
            }

            if (ini.ContainsKey("sellers_screen"))
            {
                string val = ini["sellers_screen"];
                if (val.Equals("column_kpi"))
                {
                    SellersScreenMode = SellersScreenModeEnum.ColumnKpi;
                    Log.Debug(TAG, "Sellers Screen overriden to KPI");
                }
                else if (val.Equals("column_periods"))
                {
                    SellersScreenMode = SellersScreenModeEnum.ColumnPeriods;
                    Log.Debug(TAG, "Sellers Screen overriden to periods");
                }
                else
                {
                    Log.Debug(TAG, "Sellers Screen override failed - unknown mode " + val);
                }
            }
        }
    }
}
