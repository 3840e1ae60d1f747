/*
 * COM-visible factory of ITimeSpan values; its methods take the arguments of System.TimeSpan's
 * constructors, From methods and parsing.
 */
using System.Runtime.InteropServices;

namespace Common.Time
{
    //TimeSpanFactory's default COM interface.
    [Guid("C80F3CE4-5DBB-4C2F-A116-C1ED0FFB660D")]
    [ComVisible(true)]
    public interface ITimeSpanFactory
    {
        ITimeSpan Construct(long ticks);
        ITimeSpan Construct(int days, int hours, int minutes, int seconds, int milliseconds);
        ITimeSpan FromDays(double value);
        ITimeSpan FromHours(double value);
        ITimeSpan FromMilliseconds(double value);
        ITimeSpan FromMinutes(double value);
        ITimeSpan FromSeconds(double value);
        ITimeSpan FromTicks(long value);
        ITimeSpan Parse(string s);
        /// <summary>
        /// Returns a success flag and hands the parsed value out through result.
        /// </summary>
        bool TryParse(string s, out ITimeSpan result);
    }
}
