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
        
        public ProfilePanel() {
            this.InitializeComponent();
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.4.0")]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        public void InitializeComponent(bool loadXaml = true) {
            if (loadXaml) {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
