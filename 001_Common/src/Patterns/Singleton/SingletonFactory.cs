using System;

namespace Common.Patterns.Singleton
{
  /// <typeparam name="INSTANCE_TYPE">The <see cref="INSTANCE_TYPE"/></typeparam>
  public abstract class SingletonFactory<INSTANCE_TYPE>
  {
    /// <summary>
    /// The CreateInstance
    /// </summary>
    /// <returns>The <see cref="INSTANCE_TYPE"/></returns>
    public abstract INSTANCE_TYPE CreateInstance();
  }

  /// <typeparam name="INSTANCE_TYPE">The <see cref="INSTANCE_TYPE"/></typeparam>
  public class DefaultSingletonFactory<INSTANCE_TYPE> : SingletonFactory<INSTANCE_TYPE>
    where INSTANCE_TYPE : new()
  {
    /// <summary>
    /// The CreateInstance
    /// </summary>
    /// <returns>The <see cref="INSTANCE_TYPE"/></returns>
    public override INSTANCE_TYPE CreateInstance()
    {
      // Only a value type has a non-null default, so it is returned zero-filled without running a
      // constructor. Reference types go on to Activator.
      if (default(INSTANCE_TYPE) != null)
        return default(INSTANCE_TYPE);

      return Activator.CreateInstance<INSTANCE_TYPE>();
    }
  }

  /// <typeparam name="INSTANCE_TYPE">The <see cref="INSTANCE_TYPE"/></typeparam>
  public class ActivatorSingletonFactory<INSTANCE_TYPE> : SingletonFactory<INSTANCE_TYPE>
    where INSTANCE_TYPE : class
  {
    /// <summary>
    /// The CreateInstance
    /// </summary>
    /// <returns>The <see cref="INSTANCE_TYPE"/></returns>
    public override INSTANCE_TYPE CreateInstance()
    {
      // Passing true lets a private or protected parameterless constructor be used. A type without
      // a parameterless constructor throws MissingMethodException.
      return Activator.CreateInstance(typeof(INSTANCE_TYPE), true) as INSTANCE_TYPE;
    }
  }
}
