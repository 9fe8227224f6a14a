extern alias QPM1Lib;
extern alias RICUALib;
extern alias RICUDLib;
using System.Reflection;
using TalvilioDBase.Services;

namespace DesktopApp.Class
{
    /// <summary>
    /// The data service of each model, one instance for the whole program.
    /// </summary>
    public static class Common
    {
        public static IDataServices RICUA { get; } = new RICUALib::RICUA.Programs();
        public static IDataServices RICUD { get; } = new RICUDLib::RICUD.Programs();
        public static IDataServices QPM1 { get; } = new QPM1Lib::QPM1.Programs();

        public static string GetAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version!.ToString();
        }
    }
}
