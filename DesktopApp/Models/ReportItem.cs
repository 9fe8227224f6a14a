namespace DesktopApp.Models
{
    /// <summary>
    /// One row of the PDF report (DataSet1 of Reports/AllDataReport.rdlc).
    /// </summary>
    public class ReportItem
    {
        public string ProductId { get; set; } = string.Empty;
        public string ParaName { get; set; } = string.Empty;
        public string ParaSet { get; set; } = string.Empty;
        public string Tani { get; set; } = string.Empty;
    }
}
