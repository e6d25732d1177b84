namespace xCapture.Wpf
{
    /// <summary>
    /// A parameterless delegate for Dispatcher.BeginInvoke.
    /// </summary>
    public delegate void Invoker();
}
