#region using
using System;
#endregion //using

namespace Common.Scheduling
{
    /// <summary>
    /// Wraps Schedule.ScheduledTime from ScheduleTimer, so callers use this assembly's types. The
    /// wrapped object is reachable only inside this assembly.
    /// </summary>
    public class ScheduledTime
    {
        /// <summary>
        /// A scheduling interval can be specified to occur every second, minute, hour, day, week, or month.
        /// </summary>
        public enum EventTimeBase
        {
            /// <summary>
            /// These events occur at the specified number of seconds apart (e.g., every 15 seconds.)
            /// </summary>
            BySecond = 1,
            /// <summary>
            /// These events occur at the specified number of minutes apart (e.g., every 10 minutes.)
            /// </summary>
            ByMinute,
            /// <summary>
            /// These events occur at the specified number of hours apart at a certain time offset (e.g., every 2 hours at :15 after the hour.)
            /// </summary>
            Hourly,
            /// <summary>
            /// These events occur each day at the specified number of days apart at a certain time offset (e.g., every 2 days at 4:52 am.)
            /// </summary>
            Daily,
            /// <summary>
            /// These events occur each week at the specified number of weeks apart, at a certain time offset, and on certain days of the week
            /// </summary>
            Weekly,
            /// <summary>
            /// These events occur each month at the specified number of months apart (e.g., every 3 months on the 1st, 11th, and 21st at midnight...note that the offset is only applicable to ByDay and above interval base.)
            /// </summary>
            Monthly,
        }

        private Schedule.ScheduledTime mScheduledTime = null;

        public ScheduledTime(EventTimeBase pBase, TimeSpan pOffset)
        {
            // The enum is mapped by member name, not by numeric value. Every name here must also
            // exist in Schedule.EventTimeBase, or Enum.Parse throws ArgumentException.
            Schedule.EventTimeBase anEventBase =
                (Schedule.EventTimeBase)Enum.Parse(typeof(Schedule.EventTimeBase),pBase.ToString());

            mScheduledTime = new Schedule.ScheduledTime(anEventBase, pOffset);
        }


        public ScheduledTime(string pStrBase, string pStrOffset)
        {
            // The strings are passed through unparsed. Their format and validation are left to the
            // library's constructor.
            mScheduledTime = new Schedule.ScheduledTime(pStrBase, pStrOffset);
        }

        internal Schedule.ScheduledTime InternalScheduledTime
        {
            get { return mScheduledTime; }
        }

    }

}
