/*
 * Wraps a System.TimeSpan behind the ITimeSpan interface, hidden from COM, so the COM-visible
 * factory can hand time spans out. Every arithmetic method works on the wrapped value through
 * Internal and returns a new wrapper, leaving the original unchanged. The class name shadows
 * System.TimeSpan inside Common.Time, so the framework type is written fully qualified here.
 */
using System.Runtime.InteropServices;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Common.Time
{
    //Implementation of ITimeSpan.  It contains a System.TimeSpan for a variety
    //of convenience functions.
    //Not public, intended to be used internally only.
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1025:ReplaceRepetitiveArgumentsWithParamsArray", Justification = "Copied Interface")]
    [ComVisible(false)]
    class TimeSpan
        : ITimeSpan,
        IComparable
    {
        private System.TimeSpan mTimeSpan;

        #region Constructors
        public TimeSpan(System.TimeSpan pTimeSpan) { mTimeSpan = pTimeSpan; }
        public TimeSpan(long ticks) { mTimeSpan = new System.TimeSpan(ticks); }
        /// <summary>
        /// Components may exceed their usual range and are added up, so 0 days and 25 hours give 1
        /// day 1 hour; a total outside the TimeSpan range throws ArgumentOutOfRangeException.
        /// </summary>
        public TimeSpan(int days, int hours, int minutes, int seconds, int milliseconds) { mTimeSpan = new System.TimeSpan(days, hours, minutes, seconds, milliseconds);}
        #endregion

        //--------------------------------------------
        #region ITimeSpan Members

        public int Days { get { return mTimeSpan.Days; } }
        /// <summary>
        /// Hours, Minutes, Seconds and Milliseconds are components, while the Total properties give
        /// the whole span in that unit: for 1 day 2 hours, Hours is 2 and TotalHours is 26.
        /// </summary>
        public int Hours { get { return mTimeSpan.Hours; } }
        public int Milliseconds { get { return mTimeSpan.Milliseconds; } }
        public int Minutes { get { return mTimeSpan.Minutes; } }
        public int Seconds { get { return mTimeSpan.Seconds; } }
        public long Ticks { get { return mTimeSpan.Ticks; } }
        public double TotalDays { get { return mTimeSpan.TotalDays; } }
        public double TotalHours { get { return mTimeSpan.TotalHours; } }
        public double TotalMilliseconds { get { return mTimeSpan.TotalMilliseconds; } }
        public double TotalMinutes { get { return mTimeSpan.TotalMinutes; } }
        public double TotalSeconds { get { return mTimeSpan.TotalSeconds; } }

        public ITimeSpan Add(ITimeSpan ts)
        {
            return new TimeSpan(this.Internal.Add(ts.Internal));
        }

        #region IComparable Members

        public int CompareTo(object value)
        {
            // The argument must be a non-null ITimeSpan, since its Internal value is read
            // directly.
            return this.Internal.CompareTo((value as ITimeSpan).Internal);
        }

        public int CompareTo(ITimeSpan value)
        {
            return this.Internal.CompareTo(value.Internal);
        }

        #endregion
        
        public ITimeSpan Duration()
        {
            // Duration gives the absolute length, so minus 5 minutes becomes 5 minutes.
            return new TimeSpan(this.Internal.Duration());
        }

        #region IEquatable Members

        public bool Equals(ITimeSpan obj)
        {
            return Internal.Equals(obj.Internal);
        }

        #endregion

        public ITimeSpan Negate()
        {
            return new TimeSpan(this.Internal.Negate());
        }

        public ITimeSpan Subtract(ITimeSpan ts)
        {
            return new TimeSpan(this.Internal.Subtract(ts.Internal));
        }

        public System.TimeSpan Internal { get { return mTimeSpan; } }

        #endregion
    }
}
