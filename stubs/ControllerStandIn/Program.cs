// Starts the controller stand-in (see Controller.cs) until the process is stopped.
using System;
using System.Threading;

namespace ControllerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var controller = new Controller(args))
            {
                controller.Start();
                Console.WriteLine("Controller stand-in is running; Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
