/*
 * Lets COM clients, such as VBA code, create and parse time spans, each returned as an ITimeSpan
 * wrapping a System.TimeSpan. The fixed Guid and ClassInterfaceType.None expose the class to COM
 * only through ITimeSpanFactory. Managed code can use the shared Instance. MaxValue, MinValue and
 * Zero are single shared wrappers, not new objects on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace Common.Time
{
    //A class used to create a timespan object from a DLL (i.e.: VBA)
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1025:ReplaceRepetitiveArgumentsWithParamsArray", Justification = "Copied Interface")]
    [Guid("DB566E3D-6839-41c4-A207-6A626F28F3E1")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ITimeSpanFactory))]
    public class TimeSpanFactory : ITimeSpanFactory
    {
        public static ITimeSpanFactory Instance { get { return sInstance; } }

        /// <summary>
        /// These wrappers can be shared because the wrapper type offers no way to change its value.
        /// </summary>
        private static ITimeSpan sMaxValue = new TimeSpan(System.TimeSpan.MaxValue);
        private static ITimeSpan sMinValue = new TimeSpan(System.TimeSpan.MinValue);
        private static ITimeSpan sZeroValue = new TimeSpan(System.TimeSpan.Zero);
        private static TimeSpanFactory sInstance = new TimeSpanFactory();
        #region Constructors
        public ITimeSpan Construct(System.TimeSpan pTimeSpan)
        {
            return new TimeSpan(pTimeSpan);
        }
        #endregion

        /* Getter */
        public long TicksPerDay { get { return 864000000000L; } }
        /// <summary>
        /// A tick is 100 nanoseconds, so an hour is 60 × 60 × 10,000,000 = 36,000,000,000 ticks and
        /// a day is 24 times that; these values match the System.TimeSpan constants.
        /// </summary>
        public long TicksPerHour { get { return 36000000000L; } }
        public long TicksPerMillisecond { get { return 10000L; } }
        public long TicksPerMinute { get { return 600000000L; } }
        public long TicksPerSecond { get { return 10000000L; } }
        public ITimeSpan MaxValue { get { return sMaxValue; } }
        public ITimeSpan MinValue { get { return sMinValue; } }
        public ITimeSpan Zero { get { return sZeroValue; } }


        //--------------------------------------------------------------------------    
        #region ITimeSpanFactory Members
        public ITimeSpan Construct(long ticks)
        {
            // Gives the same result as FromTicks: both build the span directly from a tick count.
            return new TimeSpan(ticks);
        }

        public ITimeSpan Construct(int days, int hours, int minutes, int seconds, int milliseconds)
        {
            return new TimeSpan(days, hours, minutes, seconds, milliseconds);
        }

        public ITimeSpan FromDays(double value)
        {
            return new TimeSpan(System.TimeSpan.FromDays(value));
        }

        public ITimeSpan FromHours(double value)
        {
            return new TimeSpan(System.TimeSpan.FromHours(value));
        }

        public ITimeSpan FromMilliseconds(double value)
        {
            return new TimeSpan(System.TimeSpan.FromMilliseconds(value));
        }

        public ITimeSpan FromMinutes(double value)
        {
            return new TimeSpan(System.TimeSpan.FromMinutes(value));
        }

        public ITimeSpan FromSeconds(double value)
        {
            return new TimeSpan(System.TimeSpan.FromSeconds(value));
        }

        public ITimeSpan FromTicks(long value)
        {
            return new TimeSpan(System.TimeSpan.FromTicks(value));
        }

        public ITimeSpan Parse(string s)
        {
            // Throws FormatException or OverflowException for text that System.TimeSpan.Parse
            // rejects; "1.02:03:04" gives 1 day, 2 hours, 3 minutes and 4 seconds.
            return new TimeSpan(System.TimeSpan.Parse(s));
        }

        public bool TryParse(string s, out ITimeSpan result)
        {
            // The out parameter must be set on every path, so a failed parse such as "abc" returns
            // false with result null.
            result = null;

            System.TimeSpan value;
            if (System.TimeSpan.TryParse(s, out value))
            {
                result = new TimeSpan(value);
                return true;
            }
            else
                return false;
        }

        #endregion
    }
}
