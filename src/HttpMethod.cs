namespace VALMEBEX
{
    /// <summary>
    /// The request methods HttpRequestArgs.Method can take.
    /// </summary>
    public enum HttpMethod
    {
        Get,
        Post
    }
}
