/*
 * Code-behind for a list page view that runs its view model's search command when Enter is
 * released in the element wired to Search_KeyUp.
 */
using Avalonia.Controls;
using Avalonia.Input;
using GarviNex.Repository.ViewModels;

namespace GarviNex.Repository.Views
{
    public partial class ControlProfileListPageView : View<ControlProfileListPageViewModel>
    {
        public ControlProfileListPageView()
        {
            this.InitializeComponent();
        }

        public void Search_KeyUp(object sender, KeyEventArgs args)
        {
            // Other keys are ignored, so typing does not search on every keystroke.
            if (args.Key == Key.Enter)
            {
                ViewModel.SearchCommand();
            }
        }
    }
}
