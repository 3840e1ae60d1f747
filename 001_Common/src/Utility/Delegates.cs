/*
 * Generic delegate types: handlers of one to six arguments with no result, and functions of zero
 * to two arguments that return a value.
 */
namespace Common.Utility
{
    // SafeEventDispatcher loads ParameterizedDelegate`N by name, so every arity keeps this name.
    public delegate void ParameterizedDelegate<T1>(T1 p1);
    public delegate void ParameterizedDelegate<T1, T2>(T1 p1, T2 p2);
    public delegate void ParameterizedDelegate<T1, T2, T3>(T1 p1, T2 p2, T3 p3);
    public delegate void ParameterizedDelegate<T1, T2, T3, T4>(T1 p1, T2 p2, T3 p3, T4 p4);
    public delegate void ParameterizedDelegate<T1, T2, T3, T4, T5>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5);
    public delegate void ParameterizedDelegate<T1, T2, T3, T4, T5, T6>(T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6);

    /// <summary>
    /// The return type comes first among the type parameters, unlike Func, where it comes last.
    /// </summary>
    public delegate TReturn ParameterlessReturnDelegate<TReturn>();
    public delegate TReturn ParameterizedReturnDelegate<TReturn, TParam>(TParam p);
    public delegate TReturn ParameterizedReturnDelegate<TReturn, TParam1, TParam2>(TParam1 p1, TParam2 p2);
}
