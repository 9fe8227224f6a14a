/*
 * Code-behind for a window whose data context is a new CommErrorViewModel and which numbers the
 * rows of its data grid as they load.
 */
using DesktopApp.ViewModels.Windows;
using System.Windows.Controls;

namespace DesktopApp.Views.Windows;

/// <summary>
/// Interaction logic for CommError.xaml
/// </summary>
public partial class CommError
{
    private bool _isInitialized = false;
    public CommErrorViewModel ViewModel { get => (CommErrorViewModel)this.DataContext; }

    public CommError()
    {
        if (!_isInitialized)
        {
            InitializeComponent();
            this.DataContext = new CommErrorViewModel();
            _isInitialized = true;
        }
                
    }

    private void DG_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        // GetIndex is zero-based, so the header shows a 1-based row number: the row at index 0
        // gets "1" and the row at index 4 gets "5".
        e.Row.Header = (e.Row.GetIndex() + 1).ToString();
    }
}
