using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Common.Exceptions;
using Common.Logging;

namespace Common.Utility
{
    /// <summary>
    /// Provides generic lower overhead event interceptor that logs or rethrows
    /// all exceptions that occur in event handlers.  It supports delegates
    /// with up to five parameters, generic and non-generic delegates,
    /// virtual and non-virtual delegates, and static and non-static delegates.
    /// </summary>
    /// <remarks>
    /// The event delegate is passed to the constructor of a SafeEventDispatcher,
    /// which rewires the delegate to the intercepting method.  The Fire property
    /// then returns this delegate.
    /// </remarks>
    public class SafeEventDispatcher<T>
    {
        #region Constructors

        /// <summary>
        /// Takes the multicast event delegate whose subscribers are to be called one by one. If
        /// pLogAndSwallowException is false, handler exceptions are gathered and rethrown once all
        /// handlers have run.
        /// </summary>
        public SafeEventDispatcher(T pEventDelegate, bool pLogAndSwallowException)
        {
            mEventDelegate = pEventDelegate;
            mLogAndSwallowException = pLogAndSwallowException;

            // Second 'if' check is to minimize cost of locks on each 
            // instance creation.  Worst case scenario is that two
            // instances of the same class will see the missing 
            // wrapper delegate then get the lock and check again.
            if (sWrapperDel == null && pEventDelegate != null)
            {
                // The wrapper is static, so it is built once per closed type T, from the first
                // non-null delegate passed in. A null delegate never builds it.
                lock (sWrapperDelLock)
                {
                    if (sWrapperDel == null)
                    {
                        Interlocked.Exchange(ref sWrapperDel, GenerateWrapperDelegate(pEventDelegate));
                    }
                }
            }
        }

        /// <summary>
        /// Same as the primary constructor, but defaults to swallowing exceptions
        /// and logging them.
        /// </summary>
        public SafeEventDispatcher(T pEventDelegate) : this(pEventDelegate, true) { }

        #endregion

        #region Protected generation operations

        /// <summary>
        /// Builds a method shaped like T.Invoke with an extra leading SafeEventDispatcher&lt;T&gt;
        /// argument. Fire binds it to the instance, so invoking the event runs the Dispatch
        /// overload whose arity matches. It runs once per T from the static field initializer.
        /// </summary>
        protected static DynamicMethod GenerateEventMethod()
        {
            // Get the method info for T.Invoke, which we will substitute
            // our Dispatch() method for.
            MethodInfo invokeMi = typeof(T).GetMethod(
                "Invoke", 
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
                );

            ParameterInfo[] oInvokeParms = invokeMi.GetParameters();

            // Construct array of parameter types we will match our
            // invoke method against.
            Type[] oParmTypes = new Type[oInvokeParms.Length];
            int i = 0;
            foreach (ParameterInfo oParm in oInvokeParms)
            {
                oParmTypes[i] = oParm.ParameterType;
                ++i;
            }

            MethodInfo oFireMethod = null;

            // Locate the appropriate generic or nongeneric Dispatch 
            // method to invoke from our newly generated Fire wrapper-method.
            MemberInfo[] rgFireMethods = typeof(SafeEventDispatcher<T>).GetMember(
                "Dispatch*", 
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod
                );
            foreach (MethodInfo oFireMethodCan in rgFireMethods)
            {
                // Overloads are matched on parameter count alone, so T may have at most five
                // parameters. With more, oFireMethod stays null and the later IL emission fails.
                if (oFireMethodCan.Name.Equals("Dispatch") && oFireMethodCan.GetParameters().Length == oParmTypes.Length)
                {
                    if (oFireMethodCan.IsGenericMethod)
                    {
                        Type[] rgTypeVars = oFireMethodCan.GetGenericArguments();
                        oFireMethod = typeof(SafeEventDispatcher<T>).GetMethod(
                            "Dispatch", 
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                            null,
                            rgTypeVars,
                            null
                            );
                        // The generic Dispatch is closed over T's own parameter types, so the
                        // arguments pass straight through without conversion.
                        oFireMethod = oFireMethod.MakeGenericMethod(oParmTypes);
                    }
                    else
                    {
                        oFireMethod = typeof(SafeEventDispatcher<T>).GetMethod(
                            "Dispatch", 
                            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                            null,
                            Type.EmptyTypes, 
                            null
                            );
                    }
                    break;
                }
            }

            // Slot 0 is the instance that Fire binds through CreateDelegate(typeof(T), this). The
            // event parameters follow it, so a two-argument event gives three slots.
            Type[] oDynMethParamTypes = new Type[oParmTypes.Length + 1];
            oDynMethParamTypes[0] = typeof(SafeEventDispatcher<T>);
            i = 1;
            foreach (Type oParmType in oParmTypes)
            {
                oDynMethParamTypes[i] = oParmType;
                ++i;
            }

            // Construct Invoke() wrapper method that simply passes all
            // parameters through to the Dispatch() method.
            DynamicMethod mInvokeMethod = new DynamicMethod(
                typeof(T).FullName,
                invokeMi.ReturnType,
                oDynMethParamTypes,
                typeof(SafeEventDispatcher<T>),
                true
                );

            ILGenerator oGen = mInvokeMethod.GetILGenerator();
            oGen.Emit(OpCodes.Ldarg_0); // Load "this" argument
            i = 1;
            foreach (ParameterInfo oParam in oInvokeParms)
            {
                // Ldarg_S takes a one-byte index. That is enough here because at most six
                // arguments are loaded.
                oGen.Emit(OpCodes.Ldarg_S, i); // Load each parm
                ++i;
            }
            // Dispatch overloads are virtual, so Callvirt is used and overrides in derived
            // dispatchers are honoured.
            if (oFireMethod.IsAbstract || oFireMethod.IsVirtual)
            {
                oGen.Emit(OpCodes.Callvirt, oFireMethod);
            }
            else
            {
                oGen.Emit(OpCodes.Call, oFireMethod);
            }
            oGen.Emit(OpCodes.Ret);

            return mInvokeMethod;
        }

        /// <summary>
        /// Builds a delegate taking (Delegate target, event args...) that calls T.Invoke on the
        /// target. Dispatch uses it to call one invocation-list entry at a time without late-bound
        /// DynamicInvoke.
        /// </summary>
        protected Delegate GenerateWrapperDelegate(T pDelegate)
        {
            Delegate oTheEvent = pDelegate as Delegate;
            // T's own parameters, which a contravariant handler's method may widen.
            ParameterInfo[] oParams = typeof(T).GetMethod("Invoke").GetParameters();

            Type[] oParmTypes = new Type[oParams.Length];
            int i = 0;
            foreach (ParameterInfo oParm in oParams)
            {
                oParmTypes[i] = oParm.ParameterType;
                ++i;
            }
            MethodInfo oInvokeMethod = typeof(T).GetMethod("Invoke", oParmTypes);

            // Generate the Call() method and create 
            // a delegate instance bound to it
            Type[] oDynMethParamTypes = new Type[oParmTypes.Length + 1];
            oDynMethParamTypes[0] = typeof(Delegate);
            i = 1;
            foreach (Type oParmType in oParmTypes)
            {
                oDynMethParamTypes[i] = oParmType;
                ++i;
            }

            DynamicMethod oDynMethod = new DynamicMethod(
                typeof(T).FullName,
                oTheEvent.Method.ReturnType,
                oDynMethParamTypes,
                GetType(),
                true
                );

            ILGenerator oCallGen = oDynMethod.GetILGenerator();
            oCallGen.Emit(OpCodes.Ldarg_0); // Load target delegate
            i = 1;
            foreach (ParameterInfo oParam in oParams)
            {
                oCallGen.Emit(OpCodes.Ldarg_S, i);
                ++i;
            }

            if (oInvokeMethod.IsAbstract || oInvokeMethod.IsVirtual)
            {
                oCallGen.Emit(OpCodes.Callvirt, oInvokeMethod);
            }
            else
            {
                oCallGen.Emit(OpCodes.Call, oInvokeMethod);
            }
            oCallGen.Emit(OpCodes.Ret);

            // Picks the ParameterizedDelegate arity from the name: a two-parameter event gives
            // "...`3", one slot for the target Delegate plus two arguments. The assembly name is
            // appended so Type.GetType can resolve it.
            string sFullName = typeof(ParameterizedDelegate<>).FullName;
            sFullName = sFullName.Substring(0, sFullName.LastIndexOf('`') + 1)
                + (oParams.Length + 1).ToString()
                + ","
                + typeof(ParameterizedDelegate<>).Assembly.FullName
                ;

            Type oDelType = Type.GetType(sFullName);
            Type[] rgTypeVars = new Type[oDynMethParamTypes.Length];
            Array.Copy(oDynMethParamTypes, rgTypeVars, oDynMethParamTypes.Length);

            Type oGenericDelType = oDelType.MakeGenericType(rgTypeVars);
            Delegate oCallDel = oDynMethod.CreateDelegate(oGenericDelType);

            return oCallDel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the delegate that will invoke our wrapper.
        /// You can assign this delegate to an event and throw from it,
        /// and our wrapper will catch and log (or rethrow) any exceptions
        /// that result.
        /// </summary>
        public virtual T Fire
        {
            get
            {
                if (mEventInterceptorDelegate == null && sEventInterceptorMethod != null)
                {
                    // The interceptor delegate is created lazily and cached per instance. It stays
                    // null if the static method could not be generated.
                    mEventInterceptorDelegate = (T)((object)sEventInterceptorMethod.CreateDelegate(typeof(T), this));
                }
                return mEventInterceptorDelegate;
            }
        }

        #endregion

        #region Protected Dispatch operations

        /// <summary>
        /// The invocation list is snapshotted before calling, so each sink runs exactly once even
        /// if subscriptions change during dispatch. A null event delegate does nothing.
        /// </summary>
        protected virtual void Dispatch()
        {
            MulticastDelegate d = mEventDelegate as MulticastDelegate;
            if (d != null)
            {
                // If there are multiple sinks, we catch exceptions from any, but
                // don't allow any of them to thwart the invocation of all
                // of the others.  (No good way to pass exceptions back from
                // events unfortunately.)
                MulticastEventDispatchException eEx = null;
                Delegate[] rgDelegates = d.GetInvocationList();
                // The cast yields null if the cached wrapper was built for a different shape, so
                // the call below throws. Each sink's exception is then handled like any other.
                ParameterizedDelegate<Delegate> oDel = sWrapperDel as ParameterizedDelegate<Delegate>;
                foreach (Delegate dSink in rgDelegates)
                {
                    try
                    {
                        oDel(dSink);
                    }
                    catch (Exception e)
                    {
                        eEx = HandleException(eEx, e, dSink);
                    }
                }
                if (eEx != null)
                {
                    // Thrown only after every sink has run, and only in rethrow mode. In
                    // log-and-swallow mode eEx stays null.
                    throw eEx;
                }
            }
        }

        /// <summary>
        /// Same as the parameterless overload, for one-argument events.
        /// </summary>
        protected virtual void Dispatch<P1>(P1 pParm1)
        {
            MulticastDelegate d = mEventDelegate as MulticastDelegate;
            if (d != null)
            {
                MulticastEventDispatchException eEx = null;
                Delegate[] rgDelegates = d.GetInvocationList();
                ParameterizedDelegate<Delegate, P1> oDel = sWrapperDel as ParameterizedDelegate<Delegate, P1>;
                foreach (Delegate dSink in rgDelegates)
                {
                    try
                    {
                        oDel(dSink, pParm1);
                    }
                    catch (Exception e)
                    {
                        eEx = HandleException(eEx, e, dSink);
                    }
                }
                if (eEx != null)
                {
                    throw eEx;
                }
            }
        }

        /// <summary>
        /// Same pattern, for two-argument events.
        /// </summary>
        protected virtual void Dispatch<P1, P2>(P1 pParm1, P2 pParm2)
        {
            MulticastDelegate d = mEventDelegate as MulticastDelegate;
            if (d != null)
            {
                MulticastEventDispatchException eEx = null;
                Delegate[] rgDelegates = d.GetInvocationList();
                ParameterizedDelegate<Delegate, P1, P2> oDel = sWrapperDel as ParameterizedDelegate<Delegate, P1, P2>;
                foreach (Delegate dSink in rgDelegates)
                {
                    try
                    {
                        oDel(dSink, pParm1, pParm2);
                    }
                    catch (Exception e)
                    {
                        eEx = HandleException(eEx, e, dSink);
                    }
                }
                if (eEx != null)
                {
                    throw eEx;
                }
            }
        }

        /// <summary>
        /// Same pattern, for three-argument events.
        /// </summary>
        protected virtual void Dispatch<P1, P2, P3>(P1 pParm1, P2 pParm2, P3 pParm3)
        {
            MulticastDelegate d = mEventDelegate as MulticastDelegate;
            if (d != null)
            {
                MulticastEventDispatchException eEx = null;
                Delegate[] rgDelegates = d.GetInvocationList();
                ParameterizedDelegate<Delegate, P1, P2, P3> oDel = sWrapperDel as ParameterizedDelegate<Delegate, P1, P2, P3>;
                foreach (Delegate dSink in rgDelegates)
                {
                    try
                    {
                        oDel(dSink, pParm1, pParm2, pParm3);
                    }
                    catch (Exception e)
                    {
                        eEx = HandleException(eEx, e, dSink);
                    }
                }
                if (eEx != null)
                {
                    throw eEx;
                }
            }
        }

        /// <summary>
        /// Same pattern, for four-argument events.
        /// </summary>
        protected virtual void Dispatch<P1, P2, P3, P4>(P1 pParm1, P2 pParm2, P3 pParm3, P4 pParm4)
        {
            MulticastDelegate d = mEventDelegate as MulticastDelegate;
            if (d != null)
            {
                MulticastEventDispatchException eEx = null;
                Delegate[] rgDelegates = d.GetInvocationList();
                ParameterizedDelegate<Delegate, P1, P2, P3, P4> oDel = sWrapperDel as ParameterizedDelegate<Delegate, P1, P2, P3, P4>;
                foreach (Delegate dSink in rgDelegates)
                {
                    try
                    {
                        oDel(dSink, pParm1, pParm2, pParm3, pParm4);
                    }
                    catch (Exception e)
                    {
                        eEx = HandleException(eEx, e, dSink);
                    }
                }
                if (eEx != null)
                {
                    throw eEx;
                }
            }
        }

        /// <summary>
        /// Same pattern, for five-argument events. This is the largest arity the generator can
        /// match.
        /// </summary>
        protected virtual void Dispatch<P1, P2, P3, P4, P5>(P1 pParm1, P2 pParm2, P3 pParm3, P4 pParm4, P5 pParm5)
        {
            MulticastDelegate d = mEventDelegate as MulticastDelegate;
            if (d != null)
            {
                MulticastEventDispatchException eEx = null;
                Delegate[] rgDelegates = d.GetInvocationList();
                ParameterizedDelegate<Delegate, P1, P2, P3, P4, P5> oDel = sWrapperDel as ParameterizedDelegate<Delegate, P1, P2, P3, P4, P5>;
                foreach (Delegate dSink in rgDelegates)
                {
                    try
                    {
                        oDel(dSink, pParm1, pParm2, pParm3, pParm4, pParm5);
                    }
                    catch (Exception e)
                    {
                        eEx = HandleException(eEx, e, dSink);
                    }
                }
                if (eEx != null)
                {
                    throw eEx;
                }
            }
        }

        #endregion

        #region Protected utility operations

        /// <summary>
        /// Handles a thrown exception.  It first logs it to the indicated log,
        /// then checks whether "log and swallow" mode is enabled or not.  If it is,
        /// that's all we do and we return immediately.  If not, we create the multicast event
        /// exception "container" if necessary and add/append the exception to it.
        /// </summary>
        protected MulticastEventDispatchException HandleException(MulticastEventDispatchException pEventEx, Exception pEx, Delegate pHandler)
        {
            string sMsg = String.Format(
                "Fire() exception invoking {0}.{1} handler",
                pHandler.Target,
                pHandler.Method.Name
                );

            // Every handler failure is logged, whether it is swallowed or rethrown.
            cLog.Error(sMsg, pEx);

            if (!mLogAndSwallowException)
            {
                if (pEventEx == null)
                {
                    // The container is created on the first failure and then reused, so one
                    // exception carries every handler's error.
                    pEventEx = new MulticastEventDispatchException("Fire() exception");
                }
                pEventEx.Add(pEx);
            }

            return pEventEx;
        }

        #endregion

        private T mEventDelegate;

        private bool mLogAndSwallowException;

        private T mEventInterceptorDelegate;

        private static readonly ILog cLog = LogFactory.GetLogger(typeof(SafeEventDispatcher<T>));

        /// <summary>
        /// Shared by all instances of the same T. It is written once under sWrapperDelLock.
        /// </summary>
        private static Delegate sWrapperDel = null;

        private static object sWrapperDelLock = new object();

        /// <summary>
        /// Initialised before any constructor runs. Its generation depends only on T, not on any
        /// instance.
        /// </summary>
        private static DynamicMethod sEventInterceptorMethod = GenerateEventMethod();
    }
}
