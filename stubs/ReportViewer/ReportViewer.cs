// Stand-in for ReportViewerCore.NETCore 15.1.26 (not served here): compile-only. It holds only what
// DesktopApp calls; Render is not available off Windows. On Windows the real package is used.
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.Reporting.NETCore
{
	public sealed class ReportDataSource(string name, object dataSourceValue)
	{
		public string Name { get; } = name;
		public object Value { get; } = dataSourceValue;
	}

	public sealed class ReportParameter(string name, string value)
	{
		public string Name { get; } = name;
		public string Value { get; } = value;
	}

	public sealed class LocalReport : IDisposable
	{
		public Collection<ReportDataSource> DataSources { get; } = [];
		public void LoadReportDefinition(Stream report) { }
		public void SetParameters(IEnumerable<ReportParameter> parameters) { }
		public byte[] Render(string format) => throw new NotSupportedException("stand-in: no report renderer here");
		public void Dispose() { }
	}
}
