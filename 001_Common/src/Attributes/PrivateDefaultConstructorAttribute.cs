/*
 * Attribute allowed on any target that carries one flag, EnforcePrivate, which starts true and can
 * be changed through the property.
 */
using System;

namespace Common.Attributes
{
	/// <summary>
	/// Summary description for PrivateDefaultConstructorAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class PrivateDefaultConstructorAttribute : Attribute
	{
		bool mEnforcePrivate;

		public PrivateDefaultConstructorAttribute()
		{
			mEnforcePrivate = true;
		}

		public bool EnforcePrivate
		{
			get
			{
				return mEnforcePrivate;
			}
			set
			{
				mEnforcePrivate = value;
			}
		}
	}
}
