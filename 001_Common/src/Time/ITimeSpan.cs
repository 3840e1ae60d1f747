/*
 * COM-visible time span whose members carry System.TimeSpan's names for its parts, totals and
 * arithmetic.
 */
using System.Runtime.InteropServices;

namespace Common.Time
{
    //A time span for COM callers (i.e.: VBA); TimeSpanFactory hands them out.
    [Guid("8D9F61C8-87A1-42FA-A177-30C16A7D353B")]
    [ComVisible(true)]
    public interface ITimeSpan
    {
        int Days { get; }
        int Hours { get; }
        int Milliseconds { get; }
        int Minutes { get; }
        int Seconds { get; }
        long Ticks { get; }
        double TotalDays { get; }
        double TotalHours { get; }
        double TotalMilliseconds { get; }
        double TotalMinutes { get; }
        double TotalSeconds { get; }

        /// <summary>
        /// Operands and results stay ITimeSpan, so a COM caller can chain arithmetic without
        /// handling System.TimeSpan.
        /// </summary>
        ITimeSpan Add(ITimeSpan ts);
        ITimeSpan Subtract(ITimeSpan ts);
        ITimeSpan Negate();
        ITimeSpan Duration();
        int CompareTo(ITimeSpan value);
        bool Equals(ITimeSpan obj);

        /// <summary>
        /// The wrapped .NET value, for managed callers that need the struct.
        /// </summary>
        System.TimeSpan Internal { get; }
    }
}
