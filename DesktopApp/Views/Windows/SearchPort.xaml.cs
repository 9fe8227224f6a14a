/*
 * Window code-behind that creates its own SearchPortViewModel and forwards the window's Closing
 * event to the view model's ClosingCommand. It closes itself when the view model raises
 * PropertyChanged with the name "RequestClose".
 */
using DesktopApp.ViewModels.Windows;
using System.Windows;
using Wpf.Ui.Controls;

namespace DesktopApp.Views.Windows
{
    /// <summary>
    /// Interaction logic for SearchPort.xaml
    /// </summary>
    public partial class SearchPort : FluentWindow
    {
        private bool _isInitialized = false;
        public SearchPortViewModel ViewModel
        {
            get
            {
                return (this.DataContext as SearchPortViewModel)!;
            }
        }

        public SearchPort()
        {
            if (!_isInitialized)
            {
                this.InitializeComponent();
                this.DataContext = new SearchPortViewModel();
                Closing += (s, e) => ViewModel.ClosingCommand.Execute(e);
                _isInitialized = true;
                // The property name is matched by exact string, so renaming it in the view model
                // would stop the window from closing.
                this.ViewModel.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "RequestClose")
                    {
                        // Close runs through the application dispatcher, so a notification raised
                        // off the UI thread still closes the window on the UI thread, which then
                        // raises Closing and runs ClosingCommand.
                        Application.Current.Dispatcher.Invoke(() => this.Close());
                    }
                };
            }
        }
    }
}
