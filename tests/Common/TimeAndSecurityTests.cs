/*
 * Checks the ITimeSpan wrapper produced by TimeSpanFactory, the equality and display rules of
 * SessionKey, and the names of well-known Windows accounts. Each fact uses only static members or
 * singletons and shares no state with the others.
 */
using System;
using Common.Security;
using Common.Time;
using Xunit;

namespace Tests.Common
{
    public class TimeAndSecurityTests
    {
        [Fact]
        public void TimeSpanFactoryBuildsComparesAndParses()
        {
            ITimeSpanFactory lFactory = TimeSpanFactory.Instance;
            // 90 minutes plus one hour gives 150 minutes, so Hours is 2, and subtracting two hours
            // leaves 30 minutes.
            ITimeSpan lSum = lFactory.FromMinutes(90).Add(lFactory.FromHours(1));
            Assert.Equal(150, lSum.TotalMinutes);
            Assert.Equal(2, lSum.Hours);
            Assert.Equal(30, lSum.Subtract(lFactory.FromHours(2)).Minutes);
            Assert.Equal(TimeSpan.FromMinutes(-150), lSum.Negate().Internal);
            // Negating gives -150 minutes, and Duration turns that back into a value equal to the
            // original; CompareTo returns 1 because the sum is larger than the constructed value.
            Assert.True(lSum.Negate().Duration().Equals(lSum));
            Assert.Equal(1, lSum.CompareTo(lFactory.Construct(0, 2, 0, 0, 0)));
            Assert.Equal(new TimeSpan(1, 2, 3), lFactory.Parse("01:02:03").Internal);
            Assert.Throws<FormatException>(() => lFactory.Parse("nonsense"));
            ITimeSpan lParsed;
            Assert.True(lFactory.TryParse("00:00:05", out lParsed));
            Assert.Equal(5, lParsed.TotalSeconds);
            // A failed TryParse must set the out value to null.
            Assert.False(lFactory.TryParse("nonsense", out lParsed));
            Assert.Null(lParsed);
        }

        [Fact]
        public void SessionKeyEqualsItsTextAndHidesIt()
        {
            // Equals accepts both the plain text and another key holding the same text, but
            // formatting the key shows only "*", never the text.
            SessionKey<string> lKey = new SessionKey<string>("secret-42");
            Assert.True(lKey.Equals("secret-42"));
            Assert.True(lKey.Equals(new SessionKey<string>("secret-42")));
            Assert.False(lKey.Equals(null));
            Assert.Equal("key *", string.Format("key {0}", lKey));
            Guid lGuid = Guid.NewGuid();
            // Two keys wrapping the same Guid value must be equal.
            Assert.True(new SessionKey<Guid>(lGuid).Equals(new SessionKey<Guid>(lGuid)));
        }

        [Fact]
        public void WellKnownAccountsAreTranslated()
        {
            // The names are expected in their English form.
            Assert.Equal(@"BUILTIN\Administrators", WindowsSecurityIdentifierTranslator.LocalAdministratorsGroup);
            Assert.Equal(@"NT AUTHORITY\SYSTEM", WindowsSecurityIdentifierTranslator.LocalSystemAccount);
            Assert.Equal("Everyone", WindowsSecurityIdentifierTranslator.Everyone);
        }
    }
}
