/*
 * Kinds of notification, with None as the zero default.
 */
using AlvoTro;

namespace AlvoTro
{
    public enum NotificationType
    {
        None,
        Show,
        Error,
        Success
    }
}
