namespace AlvoTro.Utility
{
    /// <summary>
    /// Generic handler for stack change events.
    /// </summary>
    public delegate void StackChangedEventHandler<T>(object sender, StackChangedEventArgs<T> e);
}
