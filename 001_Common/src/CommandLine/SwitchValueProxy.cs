/*
 * Stands in for one switch's parsed value by looking it up in the registrar on every read, so it
 * can be returned at registration, before Parse has stored any values; a read before Parse fails
 * on the missing key.
 */
using System;

namespace Common.CommandLine
{
	internal class SwitchValueProxy<T> : ISwitchValue<T>
	{
		#region SwitchValueProxy data members
		private CommandLineSwitchRegistrar mRegistrar;
		/// <summary>
		/// Holds the switch's Name, the key under which Parse stores each value.
		/// </summary>
		private string mSwitch;
		#endregion

		#region SwitchValueProxy constructors
		public SwitchValueProxy(CommandLineSwitchRegistrar pRegistrar, string pSwitch)
		{
			if (pRegistrar == null)
			{
				throw new ArgumentNullException("pRegistrar");
			}
			mRegistrar = pRegistrar;

			if (pSwitch == null)
			{
				throw new ArgumentNullException("pSwitch");
			}
			mSwitch = pSwitch;
		}

		public SwitchValueProxy(CommandLineSwitchRegistrar pRegistrar, ISwitch pSwitch)
			: this(pRegistrar, pSwitch.Name)
		{

		}
		#endregion

		#region SwitchValueProxy properties
		protected ISwitchValue<T> RealSwitchValue
		{
			get
			{
				// Gives null when the stored value is not an ISwitchValue<T>.
				return mRegistrar.Values[mSwitch] as ISwitchValue<T>;
			}
		}
		#endregion

		#region ISwitchValue Members
		public T Value
		{
			get
			{
				return RealSwitchValue.Value;
			}
		}

		public object ValueObj
		{
			get
			{
				return RealSwitchValue.ValueObj;
			}
		}

		public ISwitch Switch
		{
			get 
			{
				return RealSwitchValue.Switch;
			}
		}
		#endregion
	}
}
