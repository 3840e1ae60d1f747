/*
 * Tests the command line switch registrar. Switches are registered with a name, aliases, usage and
 * default. Parse fills typed values from "/name:value" arguments, matching names, aliases and
 * unique prefixes regardless of case. Problems come back as ApplicationException with a message
 * naming the offending switch or symbol. The registrar can also describe its switches through a
 * DescriptionWriter.
 */
using System;
using System.Collections.Generic;
using Common.CommandLine;
using Common.Patterns.Describable;
using Xunit;

namespace Tests.Common
{
    public class CommandLineTests
    {
        /// <summary>
        /// All four symbols start with "f", and Fall is a prefix of Fallback, which lets the tests
        /// check both exact and ambiguous symbol matching.
        /// </summary>
        public enum Mode { Fast, Full, Fallback, Fall }

        private static CommandLineSwitchRegistrar Registrar(out ISwitchValue<string> pLog, out ISwitchValue<int> pCount, out ISwitchValue<Mode> pMode)
        {
            CommandLineSwitchRegistrar lRegistrar = new CommandLineSwitchRegistrar();
            // log is required and has the alias "l"; count defaults to 7 and mode defaults to
            // Fast.
            pLog = lRegistrar.Register(new SwitchString("log", SwitchUsage.Required, null, "Log file", new List<string> { "l" }));
            pCount = lRegistrar.Register(new SwitchInt("count", SwitchUsage.Optional, 7, "Count", null));
            pMode = lRegistrar.Register(new SwitchEnum<Mode>("mode", SwitchUsage.Optional, Mode.Fast, "Mode", null,
                new List<EnumSymbol<Mode>> { new EnumSymbol<Mode>(Mode.Fast), new EnumSymbol<Mode>(Mode.Full), new EnumSymbol<Mode>(Mode.Fallback), new EnumSymbol<Mode>(Mode.Fall) }));
            return lRegistrar;
        }

        [Fact]
        public void ParseFillsValuesThroughNameAliasAndPrefix()
        {
            ISwitchValue<string> lLog; ISwitchValue<int> lCount; ISwitchValue<Mode> lMode;
            CommandLineSwitchRegistrar lRegistrar = Registrar(out lLog, out lCount, out lMode);
            // "/l" is the alias of log, "/cou" is a prefix of count, and "fu" is a prefix that
            // only Full matches.
            lRegistrar.Parse(new[] { @"/l:C:\a.log", "/cou:12", "/mode:fu" });
            Assert.Equal(@"C:\a.log", lLog.Value);
            Assert.Equal(12, lCount.Value);
            Assert.Equal(Mode.Full, lMode.Value);
            // Values by switch name gives the same parsed value as an untyped object.
            Assert.Equal(12, lRegistrar.Values["count"].ValueObj);

            lRegistrar.Parse(new[] { "/log:x", "/mode:FALL" });
            // "FALL" is an exact match for Fall even though it is also a prefix of Fallback, so an
            // exact match wins over prefixes.
            Assert.Equal(Mode.Fall, lMode.Value);

            lRegistrar.Parse(new[] { "/log:x" });
            // A parse without count and mode resets them to their defaults, so values from an
            // earlier parse do not carry over.
            Assert.Equal(7, lCount.Value);
            Assert.Equal(Mode.Fast, lMode.Value);
        }

        [Theory]
        [InlineData("/count:1", "Required Switch:log")]
        [InlineData("/l:x /nothing:1", "Unknown Switch:nothing")]
        [InlineData("/l:x -log=1", "Poorly Formated Switch")]
        [InlineData("/l:x /mode:f", "Ambigious Symbol:f")]
        public void ParseErrors(string pArgs, string pMessage)
        {
            ISwitchValue<string> lLog; ISwitchValue<int> lCount; ISwitchValue<Mode> lMode;
            ApplicationException e = Assert.Throws<ApplicationException>(() => Registrar(out lLog, out lCount, out lMode).Parse(pArgs.Split(' ')));
            Assert.Contains(pMessage, e.Message);
        }

        [Fact]
        public void AmbiguousPrefixAndDuplicateAliasAreRejected()
        {
            CommandLineSwitchRegistrar lRegistrar = new CommandLineSwitchRegistrar();
            lRegistrar.RegisterSwitch(new SwitchString("log", SwitchUsage.Optional, "", "", null));
            lRegistrar.RegisterSwitch(new SwitchString("logdir", SwitchUsage.Optional, "", "", null));
            // "lo" is a prefix of both log and logdir, so the switch cannot be chosen.
            Assert.Contains("Ambigious Switch:lo", Assert.Throws<ApplicationException>(() => lRegistrar.Parse(new[] { "/lo:x" })).Message);
            // An alias that equals an existing name apart from case is refused when the switch is
            // registered.
            Assert.Throws<ApplicationException>(() => lRegistrar.RegisterSwitch(new SwitchString("other", SwitchUsage.Optional, "", "", new List<string> { "LOG" })));
        }

        [Fact]
        public void SwitchBoolAcceptsSignsDigitsAndPrefixes()
        {
            SwitchBool lSwitch = new SwitchBool("v", SwitchUsage.Optional, false, "", null);
            foreach (string lTrue in new[] { "+", "1", "t", "TRUE" })
            {
                Assert.True(((ISwitchValue<bool>)lSwitch.Parse(lTrue)).Value);
            }
            foreach (string lFalse in new[] { "-", "0", "fa" })
            {
                Assert.False(((ISwitchValue<bool>)lSwitch.Parse(lFalse)).Value);
            }
            // Signs, digits and prefixes of true or false ("t", "fa") are accepted, and any other
            // word throws FormatException.
            Assert.Throws<FormatException>(() => lSwitch.Parse("yes"));
        }

        [Fact]
        public void DescriptionWriterWritesIndentedTags()
        {
            CommandLineSwitchRegistrar lRegistrar = new CommandLineSwitchRegistrar();
            lRegistrar.RegisterSwitch(new SwitchString("log", SwitchUsage.Required, "def", "Log file", new List<string> { "l" }));
            DescriptionWriter lWriter = new DescriptionWriter("Switches");
            lRegistrar.Describe(lWriter);
            // Each nesting level indents two spaces, the tags come in the order Name, General,
            // Usage, Alias, DefaultValue, and the text ends with a newline.
            string lExpected = string.Join(Environment.NewLine, new[] {
                "<Switches>",
                "  <Switch>",
                "    <Name>log</Name>",
                "    <General>Log file</General>",
                "    <Usage>Required</Usage>",
                "    <Alias>l</Alias>",
                "    <DefaultValue>def</DefaultValue>",
                "  </Switch>",
                "</Switches>",
                "" });
            Assert.Equal(lExpected, lWriter.ToString());
        }
    }
}
