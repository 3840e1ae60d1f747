/*
 * Parses a command-line switch whose value must be one of a fixed list of enum symbols. The input
 * may be a whole symbol or any unambiguous case-insensitive prefix of one. The constructor fixes
 * the symbol list, and Parse turns user text into a SwitchValue holding the matching enum value.
 * Describe lists every symbol for help output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Common.Patterns.Describable;

namespace Common.CommandLine
{
    public class SwitchEnum<T> : SwitchBase<T>
    {
        private IList<EnumSymbol<T>> mSymbols;
        public SwitchEnum(string pName, SwitchUsage pUsage, T pDefaultValue, string pDescription, IList<string> pAliases, IList<EnumSymbol<T>> pSymbols)
            : base(pName, pUsage, pDefaultValue, pDescription, pAliases)
        {
            // The generic parameter carries no enum constraint, so a non-enum T is rejected here
            // at run time.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException(string.Format("Expecting a Generic Parameter of Type Enum not {0}", typeof(T)));
            }
            if (pSymbols == null)
            {
                throw new ArgumentNullException("pSymbols");
            }
            this.mSymbols = pSymbols;
        }

        public override ISwitchValue Parse(string value)
        {
            List<EnumSymbol<T>> matches = new List<EnumSymbol<T>>();
            foreach (EnumSymbol<T> item in mSymbols)
            {
                // A symbol given whole is taken even when it is the prefix of another symbol.
                if (string.Equals(item.Symbol, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return new SwitchValue<T>(this, item.Value);
                }
                // Prefix matches are collected across the whole list, since a later symbol may
                // still match exactly; with symbols Debug and Default, "de" matches both and "deb"
                // matches only Debug.
                if (item.Symbol.StartsWith(value, true, CultureInfo.InvariantCulture))
                {
                    matches.Add(item);
                }
            }
            if (matches.Count < 1)
            {
                throw new ApplicationException(string.Format("Unknown Symbol:{0} for Switch:{1}", value, Name));
            }
            // Two or more prefix matches cannot be resolved, so the error lists all of them for
            // the user to choose from.
            if (matches.Count > 1)
            {
                throw new ApplicationException(string.Format("Ambigious Symbol:{0} for Switch:{1}, Matching Symbols: {2}", value, Name, string.Join(",", matches.ConvertAll<string>(delegate(EnumSymbol<T> pItem){return pItem.Symbol;}).ToArray())));
            }
            return new SwitchValue<T>(this, matches[0].Value);
        }

        public override void Describe(IDescriptionWriter pWriter)
        {
            base.Describe(pWriter);

            foreach (EnumSymbol<T> symbol in mSymbols)
            {
                pWriter.Write(SwitchDescriptionTopic.Validation.ToString(), symbol);
                // The symbol equal to the switch default is written a second time, under the
                // DefaultValue topic.
                if (symbol.Value.Equals(this.DefaultValue))
                {
                    pWriter.Write(SwitchDescriptionTopic.DefaultValue.ToString(), symbol);
                }
            }
        }
    }
}
