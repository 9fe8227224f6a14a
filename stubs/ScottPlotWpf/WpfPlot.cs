// Stand-in for the ScottPlot.WPF 5.1.59 control (not served here): compile-only, draws nothing.
// It holds only the members DesktopApp uses; the plots themselves are the real ScottPlot core.
// On Windows the real package is used.
using System.Windows.Controls;

namespace ScottPlot.WPF
{
	public class WpfPlot : Control
	{
		public Plot Plot { get; } = new();
		public IMultiplot Multiplot { get; set; } = new Multiplot();
		public void Refresh() { }
	}
}
