using System;

namespace Common.Configuration
{
	/// <summary>
	/// The shared converters of the settings readers; malformed text throws the parse's exception.
	/// </summary>
	public static class StringConverters
	{
		public static readonly IStringConverter<bool> ToBool = new DelegateConverter<bool>(bool.Parse);
		public static readonly IStringConverter<int> ToInt = new DelegateConverter<int>(int.Parse);
		public static readonly IStringConverter<TimeSpan> ToTimeSpan = new DelegateConverter<TimeSpan>(TimeSpan.Parse);

		private class DelegateConverter<T> : IStringConverter<T>
		{
			private readonly Func<string, T> mParse;

			public DelegateConverter(Func<string, T> pParse)
			{
				mParse = pParse;
			}

			public T Convert(String pValue)
			{
				return mParse(pValue);
			}
		}
	}

	/// <summary>
	/// Converts an enum member's name or its number.
	/// </summary>
	public class StringToEnumConverter<T> : IStringConverter<T> where T : struct
	{
		public static readonly StringToEnumConverter<T> Instance = new StringToEnumConverter<T>();

		public T Convert(String pValue)
		{
			return (T)Enum.Parse(typeof(T), pValue);
		}
	}
}
