// Stand-in for a SELROMEX P20/P30 RFID reader (a device): the command line that starts it.
using System;
using System.Linq;
using System.Threading;

namespace Reader
{
    class Program
    {
        // Reader p30|p20 [port] [EPC hex ...] [6B:UID hex ...] [auto]
        static int Main(string[] args)
        {
            int port = 0xC000;
            if (args.Length < 1 || (args[0] != "p30" && args[0] != "p20") || (args.Length > 1 && !int.TryParse(args[1], out port)))
            {
                Console.WriteLine("usage: Reader p30|p20 [port] [EPC hex ...] [6B:UID hex ...] [auto]");
                return 1;
            }
            string[] tags = args.Skip(2).Where(a => a != "auto").ToArray();
            ReaderStub reader = new ReaderStub(args[0], port, args.Contains("auto"), tags);
            reader.Start();
            Console.WriteLine("{0} reader stand-in at address 1 on 127.0.0.1:{1}", args[0], reader.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
