namespace Common.Patterns.Describable
{
    /// <summary>
    /// An object that writes its own description topics to a writer.
    /// </summary>
    public interface IDescribable
    {
        void Describe(IDescriptionWriter pWriter);
    }

    public interface IDescriptionWriter
    {
        void Write<T>(string pTopic, T pValue);
    }

    /// <summary>
    /// A writer with its own handling for values of type T.
    /// </summary>
    public interface IDescriptionWriter<T> : IDescriptionWriter
    {
        void Write(string pTopic, T pValue);
    }
}
