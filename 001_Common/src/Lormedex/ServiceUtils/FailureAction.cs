/*
 * Pairs a service recovery action with a delay value. A default instance means no action and a
 * zero delay.
 */
using System;
using System.ServiceProcess;

namespace Lormedex.ServiceUtils
{
  public class FailureAction
  {
    private RecoverAction type = RecoverAction.Nothing;
    private int delay = 0;
    public FailureAction()
      : base()
    {
    }

    /// <summary>
    /// Both values are stored exactly as given; the delay is not range-checked.
    /// </summary>
    public FailureAction(RecoverAction actionType, int actionDelay)
    {
      this.type = actionType;
      this.delay = actionDelay;
    }

    /// <summary>
    /// The Type
    /// </summary>
    public RecoverAction Type
    {
      get { return type; }
      set { type = value; }
    }
    /// <summary>
    /// The Delay
    /// </summary>
    public int Delay
    {
      get { return delay; }
      set { delay = value; }
    }
  }
}
