/*
 * Connects to one reader through either P30Comm or P20Comm, then prints its version, its address
 * and one tag's antenna and EPC. Only one of p30 and p20 is created; comm refers to it for the
 * shared Connect and Mode calls. Model-specific calls branch on p30. With "active", PrintCard
 * receives card events for about three seconds. Exit codes are 1 for bad usage and 2 when connect
 * or the info query fails.
 */
using System;
using System.Threading;
using SELROMEX.RFID.P20;
using SOLRINIX.Base;
using SOLRINIX.Communication;
using SOLRINIX.RFID.P30;

namespace Example
{
    // 读取读写器信息和一张 GEN2 标签; 加 active 时在主动模式下打印几秒钟的刷卡事件
    class Program
    {
        static int Main(string[] args)
        {
            int port = 0;
            // Requires three or four arguments. The third must parse as an integer, and a fourth,
            // if given, must be "active".
            if (args.Length < 3 || args.Length > 4 || (args[0] != "p20" && args[0] != "p30")
                || !int.TryParse(args[2], out port) || (args.Length == 4 && args[3] != "active"))
            {
                Console.WriteLine("usage: Example p20|p30 COM-port|device|IP baud-rate|TCP-port [active]");
                return 1;
            }

            P30Comm p30 = args[0] == "p30" ? new P30Comm() : null;
            P20Comm p20 = p30 == null ? new P20Comm() : null;
            // The cast gives ?? a common type. comm is never null.
            CommBase comm = (CommBase)p30 ?? p20;
            int result = comm.Connect(args[1], port);
            if (result == Quote.SUCCEED)
            {
                // The info query only runs after a successful connect, and both failures reach the
                // same "no reader" exit.
                result = p30 != null ? p30.GetInfomation() : p20.GetInfomation();
            }
            if (result != Quote.SUCCEED)
            {
                Console.WriteLine("no reader: {0}", result);
                return 2;
            }
            Console.WriteLine("version {0}, address {1}", p30 != null ? p30.ReadInformation.Version : p20.ReadInformation.Version,
                p30 != null ? p30.Address : p20.Address);

            byte[] card = null;
            result = p30 != null ? p30.GetEPCSingleCard(ref card) : p20.GetEPCSingleCard(ref card);
            if (result != Quote.SUCCEED)
            {
                Console.WriteLine("no tag: {0}", result);
            }
            else
            {
                if (p20 != null)
                {
                    // Reduces the P20 frame to the layout the next line expects: antenna byte,
                    // then EPC. It takes card[5] - 1 bytes from offset 6.
                    card = ConvetToolBase.GetData(card, 6, card[5] - 1);// P20 返回整个应答帧
                }
                Console.WriteLine("tag: antenna {0}, EPC {1}", card[0], ConvetToolBase.ByteArrayToHexString(card, 1, card.Length - 1));
            }

            if (args.Length == 4)
            {
                if (p30 != null)
                {
                    // Subscribing before switching to active mode means early events are not
                    // missed.
                    p30.CardReceived += PrintCard;
                }
                else
                {
                    p20.CardReceived += PrintCard;
                }
                comm.Mode = CommMode.Active;
                Thread.Sleep(3000);
                // Restores passive mode before exiting.
                comm.Mode = CommMode.Passive;
            }
            return 0;
        }

        static void PrintCard(int maxCount, int antenna, string strCard)
        {
            Console.WriteLine("card: antenna {0}, EPC {1}", antenna, strCard);
        }
    }
}
