/*
 * Code-behind for the instrument copy window; its constructor loads the XAML and assigns a new
 * InstrumentCopyViewModel as data context.
 */
using DesktopApp.Services;
using DesktopApp.ViewModels.Windows;
using System.Threading.Channels;
using System.Windows.Controls;

namespace DesktopApp.Views.Windows;

/// <summary>
/// Interaction logic for InstrumentCopy.xaml
/// </summary>
public partial class InstrumentCopy
{
    private bool _isInitialized = false;
    /// <summary>
    /// This cast assumes the data context is still the InstrumentCopyViewModel set in the
    /// constructor.
    /// </summary>
    public InstrumentCopyViewModel ViewModel
    {
        get => (InstrumentCopyViewModel)this.DataContext;
    }

    public InstrumentCopy()
    {
        if (!_isInitialized)
        {
            InitializeComponent();
            this.DataContext = new InstrumentCopyViewModel();
            _isInitialized = true;
        }

    }
}
