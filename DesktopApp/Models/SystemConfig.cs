/*
 * Describes the saved settings and the set-data files. SystemConfig keeps the theme and one
 * DevConfig per model; each DevConfig nests its communication settings (ComConfig), its unit
 * choices and an optional GraphConfig whose LineConfigs describe the graph lines. ItemConfig is
 * separate: a PRS, a version string and register values keyed by instrument and address. Strings,
 * lists and arrays default to empty, so a new object has no null members except GraphConfig.
 */
using System.Collections.ObjectModel;

namespace DesktopApp.Models
{
    /// <summary>
    /// What System.xml keeps: the theme and the settings of each available model.
    /// </summary>
    public class SystemConfig
    {
        public Wpf.Ui.Appearance.ApplicationTheme CurrentTheme { get; set; }
        public ObservableCollection<DevConfig> DevConfigs { get; set; } = new();
    }

    public class DevConfig
    {
        /// <summary>
        /// PRS is a ushort, the same type as Device.DevicePRS, so an entry can be compared with a
        /// device without a cast.
        /// </summary>
        public ushort PRS { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsSelected { get; set; }
        public bool IsLoggingAutoStart { get; set; }
        public bool IsGraphStart { get; set; }
        public ComConfig ComSet { get; set; } = new();
        public int DisEqCount { get; set; }
        public bool[] TaskBarEqIndexSelected { get; set; } = [];
        public ushort[] TabMainEqIndexSelected { get; set; } = [];
        public int TabProgramEqIndexSelected { get; set; }
        /// <summary>
        /// Null when the model has no saved graph layout, so it must be checked before LineConfigs
        /// is used.
        /// </summary>
        public GraphConfig? GraphConfig { get; set; }
    }

    public class ComConfig
    {
        public string Port { get; set; } = string.Empty;
        public bool AllPortSelect { get; set; }
        public string Protocol { get; set; } = string.Empty;
        public string Speed { get; set; } = string.Empty;
        public string Databit { get; set; } = string.Empty;
        public string Parity { get; set; } = string.Empty;
        public int Stopbit { get; set; }
        public bool IsOnlineStart { get; set; }
    }

    public class GraphConfig
    {
        public int CycleLogIndex { get; set; }
        public List<LineConfig> LineConfigs { get; set; } = new();
    }

    public class LineConfig
    {
        public bool IsDisplay { get; set; }
        public string ColorCode { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string LineSignalname { get; set; } = string.Empty;
        public bool IsRightAxes { get; set; }
    }

    /// <summary>
    /// A set-data file: the model, the program version that wrote it and the register values.
    /// </summary>
    public class ItemConfig
    {
        public ushort PRS { get; set; }
        public string Version { get; set; } = string.Empty;
        public List<ItemInfo> ItemLists { get; set; } = new();

        public class ItemInfo
        {
            public ushort Instrument { get; set; }
            public string Address { get; set; } = string.Empty;
            public long Value { get; set; }
        }
    }
}
