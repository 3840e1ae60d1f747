/*
 * Validation callbacks for parsed switch values, in untyped and typed form.
 */
namespace Common.CommandLine
{
	public interface ISwitchValidator
	{
		void Validate(ISwitchValue pValue);
	}

	public interface ISwitchValidator<T>
	{
		void Validate(ISwitchValue<T> pValue);
	}
}
