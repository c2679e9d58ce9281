/*
 * Runs P20Comm against "p20" ReaderStub instances over loopback, then feeds raw bytes straight to
 * P20Manage and P20Command. Reader tests go through Connect, whose GetInfomation handshake must
 * succeed before other commands. Replies come back through ref arrays, and ReplyData cuts out
 * their data part. Commands return 0 on success, and the failing cases here return 1. Parsing
 * tests build frames by hand from hex, so field values and noise handling are checked without a
 * reader.
 */
using System.Collections.Generic;
using System.Threading;
using Reader;
using SELROMEX.RFID.P20;
using SOLRINIX.Base;
using SOLRINIX.Communication;
using Xunit;

namespace SELROMEX.Tests
{
    public class P20Tests
    {
        private static P20Comm Connect(ReaderStub reader)
        {
            P20Comm comm = new P20Comm();
            comm.Connect("127.0.0.1", reader.Port);
            // GetInfomation also fills ReadInformation and Address, which the tests read
            // afterwards.
            Assert.Equal(0, comm.GetInfomation());
            return comm;
        }

        // 应答帧: CC addrL addrH CID1 CID2 N DATA(N-1) CS
        private static byte[] ReplyData(byte[] reply)
        {
            // DATA starts at offset 6 and holds N-1 bytes, so the checksum is left out. For
            // example, N = 0x0E gives 13 bytes.
            return ConvetToolBase.GetData(reply, 6, reply[5] - 1);
        }

        [Fact]
        public void GetInfomationReadsTheReaderText()
        {
            using (ReaderStub reader = Stand.Start("p20", false))
            {
                P20Comm comm = Connect(reader);
                Assert.True(comm.IsConnectedReader);
                Assert.Equal("Ver2.1", comm.ReadInformation.Version);
                Assert.Equal(21, comm.ReadInformation.Ver);
                Assert.Equal(5, comm.ReadInformation.Update);
                Assert.Equal(1, comm.Address);
            }
            // A P20Comm aimed at a "p30" reader gets 1 from GetInfomation and stays unconnected.
            using (ReaderStub reader = Stand.Start("p30", false))
            {
                P20Comm comm = new P20Comm();
                comm.Connect("127.0.0.1", reader.Port);
                Assert.Equal(1, comm.GetInfomation());
                Assert.False(comm.IsConnectedReader);
            }
        }

        [Fact]
        public void ParametersSetReadBackInTheReply()
        {
            using (ReaderStub reader = Stand.Start("p20", false))
            {
                P20Comm comm = Connect(reader);
                Assert.Equal(0, comm.SetPara(new byte[] { 1, 2, 3 }));
                byte[] reply = null;
                Assert.Equal(0, comm.GetPara(ref reply));
                Assert.Equal(new byte[] { 1, 2, 3 }, ReplyData(reply));
            }
        }

        [Fact]
        public void Gen2IdentifyReadAndWrite()
        {
            using (ReaderStub reader = Stand.Start("p20", false, Stand.Epc1))
            {
                P20Comm comm = Connect(reader);
                byte[] reply = null;
                Assert.Equal(0, comm.GetEPCSingleCard(ref reply));
                // The reply data is a 01 byte followed by the 12 EPC bytes.
                Assert.Equal("01" + Stand.Epc1, ConvetToolBase.ByteArrayToHexString(ReplyData(reply)));

                // The expected bytes below put start 1 at byte offset 2, so start counts two-byte
                // units while the lengths count bytes.
                Assert.Equal(0, comm.SetEPCCard(3, 1, 3, new byte[] { 1, 2, 3 }));
                Assert.Equal(0, comm.GetEPCCard(ref reply, 3, 0, 6));
                Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 0 }, ReplyData(reply));
            }
            using (ReaderStub reader = Stand.Start("p20", false))
            {
                byte[] reply = null;
                // With no tags loaded, the single-card read returns 1.
                Assert.Equal(1, Connect(reader).GetEPCSingleCard(ref reply));
            }
        }

        [Fact]
        public void Iso6BIdentifyReadAndWrite()
        {
            using (ReaderStub reader = Stand.Start("p20", false, "6B:" + Stand.Uid))
            {
                P20Comm comm = Connect(reader);
                byte[] reply = null;
                Assert.Equal(0, comm.GetISO6BSingleCard(ref reply));
                // Tags given with a "6B:" prefix answer the ISO 6B commands, and the single read
                // shows 01 followed by the UID.
                Assert.Equal("01" + Stand.Uid, ConvetToolBase.ByteArrayToHexString(ReplyData(reply)));
                Assert.Equal(0, comm.SetISO6BCard(8, 3, new byte[] { 7, 8, 9 }));
                Assert.Equal(0, comm.GetISO6BCard(ref reply, 8, 3));
                Assert.Equal(new byte[] { 7, 8, 9 }, ReplyData(reply));
            }
        }

        [Fact]
        public void AddressAndRemote()
        {
            using (ReaderStub reader = Stand.Start("p20", false))
            {
                P20Comm comm = Connect(reader);
                // The effect of SetRemote is checked through the reader's Gpo array: output 2
                // becomes 1.
                Assert.Equal(0, comm.SetRemote(2, 1));
                Assert.Equal(1, reader.Gpo[2]);
                // The address travels low byte first (addrL addrH). GetInfomation succeeding
                // afterwards shows the client follows the new address.
                Assert.Equal(0, comm.SetAddress(0x0105));
                Assert.Equal(0, comm.GetInfomation());
                Assert.Equal(0x0105, comm.Address);
            }
        }

        [Fact]
        public void ActiveModeRaisesCardReceivedForEachTag()
        {
            List<string> cards = new List<string>();
            using (ReaderStub reader = Stand.Start("p20", true, Stand.Epc1, Stand.Epc2))
            {
                P20Comm comm = new P20Comm();
                // The handler may run off the test thread, so the list is locked. It records the
                // antenna and card text.
                comm.CardReceived += (count, antenna, card) =>
                {
                    lock (cards)
                    {
                        cards.Add(antenna + " " + card);
                    }
                };
                comm.Connect("127.0.0.1", reader.Port);
                // Reports are collected for 1.2 s, and the mode is set back to Passive before the
                // using block disposes the reader.
                comm.Mode = CommMode.Active;
                Thread.Sleep(1200);
                comm.Mode = CommMode.Passive;
            }
            Assert.Contains("1 " + Stand.Epc1, cards);
            Assert.Contains("1 " + Stand.Epc2, cards);
        }

        [Fact]
        public void InputManageListsIdentifyRepliesAfterNoise()
        {
            // Two noise bytes come before two identify frames. Each frame is CC, address 01 00,
            // CID1 01, CID2 08, N 0E, 13 data bytes and a checksum.
            List<byte> buffer = new List<byte>(ConvetToolBase.HexStringToByteArray("01 7C"
                + "CC010001080E01" + Stand.Epc1 + "33" + "CC010001080E01" + Stand.Epc2 + "06"));
            List<CommandInfo> infoList = null;

            Assert.True(P20Manage.InputManage(ref buffer, ref infoList));
            Assert.Equal(2, infoList.Count);
            foreach (CommandInfo info in infoList)
            {
                // CID puts CID2 in the high byte: 0x08 << 8 | 0x01 = 0x0801. Count is N and Length
                // is N-1.
                Assert.Equal(0x0801, info.CID);
                Assert.Equal(14, info.Count);
                Assert.Equal(13, info.Length);
            }
            Assert.Equal("01" + Stand.Epc1, infoList[0].DataString);
            Assert.Equal("01" + Stand.Epc2, infoList[1].DataString);
        }

        [Fact]
        public void InputReceivedGoesOnAfterAHandlerThrows()
        {
            P20Manage manage = new P20Manage();
            int calls = 0;
            manage.InfoReceived += info =>
            {
                if (++calls == 1)
                    throw new System.InvalidOperationException();
            };
            byte[] frame = ConvetToolBase.HexStringToByteArray("CC010001080E01" + Stand.Epc1 + "33");
            List<byte> input = new List<byte>(frame);
            Assert.Throws<System.InvalidOperationException>(() => manage.InputReceived(ref input));
            input = new List<byte>(frame);
            // One call threw, and this call makes two more: one for the kept frame and one for the
            // new copy.
            manage.InputReceived(ref input);
            Assert.Equal(3, calls);// 出错的那帧仍在缓冲区, 与新帧一起再处理
        }

        [Fact]
        public void ConverterFramesCarryAValidChecksum()
        {
            P20Command command = new P20Command();
            // Both frames start 7C FF FF 10, then a command byte and a length byte (00, or 02 for
            // the two data bytes), then the data and a final checksum.
            Assert.Equal(new byte[] { 0x7C, 0xFF, 0xFF, 0x10, 0x22, 0x00, 0x54 }, command.GetConverter());
            Assert.Equal(new byte[] { 0x7C, 0xFF, 0xFF, 0x10, 0x21, 0x02, 0x01, 0x02, 0x50 }, command.SetConverter(new byte[] { 1, 2 }));
        }
    }
}
