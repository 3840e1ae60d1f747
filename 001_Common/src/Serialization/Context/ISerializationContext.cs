using System;

namespace Common.Serialization.Context
{
    /// <summary>
    /// What a serialization context scope reports outside any scope, and inside one.
    /// </summary>
    public enum SerializationState
    {
        eNone,
        eSerializing,
        eDeserializing
    }

    /// <summary>
    /// Runs when the outermost context of a scope is disposed.
    /// </summary>
    public delegate void ExitContextScopeFinalizer();

    /// <summary>
    /// The context a SerializationContextScope pushes: its state, user data and exit finalizers.
    /// The scope disposes it on exit, which runs the finalizers of the outermost context.
    /// </summary>
    public interface ISerializationContext : IDisposable
    {
        SerializationState State { get; }
        void SetData<T>(object pKey, T pData);
        T GetData<T>(object pKey);
        void AddExitFinalizer(object pKey, ExitContextScopeFinalizer pFinalizerDelegate);
        bool RemoveExitFinalizer(object pKey);
    }
}
