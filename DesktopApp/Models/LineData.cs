using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TalvilioDBase;

namespace DesktopApp.Models
{
    /// <summary>
    /// One line of the graph: the unit (Product) and signal it shows and its points.
    /// </summary>
    public partial class LineData : ObservableObject
    {
        [ObservableProperty] private bool _isDisplay = true;
        [ObservableProperty] private string _colorCode = string.Empty;
        [ObservableProperty] private bool _isRightAxes;
        [ObservableProperty] private ObservableCollection<Product>? _products;
        [ObservableProperty] private Product? _currentProduct;
        public SignalXY SignalDataXY { get; } = new();
    }

    /// <summary>
    /// The points of a line, oldest first: X is the time (OLE date), Y the scaled value.
    /// </summary>
    public class SignalXY
    {
        public double[] X { get; set; } = [];
        public double[] Y { get; set; } = [];
    }

    /// <summary>
    /// One unit as a source of graph lines.
    /// </summary>
    public partial class Product : ObservableObject
    {
        [ObservableProperty] private DevFlag _devFlag;
        [ObservableProperty] private ObservableCollection<LineSignal>? _lineSignals;
        [ObservableProperty] private LineSignal? _currentLineSignal;
    }

    /// <summary>
    /// One signal (register) a line can show.
    /// </summary>
    public partial class LineSignal : ObservableObject
    {
        [ObservableProperty] private int _id;
        [ObservableProperty] private string _leftAxesTitle = string.Empty;
        [ObservableProperty] private ItemCommonInfo? _dataInfo;
        [ObservableProperty] private bool _isVisible;
    }
}
