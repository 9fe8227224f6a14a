using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopApp.Models;
using ScottPlot.WPF;

namespace DesktopApp.ViewModels.UserControls;

/// <summary>
/// The graph tab: the tree lists the device's lines (unit and signal of each), and while the graph
/// is started the plot is redrawn every second from the points logged into each line.
/// </summary>
public partial class TabGraphViewModel : ObservableObject
{
    private readonly WpfPlot _plot;
    private readonly TreeView _treeView;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };

    [ObservableProperty] private Device _activeDevice;

    public TabGraphViewModel(WpfPlot plot, TreeView treeView)
    {
        _plot = plot;
        _treeView = treeView;
        _plot.Plot.Axes.DateTimeTicksBottom();
        _timer.Tick += (s, e) => Draw();
        _timer.Start();
    }

    partial void OnActiveDeviceChanged(Device value)
    {
        _treeView.ItemsSource = value.LineDatas;
        Draw();
    }

    private void Draw()
    {
        if (ActiveDevice?.LineDatas == null || !ActiveDevice.IsGraphStart)
        {
            return;
        }
        _plot.Plot.Clear();
        foreach (LineData line in ActiveDevice.LineDatas)
        {
            LineSignal? signal = line.CurrentProduct?.CurrentLineSignal;
            if (!line.IsDisplay || signal == null)
            {
                continue;
            }
            // Slots not yet logged hold time 0 and are left out.
            int[] logged = Enumerable.Range(0, line.SignalDataXY.X.Length).Where(i => line.SignalDataXY.X[i] > 0).ToArray();
            var scatter = _plot.Plot.Add.Scatter(logged.Select(i => line.SignalDataXY.X[i]).ToArray(), logged.Select(i => line.SignalDataXY.Y[i]).ToArray());
            scatter.LegendText = $"{line.CurrentProduct!.DevFlag.Content} {signal.LeftAxesTitle}";
            if (line.ColorCode.StartsWith('#'))
            {
                scatter.Color = ScottPlot.Color.FromHex(line.ColorCode);
            }
            if (line.IsRightAxes)
            {
                scatter.Axes.YAxis = _plot.Plot.Axes.Right;
            }
        }
        _plot.Plot.Axes.AutoScale();
        _plot.Refresh();
    }
}
