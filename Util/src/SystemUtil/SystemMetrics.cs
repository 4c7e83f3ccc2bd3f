using System.Runtime.InteropServices;

namespace Util.SystemUtil
{
    /// <summary>The user32 GetSystemMetrics call and the metrics WinVersion asks for.</summary>
    public static class SystemMetrics
    {
        public enum SystemMetric
        {
            SM_REMOTESESSION = 0x1000,
            SM_SERVERR2 = 89
        }

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetric smIndex);
    }
}
