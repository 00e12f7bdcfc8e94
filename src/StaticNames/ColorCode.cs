using System.Management;
using Microsoft.Win32.TaskScheduler;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Timers;
using SharpPcap;
using SharpPcap.LibPcap;
using PacketDotNet;
using System.Security.Principal;
using Window = System.Windows.Window;
using Application = System.Windows.Application;

namespace StaticNames
{
    /// <summary>
    /// Members take the values 0 to 3 in declared order, so reordering them changes their numeric
    /// values.
    /// </summary>
    public enum ColorCode
    {
        Green,
        Yellow,
        Red,
        White
    };
}
