using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Reader;
using SOLRINIX.Base;
using SOLRINIX.Communication;
using SOLRINIX.RFID.P30;
using Xunit;

namespace SELROMEX.Tests
{
    // 测量本进程的 CPU 时间时, 不与其他测试并行
    [CollectionDefinition("Alone", DisableParallelization = true)]
    public class AloneCollection
    {
    }

    [Collection("Alone")]
    public class CommunicationTests
    {
        /// <summary>
        /// Shared by the TCP and serial tests so both transports must read the same replies:
        /// version V2.10 gives Ver 210, and a single read puts the antenna first.
        /// </summary>
        private static void AssertInformationAndTag(P30Comm comm)
        {
            Assert.Equal(0, comm.GetInfomation());
            Assert.True(comm.IsConnectedReader);
            Assert.Equal("V2.10", comm.ReadInformation.Version);
            Assert.Equal(210, comm.ReadInformation.Ver);
            Assert.Equal("3", comm.ReadInformation.Type);
            Assert.Equal(1, comm.Address);

            byte[] card = null;
            Assert.Equal(0, comm.GetEPCSingleCard(ref card));
            Assert.Equal(1, card[0]);
            Assert.Equal(Stand.Epc1, ConvetToolBase.ByteArrayToHexString(card, 1, card.Length - 1));
        }

        [Fact]
        public void TcpPassiveReadsInformationAndTag()
        {
            using (ReaderStub reader = Stand.Start("p30", false, Stand.Epc1))
            {
                P30Comm comm = new P30Comm();
                Assert.Equal(Quote.SUCCEED, comm.Connect("127.0.0.1", reader.Port));
                AssertInformationAndTag(comm);
                Assert.False(comm.IsConnected);
            }
        }

        [Fact]
        public void SerialPassiveReadsInformationAndTagThroughPty()
        {
            string pty = Path.Combine(Path.GetTempPath(), "rfid-pty-" + Process.GetCurrentProcess().Id);
            using (ReaderStub reader = Stand.Start("p30", false, Stand.Epc1))
            using (Process socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0} tcp:127.0.0.1:{1}", pty, reader.Port)))
            {
                try
                {
                    // Waits at most 50 × 100 ms = 5 s for socat to create the link.
                    for (int i = 0; i < 50 && !File.Exists(pty); i++)
                    {
                        Thread.Sleep(100);
                    }
                    P30Comm comm = new P30Comm();
                    // With a device path the second argument is the baud rate, and Type must
                    // report Serial.
                    Assert.Equal(Quote.SUCCEED, comm.Connect(pty, 9600));
                    Assert.Equal(CommType.Serial, comm.Type);
                    AssertInformationAndTag(comm);
                }
                finally
                {
                    // Killing socat in finally stops it even when an assertion fails; disposing
                    // the Process object alone would leave it running.
                    socat.Kill();
                }
            }
        }

        private static List<string> CardsInActiveMode(params string[] tags)
        {
            List<string> cards = new List<string>();
            using (ReaderStub reader = Stand.Start("p30", true, tags))
            {
                P30Comm comm = new P30Comm();
                comm.CardReceived += (count, antenna, card) =>
                {
                    lock (cards)
                    {
                        cards.Add(count + " " + antenna + " " + card);
                    }
                };
                comm.Connect("127.0.0.1", reader.Port);
                comm.Mode = CommMode.Active;
                Thread.Sleep(1200);
                comm.Mode = CommMode.Passive;
                Assert.Equal(CommMode.Passive, comm.Mode);
                Assert.False(comm.IsConnected);
                // 300 ms lets a report already in flight arrive; after that, 700 ms more in
                // passive mode must add no event.
                Thread.Sleep(300);
                int seen = cards.Count;
                Thread.Sleep(700);
                Assert.Equal(seen, cards.Count);

                // 再次进入主动模式, 刷卡事件重新开始
                comm.Mode = CommMode.Active;
                Thread.Sleep(700);
                comm.Mode = CommMode.Passive;
                // Going active again must bring new events, so leaving active mode must not end
                // them for good.
                Assert.True(cards.Count > seen);
            }
            return cards;
        }

        [Fact]
        public void ActiveModeRaisesCardReceivedForSingleAndMultiReports()
        {
            List<string> single = CardsInActiveMode(Stand.FrameLikeEpc);
            Assert.NotEmpty(single);
            // One tag makes the stub send single reports, counted as 1; two tags make it send
            // multi reports, so each EPC arrives with count 2.
            Assert.All(single, c => Assert.Equal("1 1 " + Stand.FrameLikeEpc, c));

            List<string> mult = CardsInActiveMode(Stand.Epc1, Stand.Epc2);
            Assert.Contains("2 1 " + Stand.Epc1, mult);
            Assert.Contains("2 1 " + Stand.Epc2, mult);
        }

        [Fact]
        public void CommunicationInActiveModeGetsItsOwnReply()
        {
            using (ReaderStub reader = Stand.Start("p30", false, Stand.Epc1))
            {
                P30Comm comm = new P30Comm();
                comm.Connect("127.0.0.1", reader.Port);
                // Commands sent in active mode, five times over, must each still receive their own
                // reply.
                comm.Mode = CommMode.Active;
                for (int i = 0; i < 5; i++)
                {
                    AssertInformationAndTag(comm);
                }
                comm.Mode = CommMode.Passive;
            }
        }

        [Fact]
        public void FailingPollsInActiveModeStillPause()
        {
            using (ReaderStub reader = Stand.Start("p30", false))
            {
                P30Comm comm = new P30Comm();
                comm.Connect("127.0.0.1", reader.Port);
                comm.Mode = CommMode.Active;
                comm.DisConnect();// 连接已关闭, 每次轮询都出错
                TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(1000);
                TimeSpan used = Process.GetCurrentProcess().TotalProcessorTime - cpu;
                comm.Mode = CommMode.Passive;
                // In one second of wall time the process must use under 500 ms of CPU, so failing
                // polls must pause rather than spin.
                Assert.True(used.TotalMilliseconds < 500, used.ToString());
            }
        }

        [Fact]
        public void DroppedCommBaseIsFinalized()
        {
            WeakReference dropped = null;
            // The comm is made on a thread that then ends, so no reference stays on the test
            // thread; collecting twice around the finalizers clears it.
            Thread owner = new Thread(() => dropped = new WeakReference(new P30Comm()));
            owner.Start();
            owner.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(dropped.IsAlive);
        }

        [Fact]
        public void ErrorPathsGiveTheirQuotes()
        {
            // Port 0 takes a free port, and stopping the listener leaves nothing listening there,
            // so Connect gets ERROR_CONNECT.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Equal(Quote.ERROR_CONNECT, new P30Comm().Connect("127.0.0.1", port));

            using (ReaderStub reader = Stand.Start("p30", false))
            {
                P30Comm comm = new P30Comm();
                comm.Connect("127.0.0.1", reader.Port);
                byte[] card = null;
                // The stub has no tags, so it answers the read with a failure code and the result
                // is ERROR_GET.
                Assert.Equal(Quote.ERROR_GET, comm.GetEPCSingleCard(ref card));

                comm.ReadInformation.Address = 7;
                // The stub answers only its address 1 or 0xFFFF, so with address 7 no reply comes
                // and the call times out.
                Assert.Equal(Quote.TIMEOUT_RECIVE, comm.GetEPCSingleCard(ref card));
            }
        }

        [Fact]
        public void CommandInfoDataStringAndClones()
        {
            CommandInfo info = new CommandInfo("read") { CID1 = 0x10, Count = 2, DataString = "01 e2 0f" };
            Assert.Equal(new byte[] { 0x01, 0xE2, 0x0F }, info.DataBytes);
            Assert.Equal("01E20F", info.DataString);

            CommandInfo copy = info.Clone();
            // Both the typed Clone and the ICloneable one must give a separate object with the
            // same name, CID1, Count and data.
            CommandInfo other = (CommandInfo)((System.ICloneable)info).Clone();
            foreach (CommandInfo c in new[] { copy, other })
            {
                Assert.NotSame(info, c);
                Assert.Equal("read", c.ToString());
                Assert.Equal(0x10, c.CID1);
                Assert.Equal(2, c.Count);
                Assert.Equal(info.DataBytes, c.DataBytes);
            }
        }
    }
}
