/*
 * Carries whether a configuration load succeeded to event handlers.
 */
namespace AlvoTro.Config
{
    public class ConfigLoadedEventArgs
    {
        public bool Success;
        public ConfigLoadedEventArgs(bool success)
        {
            Success = success;
        }
    }
}
