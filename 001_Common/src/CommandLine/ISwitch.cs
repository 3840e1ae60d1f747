/*
 * Declares the contracts for command-line switches. A switch has a name, aliases, required or
 * optional usage and a value type. It turns text into an ISwitchValue through Parse, CreateDefault
 * and Validate. Typed and enum-backed forms extend it.
 */
using Common.Patterns.Describable;

namespace Common.CommandLine
{
	public enum SwitchDescriptionTopic
	{
		Name,
		General,
		Usage,
		DefaultValue,
		Validation,
		Alias,
		Switch
	}

	public enum SwitchUsage
	{
		Required,
		Optional
	}

	public interface ISwitch : IDescribable
	{
		string Name { get; }
		SwitchUsage Usage { get; }
		System.Type SwitchValueType { get; }
		System.Collections.Generic.IList<string> Aliases {get;}
		ISwitchValue Parse(string pValue);
		ISwitchValue CreateDefault();
		void Validate(ISwitchValue pValue);
	}

	/// <summary>
	/// A switch whose parsed values are of type T.
	/// </summary>
	public interface ISwitch<T> : ISwitch
	{
		T DefaultValue { get; }
	}

	public interface ISwitchEnum : ISwitch, IDescribable
	{
		System.Type EnumType { get; }
	}
}
