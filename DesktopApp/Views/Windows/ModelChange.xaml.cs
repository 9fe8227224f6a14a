/*
 * Code-behind for the model change window; its constructor loads the XAML and assigns a new
 * ModelChangeViewModel as data context.
 */
using DesktopApp.ViewModels.Windows;
using TalvilioDBase;
using System.Threading.Channels;
using System.Windows.Controls;

namespace DesktopApp.Views.Windows;

/// <summary>
/// Interaction logic for ModelChange.xaml
/// </summary>
public partial class ModelChange
{
    private bool _isInitialized = false;
    /// <summary>
    /// This property reads the data context back as the view model the constructor assigned.
    /// </summary>
    public ModelChangeViewModel ViewModel { get => (ModelChangeViewModel)this.DataContext; }

    public ModelChange()
    {
        if (!_isInitialized)
        {
            InitializeComponent();
            DataContext = new ModelChangeViewModel();
            _isInitialized = true;
        }
                
    }
  
}
