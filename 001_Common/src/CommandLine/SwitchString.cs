/*
 * A switch whose value is free text: Parse wraps the given string unchanged, so any input,
 * including an empty string, is accepted.
 */
using System.Collections.Generic;

namespace Common.CommandLine
{
    public class SwitchString : SwitchBase<string>
    {
        public SwitchString (string pName, SwitchUsage pUsage, string pDefaultValue, string pDescription, IList<string> pAliases)
            :base(pName, pUsage, pDefaultValue, pDescription, pAliases)
        {
        }

        public override ISwitchValue Parse(string pValue)
        {
            return new SwitchValue<string>(this, pValue);
        }
    }
}
