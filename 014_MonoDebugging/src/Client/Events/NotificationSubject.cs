namespace Mono.Debugging.Client.Events
{
    /// <summary>
    /// Provided to <see cref="DebuggerSession.OnDebuggerNotification"/> event handlers
    /// and specifies additional data for a notification.
    /// </summary>
    public enum NotificationSubject
    {
        /// <summary>
        /// Indicates that the notification content provides enough information
        /// in order to be completely descriptive.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Indicates a connection error, which can be either an operation timeout
        /// while initially connecting to a debuggee, or when the debugging session
        /// is already established and the connection is highly likely to drop.
        /// </summary>
        ConnectionError = 1,

        /// <summary>
        /// Indicates an unexpected debugger backend initialization error.
        /// </summary>
        StartupError = 2,

        /// <summary>
        /// Indicates that the debugger process should be elevated in order to be
        /// able to connect to the debuggee process.
        /// </summary>
        StartupElevationRequiredError = 3
    }
}
