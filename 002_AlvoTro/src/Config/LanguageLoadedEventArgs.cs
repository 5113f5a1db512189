/*
 * Tells handlers whether a language load succeeded and, when one is given, the localization
 * service it produced; otherwise the service is null.
 */
using System.Reflection.PortableExecutable;

namespace AlvoTro.Config
{
    public class LanguageLoadedEventArgs
    {
        public bool Success;
        public LocalizationService? LocalizationService;
        public LanguageLoadedEventArgs(bool success, LocalizationService? service = null)
        {
            Success = success;
            LocalizationService = service;
        }
    }
}
