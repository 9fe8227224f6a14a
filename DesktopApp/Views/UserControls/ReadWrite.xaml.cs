/*
 * Code-behind that gives the control a new ReadWriteViewModel as its data context before loading
 * the markup, so bindings resolve against it, and exposes it through ViewModel.
 */
using DesktopApp.ViewModels.UserControls;

namespace DesktopApp.Views.UserControls
{
    /// <summary>
    /// Interaction logic for ReadWrite.xaml
    /// </summary>
    public partial class ReadWrite
    {
        public ReadWriteViewModel ViewModel
        {
            get
            {
                // Returns null, despite the null-forgiving operator, if the data context is later
                // replaced with another type.
                return (this.DataContext as ReadWriteViewModel)!;
            }
        }

        public ReadWrite()
        {
            this.DataContext = new ReadWriteViewModel();
            InitializeComponent();
        }
    }
}
