/*
 * Holds the state of the program-chart tab. Setting ActiveDevice subscribes to that device's
 * property changes, builds the monitor data and monitor control that match its model code, and
 * points the data at the selected unit. Later changes to the device's ProGraphDevFlagSelected
 * re-point the same data object. Each change to the Y limits, step or margins re-applies the axis
 * to the shared plot and redraws it.
 */
using System.ComponentModel;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopApp.Models;
using MivevelIntegrated.Models;
using DesktopApp.Views.UserControls.MonitorControls;
using ScottPlot.WPF;

namespace DesktopApp.ViewModels.UserControls;

/// <summary>
/// The program-chart tab: the model's monitor control for the unit chosen in ProGraphDevFlagSelected, and the Y axis of the chart.
/// </summary>
public partial class TabProChartViewModel : ObservableObject
{
    private readonly WpfPlot _plot;

    [ObservableProperty] private Device _activeDevice;
    [ObservableProperty] private object? _monitorData;
    [ObservableProperty] private UserControl? _monitorControl;
    [ObservableProperty] private double _yMin;
    [ObservableProperty] private double _yMax = 100;
    [ObservableProperty] private double _yDiv = 10;
    [ObservableProperty] private double _topMargin;
    [ObservableProperty] private double _bottomMargin;

    public TabProChartViewModel(WpfPlot plot)
    {
        _plot = plot;
    }

    /// <summary>
    /// Unhooking the previous device means only the current device can re-point the monitor;
    /// otherwise a replaced device would still change DevNo.
    /// </summary>
    partial void OnActiveDeviceChanged(Device? oldValue, Device newValue)
    {
        if (oldValue != null)
        {
            oldValue.PropertyChanged -= Device_PropertyChanged;
        }
        // A model code outside the three cases below leaves the previous MonitorData and
        // MonitorControl as they were.
        newValue.PropertyChanged += Device_PropertyChanged;
        // One monitor per model; each monitor data keeps one list of registers per unit.
        switch (newValue.DevicePRS)
        {
            case (int)MIVEVEL_PRSCode.RICUA:
                MonitorData = new RICUAMonitorData(newValue.DevFlags);
                MonitorControl = new RICUAMonitor(this);
                break;
            case (int)MIVEVEL_PRSCode.RICUD:
                MonitorData = new RICUDMonitorData(newValue.DevFlags);
                MonitorControl = new RICUDMonitor(this);
                break;
            case (int)MIVEVEL_PRSCode.QPM1:
                MonitorData = new QPM1MonitorData(newValue.DevFlags);
                MonitorControl = new QPM1Monitor(this);
                break;
        }
        ShowDevNo();
    }

    private void Device_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Device.ProGraphDevFlagSelected))
        {
            ShowDevNo();
        }
    }

    /// <summary>
    /// Shows the selected unit's registers in the monitor.
    /// </summary>
    private void ShowDevNo()
    {
        // The selected unit is cast to ushort. The type switch sets DevNo on whichever of the
        // three monitor data types is present, and does nothing when MonitorData is null or of
        // another type.
        ushort no = (ushort)ActiveDevice.ProGraphDevFlagSelected;
        switch (MonitorData)
        {
            case QPM1MonitorData q:
                q.DevNo = no;
                break;
            case RICUAMonitorData a:
                a.DevNo = no;
                break;
            case RICUDMonitorData d:
                d.DevNo = no;
                break;
        }
    }

    partial void OnYMinChanged(double value) => SetAxis();
    partial void OnYMaxChanged(double value) => SetAxis();
    partial void OnYDivChanged(double value) => SetAxis();
    partial void OnTopMarginChanged(double value) => SetAxis();
    partial void OnBottomMarginChanged(double value) => SetAxis();

    private void SetAxis()
    {
        // The margins widen the visible range: YMin 0, YMax 100, BottomMargin 5 and TopMargin 10
        // give limits of -5 to 110.
        _plot.Plot.Axes.SetLimitsY(YMin - BottomMargin, YMax + TopMargin);
        // A step of zero or less keeps the tick generator the axis already has.
        if (YDiv > 0)
        {
            _plot.Plot.Axes.Left.TickGenerator = new ScottPlot.TickGenerators.NumericFixedInterval(YDiv);
        }
        // Every property hook ends here, so each single change to the axis redraws once.
        _plot.Refresh();
    }
}
