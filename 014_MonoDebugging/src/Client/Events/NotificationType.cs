namespace Mono.Debugging.Client.Events
{
    /// <summary>
    /// Provided to <see cref="DebuggerSession.OnDebuggerNotification"/> event handlers
    /// and specifies its message type.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Indicates the informative notification.
        /// </summary>
        Info = 0,

        /// <summary>
        /// Indicates the warning.
        /// </summary>
        Warning = 1,

        /// <summary>
        /// Indicates the error notification.
        /// </summary>
        Error = 2
    }
}
