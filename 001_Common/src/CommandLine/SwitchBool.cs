/*
 * Turns a command-line switch argument into a boolean switch value, accepting symbolic, numeric
 * and word forms.
 */
using System;
using System.Collections.Generic;


namespace Common.CommandLine
{
    public class SwitchBool: SwitchBase<Boolean>
    {
        public SwitchBool(string pName, SwitchUsage pUsage, bool pDefaultValue, string pDescription, IList<string> pAliases) 
                : base(pName, pUsage, pDefaultValue, pDescription, pAliases)
        {
        }

        public override ISwitchValue Parse(string pValue)
        {
            // Words match as case-insensitive prefixes, so t, TR and True give true, and f or FAL
            // give false; the true tests run first, and anything else raises a FormatException
            // listing the valid forms.
            bool aValue = false;

            // Parse Value into bool, otherwise throw a FormatException
            if (pValue == "+" || pValue == "1" || Boolean.TrueString.StartsWith(pValue, true, null))
            {
                aValue = true;
            }
            else if (pValue == "-" || pValue == "0" || Boolean.FalseString.StartsWith(pValue, true, null))
            {
                aValue = false;
            }
            else
            {
                throw new System.FormatException(
                    string.Format(
                        "Don't know how to convert {0} into a Bool. Valid values [+,-,1,0,true,false]",
                        pValue));
            }

            return new SwitchValue<bool>(this, aValue);
        }
    }
}
