using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

using Common.Collections.Generic;
using Common.Patterns.Describable;

namespace Common.CommandLine
{
    /// <summary>
	/// Allows the registration of a program through an object that is capable
	/// of parsing a command line into the appropriate fields...
	/// 
	/// Command line can be something like:
	/// ProgramName.exe /log:mylogfile.log /structure:structure.def /ds:ETL_HOURLY
	/// </summary>
	/// <remarks>
	/// This is necessary when dealing with priority processing of information on a command line
	/// </remarks>
	public class CommandLineSwitchRegistrar : IDescribable
	{
		#region CommandLineSwitchRegistrar data members
		/// <summary>
		/// Every argument must look like /name:value with a word-character name. The value may be
		/// empty or contain further colons, for example /log:C:\a.log.
		/// </summary>
		private string _pattern = @"^/(?<switch>\w+):(?<value>.*)$";
		private List<ISwitch> mSwitchList = new List<ISwitch>();
		private ReadOnlyCollection<ISwitch> mReadOnlySwitchList;
		/// <summary>
		/// Names and aliases are matched ignoring case, through one map shared by all switches.
		/// </summary>
		private Dictionary<string, ISwitch> mSwitchMap = new Dictionary<string, ISwitch>(StringComparer.InvariantCultureIgnoreCase);
		private Dictionary<string, ISwitchValue> mSwitchValues = new Dictionary<string, ISwitchValue>(StringComparer.InvariantCultureIgnoreCase);
		private ReadOnlyDictionary<string, ISwitchValue> mReadOnlySwitchValues;
		#endregion

		#region CommandLineSwitchRegistrar constructors
		public CommandLineSwitchRegistrar()
		{
			// Both read-only views wrap the live collections, so they reflect later registrations
			// and parses.
			mReadOnlySwitchList = new ReadOnlyCollection<ISwitch>(mSwitchList);
			mReadOnlySwitchValues = new ReadOnlyDictionary<string, ISwitchValue>(mSwitchValues);
		}
		#endregion

		/// <summary>
		/// Registers a switch so that the CommandLineSwitchRegistrar will recognize command line arguments using this switch.
		/// </summary>
		/// <param name="pSwitch">ISwitch to register...  Each registered switch must have a unique name...</param>
		public void RegisterSwitch(ISwitch pSwitch)
		{
			if (pSwitch == null)
			{
				throw new ArgumentNullException("pSwitch");
			}

			// A name or alias already used by any switch throws ApplicationException. Aliases
			// mapped before the failure stay in the map even though the switch is never added to
			// the list.
			MapAlias(pSwitch, pSwitch.Name);
			foreach(string lAlias in pSwitch.Aliases)
			{
				MapAlias(pSwitch, lAlias);
			}

			mSwitchList.Add(pSwitch);
		}

		/// <summary>
		/// Registers a switch so that the CommandLineSwitchRegistrar will recognize command line arguments using this switch.
		/// NOTE: A SwitchValue is returned since this coding style is very convenient and works well within functions that need a value reference.
		/// </summary>
		public ISwitchValue<T> Register<T>(ISwitch<T> pSwitch)
		{
			RegisterSwitch(pSwitch);
			ISwitchValue<T> lReturnValue = new SwitchValueProxy<T>(this, pSwitch);
			return lReturnValue;
		}

		private void MapAlias(ISwitch pSwitch, string pAlias)
		{
			if (mSwitchMap.ContainsKey(pAlias) == true)
			{
				ISwitch lSwitch = mSwitchMap[pAlias];
				throw new ApplicationException(string.Format("The Alias {0} has already been defined against the Switch[{1}]", pAlias, lSwitch.Name));
			}

			mSwitchMap.Add(pAlias, pSwitch);
		}

		/// <summary>
		/// Retrieves the list of all Registered switches
		/// </summary>
		public IList<ISwitch> GetRegisteredSwitches()
		{
			return mReadOnlySwitchList;
		}

		/// <summary>
		/// Obtains the current switch values from the CommandLineSwitchRegistrar in a key indexed value.
		/// Each switch value is represented as such:
		/// 
		/// public ISwitchValue this[string x]{get;}
		/// </summary>
		public IDictionary<string, ISwitchValue> Values
		{
			get
			{
				return mReadOnlySwitchValues;
			}
		}

		/// <summary>
		/// Parses the array into the available switches and stores the values in Values.
		/// </summary>
		/// <param name="args">The command line arguments.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", Justification="Find all will use current culture instead of InvariantCulture")]
		public void Parse(string[] args)
		{
			// Snapshot of every registered name and alias, used for prefix matching.
			List<string> lSwitchNames = new List<string>(mSwitchMap.Keys);
			Dictionary<string, string> lSwitchValueMap = new Dictionary<string,string>();
			Regex lRegex = new Regex(_pattern);
			foreach (string lArg in args)
			{
				Match lMatch = lRegex.Match(lArg);
				if (lMatch.Success == false)
				{
					throw new ApplicationException(string.Format("Poorly Formated Switch:{0}", lArg));
				}

				string lSwitchName = lMatch.Groups["switch"].Value;
				string lValue = lMatch.Groups["value"].Value;

				ISwitch lSwitch = null;
				if (!mSwitchMap.TryGetValue(lSwitchName, out lSwitch))
				{
					// An unknown name is accepted as an unambiguous prefix. For example, with
					// "log" and "logdir" registered, "/lo:x" is ambiguous and throws. The
					// StartsWith comparison is case-sensitive and culture-based, unlike the exact
					// lookup.
					List<string> lMatches = lSwitchNames.FindAll(delegate(string pItem) { return pItem.StartsWith(lSwitchName);});
					if (lMatches.Count < 1)
					{
						throw new ApplicationException(string.Format("Unknown Switch:{0}", lSwitchName));
					}
					else if (lMatches.Count > 1)
					{
						// A switch's name and its alias can both match the same prefix. This
						// counts as ambiguous even though they point to the same switch.
						throw new ApplicationException(string.Format("Ambigious Switch:{0}, Matching Aliases: {1}", lSwitchName, string.Join(",", lMatches.ToArray())));
					}

					lSwitch = mSwitchMap[lMatches[0]];
				}

				// Values are stored under the switch's own name, so an alias and the name collapse
				// into one entry. If a switch is repeated, the last occurrence wins.
				lSwitchValueMap[lSwitch.Name] = lValue;
			}

            ISwitchValue lSwitchValue;
            string lSwitchValueStr;
			// Parsing runs in registration order. A switch that was not given gets its default
			// unless it is Required, in which case an exception stops the parse.
			foreach(ISwitch lSwitch in mSwitchList)
			{
				lSwitchValue = null;
				lSwitchValueStr = null;

				if (lSwitchValueMap.TryGetValue(lSwitch.Name, out lSwitchValueStr))
				{
					lSwitchValue = lSwitch.Parse(lSwitchValueStr);
				}
				else
				{
					if (lSwitch.Usage == SwitchUsage.Required)
					{
						throw new ApplicationException(string.Format("Required Switch:{0} was not specified", lSwitch.Name));
					}
					else
					{
						lSwitchValue = lSwitch.CreateDefault();
					}
				}

				// Values from an earlier Parse are overwritten switch by switch. If an exception
				// occurs partway, the earlier values remain for the switches not yet reached.
				mSwitchValues[lSwitch.Name] = lSwitchValue;
			}

            ISwitchValue lCurrentValue;
			// Validation runs only after every value has been set, so a validator sees a complete
			// set of values.
			foreach (ISwitch lSwitch in mSwitchList)
			{
				lCurrentValue = mSwitchValues[lSwitch.Name];
				lSwitch.Validate(lCurrentValue);
			}
		}
		#region IDescribable
		public void Describe(IDescriptionWriter pWriter)
		{
			foreach (ISwitch lSwitch in mSwitchList)
			{
				pWriter.Write(SwitchDescriptionTopic.Switch.ToString(), lSwitch);
			}
		}
		#endregion
	}
}
