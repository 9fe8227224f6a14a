/*
 * Code-behind for a graph tab that builds its view model from the named graphPlot and treeView
 * elements and keeps the injected device manager service. It also numbers the DataGrid's rows in
 * their headers and refreshes the grid's items when Delete is pressed.
 */
using DesktopApp.Contracts.Services;
using DesktopApp.Models;
using DesktopApp.ViewModels.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace DesktopApp.Views.UserControls
{
    public partial class TabGraph
    {
        public TabGraphViewModel ViewModel
        {
            get
            {
                return (this.DataContext as TabGraphViewModel)!;
            }
        }

        private readonly IDeviceManagerService _deviceManagerService;
        private bool _isInitialized = false;
        public TabGraph(IDeviceManagerService deviceManagerService)
        {
            if (!_isInitialized)
            {
                this.InitializeComponent();
                // The view model takes graphPlot and treeView, which exist only after
                // InitializeComponent, so this call must stay after it.
                this.DataContext = new TabGraphViewModel(graphPlot, treeView);
                _deviceManagerService = deviceManagerService;
                _isInitialized = true;
            }
        }

        private void DG_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row shows "1", the tenth "10".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        private void DG_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Runs on the grid's dispatcher and ignores any exception from Refresh. e.Handled
                // is not set, so the grid still receives the Delete key.
                DG.Dispatcher.Invoke(() => 
                {
                    try
                    {
                        this.DG.Items.Refresh();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
    }
}
