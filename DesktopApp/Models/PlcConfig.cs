namespace DesktopApp.Models
{
    /// <summary>
    /// The SIF data file of the PLC window: the model's PRS, the program version and one entry per PLC model.
    /// </summary>
    public class PlcConfig
    {
        public int PRS { get; set; }
        public string Version { get; set; } = string.Empty;
        public List<ModelInfo> ModelInfos { get; set; } = new();

        public class ModelInfo
        {
            public ushort Instrument { get; set; }
            public long AddrStart { get; set; }
            public long RevWait { get; set; }
            public long SendWait { get; set; }
            public long ModelNumber { get; set; }
        }
    }
}
