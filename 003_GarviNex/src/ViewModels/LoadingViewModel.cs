/*
 * View model that adds nothing to its base beyond passing the platform on.
 */
using AlvoTro.Platform;

namespace GarviNex.ViewModels
{
    public class LoadingViewModel : ViewModelBase
    {
        public LoadingViewModel(IPlatform platform) : base(platform)
        {
        }
    }
}
