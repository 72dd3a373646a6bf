namespace DRAVEVIO.Robotics.Paint
{
    /// <summary>
    /// Handler without arguments.
    /// </summary>
    public delegate void Handler();

    /// <summary>
    /// Handler that gets its sender.
    /// </summary>
    public delegate void Handler<T>(T sender);

    /// <summary>
    /// Handler that gets its sender and a value.
    /// </summary>
    public delegate void Handler<T1, T2>(T1 sender, T2 value);
}
