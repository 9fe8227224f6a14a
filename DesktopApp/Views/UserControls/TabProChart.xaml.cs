/*
 * Code-behind for a chart tab, plus a DataGrid subclass that builds its own columns. The axis text
 * boxes accept numeric keystrokes; on Enter each box parses its text and pushes YMin, YMax, YDiv,
 * TopMargin or BottomMargin into a view model built around the proGraphPlot element. Mouse-wheel
 * input over the combo box is swallowed. ProChartDataGrid rebuilds its columns from the first item
 * of each new ItemsSource: one column for each ProStep in each ObservableCollection<ProStep>
 * property, bound two-way to that step's DisplayValue.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DesktopApp.ViewModels.UserControls;
using System.Linq;
using TalvilioDBase;
using DesktopApp.Contracts.Services;

namespace DesktopApp.Views.UserControls
{
    public partial class TabProChart : UserControl
    {
        #region InMember
        private readonly IDeviceManagerService _deviceManagerService;
        private bool _isInitialized;
        #endregion

        public TabProChartViewModel ViewModel => (TabProChartViewModel)DataContext;

        public TabProChart(IDeviceManagerService deviceManagerService)
        {
            if (!_isInitialized)
            {
                InitializeComponent();
                // The view model receives the plot element created from XAML, so
                // InitializeComponent must run before this line.
                DataContext = new TabProChartViewModel(proGraphPlot);
                _deviceManagerService = deviceManagerService; // 공유 서비스 저장
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Tests only the typed chunk, allowing digits, '-' and one '.'.
        /// </summary>
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            if (!Regex.IsMatch(e.Text, @"^-?[0-9]*(?:\.[0-9]*)?$"))
            {
                e.Handled = true;
            }
        }

        private void yMin_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox? tb = (TextBox)sender;
            // Only Enter applies the value; other keys leave the view model untouched.
            if (e.Key == Key.Enter)
            {
                double result = double.NaN;
                // If the text does not parse, the property keeps its old value and the text is
                // left as typed.
                if (double.TryParse(tb.Text, out result))
                {
                    ViewModel.YMin = result;
                }
                // Called on the UI thread, Invoke runs at once, clearing the selection and putting
                // the caret at the end.
                this.Dispatcher.Invoke(() => tb.Select(tb.Text.Length, 0));
            }
        }

        private void yMax_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Enter)
            {
                double result = double.NaN;
                if (double.TryParse(tb.Text, out result))
                {
                    ViewModel.YMax = result;
                }
                this.Dispatcher.Invoke(() => tb.Select(tb.Text.Length, 0));
            }
        }

        private void yDiv_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Enter)
            {
                double result = double.NaN;
                if (double.TryParse(tb.Text, out result))
                {
                    ViewModel.YDiv = result;
                }
                this.Dispatcher.Invoke(() => tb.Select(tb.Text.Length, 0));
            }
        }

        private void yTopMargin_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Enter)
            {
                double result = double.NaN;
                if (double.TryParse(tb.Text, out result))
                {
                    ViewModel.TopMargin = result;
                }
                this.Dispatcher.Invoke(() => tb.Select(tb.Text.Length, 0));
            }
        }

        private void yBottomMargin_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.Key == Key.Enter)
            {
                double result = double.NaN;
                if (double.TryParse(tb.Text, out result))
                {
                    ViewModel.BottomMargin = result;
                }
                this.Dispatcher.Invoke(() => tb.Select(tb.Text.Length, 0));
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Placeholder
        }

        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the preview event handled keeps the wheel from changing the combo's
            // selection.
            e.Handled = true;
        }
    }

    /// <summary>
    /// 데이터그리드
    /// </summary>
    /// 
    public class ProChartDataGrid : Wpf.Ui.Controls.DataGrid
    {
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // A null or empty source leaves the existing columns in place, since nothing is
            // cleared until a first item is found.
            if (newValue != null)
            {
                var enumerator = newValue.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    this.Columns.Clear();
                    var firstItem = enumerator.Current;
                    // Only the first item decides the columns, so later items with more steps get
                    // no extra columns.
                    var properties = firstItem.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.CanRead);
                    foreach (var prop in properties)
                    {
                        // The match is on the exact property type; other properties produce no
                        // column.
                        if (typeof(ObservableCollection<ProStep>) == prop.PropertyType)
                        {
                            var enumerated = (prop.GetValue(firstItem) as ObservableCollection<ProStep>).Select((item, index) => new { item, index });
                            foreach (var x in enumerated)
                            {
                                // For a property named P, the step at index 2 binds to
                                // "P[2].ItemPara.DisplayValue".
                                string path = prop.Name + $"[{x.index}].ItemPara.DisplayValue";
                                // Star width 50 on every column makes them share the width
                                // equally, and PropertyChanged pushes each edit to the step at
                                // once.
                                this.Columns.Add(new System.Windows.Controls.DataGridTextColumn
                                {
                                    Header = x.item.StepName,
                                    Binding = new System.Windows.Data.Binding
                                    {
                                        Path = new PropertyPath(path),
                                        Mode = System.Windows.Data.BindingMode.TwoWay,
                                        NotifyOnTargetUpdated = true,
                                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                    },
                                    Width = new DataGridLength(50, DataGridLengthUnitType.Star)
                                });
                            }
                        }
                    }
                }
            }
        }

        public ProChartDataGrid() : base()
        {
        }
    }
}
