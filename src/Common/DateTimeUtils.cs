/*
 * Holds the configured first day of the week. It is Sunday, the enum's zero value, until
 * SetFirstWeekDay is called.
 */
using System;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// 日期工具
    /// </summary>
    public static class DateTimeUtils
    {
        /// <summary>
        /// 系统配置的一周的起始日
        /// </summary>
        public static DayOfWeek FirstWeekDay { get; private set; }

        public static void SetFirstWeekDay(DayOfWeek firstWeekDay)
        {
            FirstWeekDay = firstWeekDay;
        }
    }
}
