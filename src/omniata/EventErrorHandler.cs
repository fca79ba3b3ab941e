namespace omniata
{
    /// <summary>
    /// Same shape as Zaltebex.ErrorHandler, yet a distinct type, so neither converts to the other.
    /// </summary>
    public delegate void ErrorHandler(string message, int ms);
}
