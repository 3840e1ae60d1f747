/*
 * Converts a configuration string into a value of type T.
 */
using System;

namespace Common.Configuration
{
	public interface IStringConverter<T>
	{
		T Convert(String pValue);
	}
}
