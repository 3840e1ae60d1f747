/*
 * Registers three switches, parses the command line with them and prints the parsed values
 * followed by the switch descriptions. Describe fills the writer before Parse runs, so the same
 * text can be printed whether parsing succeeds or fails. The exit code is 1 when Parse throws and
 * 0 otherwise.
 */
using System;
using System.Collections.Generic;
using Common.CommandLine;
using Common.Patterns.Describable;

namespace Example
{
    // Parses its own command line with the registrar, e.g.
    //   mono Example.exe /name:report /count:3 /mode:full
    public static class Program
    {
        public enum Mode { Quick, Full }

        public static int Main(string[] args)
        {
            CommandLineSwitchRegistrar lRegistrar = new CommandLineSwitchRegistrar();
            ISwitchValue<string> lName = lRegistrar.Register(new SwitchString("name", SwitchUsage.Required, null, "What to name the run", new List<string> { "n" }));
            ISwitchValue<int> lCount = lRegistrar.Register(new SwitchInt("count", SwitchUsage.Optional, 1, "How many times", null));
            ISwitchValue<Mode> lMode = lRegistrar.Register(new SwitchEnum<Mode>("mode", SwitchUsage.Optional, Mode.Quick, "How thorough", null,
                new List<EnumSymbol<Mode>> { new EnumSymbol<Mode>(Mode.Quick, "a fast pass"), new EnumSymbol<Mode>(Mode.Full, "everything") }));

            DescriptionWriter lWriter = new DescriptionWriter("Switches");
            lRegistrar.Describe(lWriter);
            try
            {
                lRegistrar.Parse(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.Write(lWriter);
                return 1;
            }
            // Value is read only after Parse returned without an exception.
            Console.WriteLine("name={0} count={1} mode={2}", lName.Value, lCount.Value, lMode.Value);
            Console.Write(lWriter);
            return 0;
        }
    }
}
