using System;
using System.Collections.Generic;

using Common.Patterns.Describable;

namespace Common.CommandLine
{
	public abstract class SwitchBase<T> : ISwitch<T>
	{
		#region SwitchBase data members
		private string mName;
		private string mDescription;
		private T mDefaultValue;
		private SwitchUsage mUsage;
		private IList<string> mAliases = new List<string>();
		#endregion
		
		#region SwitchBase constructors
		protected SwitchBase(string pName, SwitchUsage pUsage, T pDefaultValue, string pDescription, IList<string> pAliases)
		{
			mName = pName;
			mUsage = pUsage;
			mDefaultValue = pDefaultValue;
			mDescription = pDescription;
			if (pAliases != null)
			{
				// The caller's list is kept by reference, so later changes to it show through
				// Aliases. When none is given, each switch gets its own empty list.
				mAliases = pAliases;
			}
		}
		#endregion

		#region ISwitch Members

		public string Name
		{
			get 
			{ 
				return mName; 
			}
		}

		public SwitchUsage Usage
		{
			get 
			{ 
				return mUsage; 
			}
		}

		public Type SwitchValueType
		{
			get 
			{ 
				return typeof(T); 
			}
		}

		public string Description
		{
			get 
			{ 
				return mDescription; 
			}
		}

		public IList<string> Aliases
		{
			get
			{
				return mAliases;
			}
		}
		#endregion

		#region ISwitch<T> Members

		public T DefaultValue
		{
			get 
			{ 
				return mDefaultValue; 
			}
		}
		#endregion

		#region ISwitch Members
		/// <summary>
		/// returns an ISwitchValue with no value but still valid for indexing...
		/// </summary>
		/// <returns>A switch value holding the default value.</returns>
		public virtual ISwitchValue CreateDefault()
		{
			return new SwitchValue<T>(this, DefaultValue);
		}

		public abstract ISwitchValue Parse(string value);

		/// <summary>
		/// Accepts every value. The registrar calls this after all values are parsed, and it is not
		/// virtual, so subclasses cannot replace it.
		/// </summary>
		public void Validate(ISwitchValue pValue)
		{
			//do nothing...
		}		
		#endregion

		#region SwitchBase overridables
		/// <summary>
		/// Writes the name, description, usage, aliases, validation and default value of the switch...
		/// </summary>
		/// <param name="pWriter">The writer receiving the description topics.</param>
		public virtual void Describe(IDescriptionWriter pWriter)
		{
			pWriter.Write(SwitchDescriptionTopic.Name.ToString(), Name);
			pWriter.Write(SwitchDescriptionTopic.General.ToString(), Description);
			pWriter.Write(SwitchDescriptionTopic.Usage.ToString(), Usage);

			foreach (string lAlias in Aliases)
			{
				pWriter.Write(SwitchDescriptionTopic.Alias.ToString(), lAlias);
			}

			//This will operate from the bottom of the switch to the top
			//operating from the least likely topics to occur to the 
			//most likely (ie: default value)
			DescribeValidation(pWriter);
			DescribeDefaultValue(pWriter);
		}

		protected virtual void DescribeValidation(IDescriptionWriter pWriter)
		{
			//Nothing to do at this time...
		}

		protected virtual void DescribeDefaultValue(IDescriptionWriter pWriter)
		{
			pWriter.Write(SwitchDescriptionTopic.DefaultValue.ToString(), mDefaultValue);
		}

		#endregion
	}

	public class SwitchInt : SwitchBase<int>
	{
		public SwitchInt(string pName, SwitchUsage pUsage, int pDefaultValue, string pDescription, IList<string> pAliases) 
			: base(pName, pUsage, pDefaultValue, pDescription, pAliases)
		{
		}

		public override ISwitchValue Parse(string pValue)
		{
			// Int32.Parse uses the current culture and throws FormatException or OverflowException
			// on bad input. The exception propagates out of the registrar's Parse.
			return new SwitchValue<int>(this, Int32.Parse(pValue));
		}
	}
}
