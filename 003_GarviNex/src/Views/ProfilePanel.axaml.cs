#pragma warning disable 1591

namespace GarviNex.Views {
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Media;
    using Avalonia.Media.Imaging;
    using Avalonia.Styling;
    using GarviNex.Repository.Views;
    using GarviNex.ViewModels;
    
    
    /// <summary>
    /// ProfilePanel
    /// </summary>
    public partial class ProfilePanel : global::Avalonia.Controls.UserControl {
        
        /// <summary>
        /// Builds the controls declared in ProfilePanel's XAML; this class adds no logic.
        /// </summary>
        public ProfilePanel() {
            this.InitializeComponent();
        }
    }
}
