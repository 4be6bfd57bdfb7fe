namespace Jalledex
{
    /// <summary>
    /// Lists the states a timer can be in.
    /// </summary>
    public enum TimerState {Idle,Running,Paused,Stopped}
    /// <summary>
    /// Says which Unity update callback a timer's time is counted in.
    /// </summary>
    public enum TimerUpdateMode { Update, LateUpdate, FixedUpdate }
}
