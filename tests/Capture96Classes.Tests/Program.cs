using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Capture96Classes.Tests
{
    /// <summary>
    /// Test helper: run as "Capture96Classes.Tests.exe scan", it prints each reader that the port
    /// scan finds as "port=serial". Ledetect96Tests runs it under unshare -m.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            foreach (Ledetect96Port port in new Ledetect96().GetCurrentlyConnectedLedetect96s())
                Console.WriteLine(port.PortName + "=" + port.SerialNumber);
            return 0;
        }
    }
}
