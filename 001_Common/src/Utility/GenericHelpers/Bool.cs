namespace Common.Utility.GenericHelpers
{
    // Define a class hierarchy for Bool giving
    // it two final subtypes: True and False
    public abstract class Bool
    {
        /// <summary>
        /// Lets a truth value be carried by a type, True or False, and also read at run time
        /// through Value.
        /// </summary>
        public abstract bool Value { get; }
    }

    public sealed class True : Bool
    {
        public override bool Value
        {
            get { return true; }
        }
    }

    public sealed class False : Bool
    {
        public override bool Value
        {
            get { return false; }
        }
    }
}
