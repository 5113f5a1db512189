/*
 * Carries messages for the user through one shared event. Each static helper builds a
 * NotifyUserEventArgs with its Type and fields, then raises OnNotification on the single Instance.
 * Without a subscriber, a message is dropped, and nothing queues it for later. Clear uses the same
 * path with type None, so listeners decide what clearing means.
 */
namespace AlvoTro
{
    /// <summary>
    /// Handlers get the NotifyUser instance as sender.
    /// </summary>
    public delegate void NotifyUserEventHandler(object sender, NotifyUserEventArgs args);

    /// <summary>
    /// One message for the user, with optional details, exception and link.
    /// </summary>
    public class NotifyUserEventArgs : EventArgs
    {
        public NotificationType Type { get; init; }
        public string Message { get; init; } = "";
        public string Details { get; init; } = "";
        public Exception? Exception { get; init; }
        public string? LinkText { get; init; }
        public Action? LinkAction { get; init; }
    }

    /// <summary>
    /// Hub of user notifications: the static methods raise OnNotification on the single Instance,
    /// which the app's notification bar listens to. Clear sends a notification of type None.
    /// </summary>
    public class NotifyUser
    {
        /// <summary>
        /// This is created once by the static initializer, and every helper raises through it.
        /// </summary>
        public static NotifyUser Instance { get; } = new NotifyUser();

        public event NotifyUserEventHandler? OnNotification;

        private static void notify(NotifyUserEventArgs args)
        {
            // Handlers run synchronously on the thread of the caller, one after another.
            Instance.OnNotification?.Invoke(Instance, args);
        }

        public static void Show(string message)
        {
            notify(new NotifyUserEventArgs { Type = NotificationType.Show, Message = message });
        }

        public static void Error(string message, Exception? e = null)
        {
            // Details holds the exception's message, or "" when no exception is given.
            notify(new NotifyUserEventArgs { Type = NotificationType.Error, Message = message, Details = e?.Message ?? "", Exception = e });
        }

        public static void Error(string message, string details)
        {
            // This overload sets Exception to null, so listeners get only the text.
            notify(new NotifyUserEventArgs { Type = NotificationType.Error, Message = message, Details = details });
        }

        public static void Success(string message)
        {
            notify(new NotifyUserEventArgs { Type = NotificationType.Success, Message = message });
        }

        public static void Success(string message, string linkText)
        {
            // LinkAction stays null here, so the link text comes with no action.
            notify(new NotifyUserEventArgs { Type = NotificationType.Success, Message = message, LinkText = linkText });
        }

        public static void Success(string message, string linkText, Action linkAction)
        {
            notify(new NotifyUserEventArgs { Type = NotificationType.Success, Message = message, LinkText = linkText, LinkAction = linkAction });
        }

        public static void Clear()
        {
            // Message and Details keep their "" defaults.
            notify(new NotifyUserEventArgs { Type = NotificationType.None });
        }
    }
}
