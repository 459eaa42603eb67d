namespace VALMEBEX
{
    /// <summary>
    /// The type of every callback in the library: one argument, no result.
    /// </summary>
    public delegate void SingleAction<T>(T arg);
}
