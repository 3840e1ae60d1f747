namespace Common.Patterns.Singleton
{
  /// <typeparam name="INSTANCE_TYPE">The <see cref="INSTANCE_TYPE"/></typeparam>
  /// <typeparam name="FACTORY_TYPE">The <see cref="FACTORY_TYPE"/></typeparam>
  public abstract class Singleton<INSTANCE_TYPE, FACTORY_TYPE>
    where FACTORY_TYPE : SingletonFactory<INSTANCE_TYPE>, new()
  {
    /// <summary>
    /// The Instance
    /// </summary>
    public static INSTANCE_TYPE Instance
    {
      // Reading Instance first runs the static constructor, so the object exists before any caller
      // sees it.
      get { return sInstance; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Singleton{INSTANCE_TYPE, FACTORY_TYPE}"/> class.
    /// </summary>
    static Singleton()
    {
      // A static constructor runs once per closed generic type. Each INSTANCE_TYPE and
      // FACTORY_TYPE pair therefore holds its own instance. If the factory throws, later accesses
      // fail with TypeInitializationException.
      FACTORY_TYPE lSingletonFactory = new FACTORY_TYPE();
      sInstance = lSingletonFactory.CreateInstance();
    }

    private static INSTANCE_TYPE sInstance;
  }

  /// <typeparam name="INSTANCE_TYPE">The <see cref="INSTANCE_TYPE"/></typeparam>
  public abstract class Singleton<INSTANCE_TYPE> : Singleton<INSTANCE_TYPE, DefaultSingletonFactory<INSTANCE_TYPE>>
    where INSTANCE_TYPE : new()
  {
  }

  /// <typeparam name="INSTANCE_TYPE">The <see cref="INSTANCE_TYPE"/></typeparam>
  public abstract class SingletonNonPublicCtor<INSTANCE_TYPE> : Singleton<INSTANCE_TYPE, ActivatorSingletonFactory<INSTANCE_TYPE>>
    where INSTANCE_TYPE : class
  {
  }

  /// <typeparam name="INSTANCE_TYPE">The <see cref="INSTANCE_TYPE"/></typeparam>
  /// <typeparam name="FACTORY_TYPE">The <see cref="FACTORY_TYPE"/></typeparam>
  public abstract class LazySingleton<INSTANCE_TYPE, FACTORY_TYPE>
    where INSTANCE_TYPE : class
    where FACTORY_TYPE : SingletonFactory<INSTANCE_TYPE>, new()
  {
    /// <summary>
    /// The Instance
    /// </summary>
    public static INSTANCE_TYPE Instance
    {
      get { return sInitializer.Instance; }
    }

    /// <summary>
    /// The factory is created inside the delegate, so nothing is built until the delegate is
    /// invoked.
    /// </summary>
    private static LazyInitializer<INSTANCE_TYPE> sInitializer = new LazyInitializer<INSTANCE_TYPE>(() =>
      {
        FACTORY_TYPE lSingletonFactory = new FACTORY_TYPE();
        return lSingletonFactory.CreateInstance();
      });
  }

  /// <typeparam name="INSTANCE_TYPE">The <see cref="INSTANCE_TYPE"/></typeparam>
  public abstract class LazySingleton<INSTANCE_TYPE> : LazySingleton<INSTANCE_TYPE, DefaultSingletonFactory<INSTANCE_TYPE>>
    where INSTANCE_TYPE : class, new()
  {
  }
}
