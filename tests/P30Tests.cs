/*
 * Exercises P30Comm against "p30" ReaderStub instances and checks P30Manage's frame parser.
 * Connect asserts the GetInfomation handshake. Read turns any ref-array getter into a value after
 * asserting it returned 0, so each set-then-read pair fits on one line. Memory tests write through
 * one call and read back through another, which checks addressing, bank choice and tag selection.
 * The parser test mixes noise, a data field that looks like a frame header and a multi-tag report.
 */
using System.Collections.Generic;
using Reader;
using SOLRINIX.Base;
using SOLRINIX.Communication;
using SOLRINIX.RFID.P30;
using Xunit;

namespace SELROMEX.Tests
{
    public class P30Tests
    {
        /// <summary>
        /// A custom delegate is needed because Func cannot take ref parameters. It fits the getter
        /// method groups and lambdas written as (ref byte[] d).
        /// </summary>
        private delegate int Get(ref byte[] data);

        private static P30Comm Connect(ReaderStub reader)
        {
            P30Comm comm = new P30Comm();
            comm.Connect("127.0.0.1", reader.Port);
            Assert.Equal(0, comm.GetInfomation());
            return comm;
        }

        private static byte[] Read(Get get)
        {
            byte[] data = null;
            Assert.Equal(0, get(ref data));
            return data;
        }

        [Fact]
        public void ParameterBlocksReadBackAsSet()
        {
            using (ReaderStub reader = Stand.Start("p30", false))
            {
                P30Comm comm = Connect(reader);
                Assert.Equal(0, comm.SetPara(new byte[] { 1, 2, 3 }));
                Assert.Equal(0, comm.SetTcpipPara(new byte[] { 127, 0, 0, 1, 0xC0, 0x00 }));
                Assert.Equal(0, comm.SetCanbusPara(new byte[] { 4 }));
                Assert.Equal(0, comm.SetSyrisPara(new byte[] { 5, 6 }));
                // Reading back only after all four sets shows that each block is stored apart from
                // the others.
                Assert.Equal(new byte[] { 1, 2, 3 }, Read(comm.GetPara));
                Assert.Equal(new byte[] { 127, 0, 0, 1, 0xC0, 0x00 }, Read(comm.GetTcpipPara));
                Assert.Equal(new byte[] { 4 }, Read(comm.GetCanbusPara));
                Assert.Equal(new byte[] { 5, 6 }, Read(comm.GetSyrisPara));
            }
        }

        [Fact]
        public void Gen2MemoryWritesReadBackAndBankOneIsTheEpc()
        {
            using (ReaderStub reader = Stand.Start("p30", false, Stand.Epc1))
            {
                P30Comm comm = Connect(reader);
                // A new tag's bank 3 reads as zeros.
                Assert.Equal(new byte[4], Read((ref byte[] d) => comm.GetEPCCard(ref d, 3, 1, 4)));
                Assert.Equal(0, comm.SetEPCCard(3, 1, 4, new byte[] { 1, 2, 3, 4 }));
                Assert.Equal(0, comm.SetEPCCard(3, 3, 3, new byte[] { 7, 8, 9 }));
                // Start counts two-byte units: start 1 lands at byte 2 and start 3 at byte 6,
                // giving 0 0 1 2 3 4 7 8 9 0 over ten bytes.
                Assert.Equal(new byte[] { 0, 0, 1, 2, 3, 4, 7, 8, 9, 0 }, Read((ref byte[] d) => comm.GetEPCCard(ref d, 3, 0, 10)));

                // Writing bank 1 from start 0 replaces the first two EPC bytes. The single read,
                // minus its leading byte, then shows 3000 followed by the rest of Epc1.
                Assert.Equal(0, comm.SetEPCCard(1, 0, 2, new byte[] { 0x30, 0x00 }));
                byte[] card = Read(comm.GetEPCSingleCard);
                Assert.Equal("3000" + Stand.Epc1.Substring(4), ConvetToolBase.ByteArrayToHexString(card, 1, card.Length - 1));
            }
        }

        [Fact]
        public void MultCardGivesCountLongAndARecordPerTag()
        {
            using (ReaderStub reader = Stand.Start("p30", false, Stand.Epc1, Stand.Epc2))
            {
                byte[] data = Read(Connect(reader).GetEPCMultCard);
                // The layout is a tag-count byte, a record-length byte, then one 14-byte record
                // per tag: 2 + 2 × 14 = 30.
                Assert.Equal(2 + 2 * 14, data.Length);
                Assert.Equal(new byte[] { 2, 14, 1 }, ConvetToolBase.GetData(data, 0, 3));
                Assert.Equal(Stand.Epc1, ConvetToolBase.ByteArrayToHexString(data, 3, 12));
                // Each record is 01, the 12 EPC bytes and a checksum over those 13 bytes. The
                // first record spans bytes 2..15, and the second spans 16..29 with its EPC at 17.
                Assert.Equal(ConvetToolBase.Checksum(data, 2, 13), data[15]);
                Assert.Equal(Stand.Epc2, ConvetToolBase.ByteArrayToHexString(data, 17, 12));
            }
        }

        [Fact]
        public void AppointedCardIsTheOneWhoseEpcBeginsWithTheFilter()
        {
            using (ReaderStub reader = Stand.Start("p30", false, Stand.Epc1, Stand.Epc2))
            {
                P30Comm comm = Connect(reader);
                // The bytes 30 08 match only the start of Epc2.
                byte[] second = { 0x30, 0x08 };
                byte[] data = Read((ref byte[] d) => comm.GetEPCAppointCard(ref d, 1, 0, 12, 2, second));
                Assert.Equal(Stand.Epc2, ConvetToolBase.ByteArrayToHexString(data));

                Assert.Equal(0, comm.SetEPCAppointCard(3, 0, 2, new byte[] { 5, 6 }, 2, second));
                Assert.Equal(new byte[] { 5, 6 }, Read((ref byte[] d) => comm.GetEPCAppointCard(ref d, 3, 0, 2, 2, second)));
                // Filtering on E2 selects Epc1, whose bank 3 is still zero, so the earlier write
                // touched only the tag matched by 30 08.
                Assert.Equal(new byte[2], Read((ref byte[] d) => comm.GetEPCAppointCard(ref d, 3, 0, 2, 1, new byte[] { 0xE2 })));

                byte[] none = { 0x11 };
                // A filter that matches no tag gives ERROR_GET for reads and ERROR_SET for writes
                // instead of 0.
                Assert.Equal(Quote.ERROR_GET, comm.GetEPCAppointCard(ref data, 3, 0, 2, 1, none));
                Assert.Equal(Quote.ERROR_SET, comm.SetEPCAppointCard(3, 0, 2, new byte[] { 5, 6 }, 1, none));
            }
        }

        [Fact]
        public void Iso6BIdentifyReadAndWrite()
        {
            using (ReaderStub reader = Stand.Start("p30", false, "6B:" + Stand.Uid))
            {
                P30Comm comm = Connect(reader);
                Assert.Equal("01" + Stand.Uid, ConvetToolBase.ByteArrayToHexString(Read(comm.GetISO6BSingleCard)));
                Assert.Equal(0, comm.SetISO6BCard(8, 3, new byte[] { 7, 8, 9 }));
                Assert.Equal(new byte[] { 7, 8, 9 }, Read((ref byte[] d) => comm.GetISO6BCard(ref d, 8, 3)));
                // Bytes 0..7 of ISO 6B memory read back as the UID, untouched by the write at
                // address 8.
                Assert.Equal(Stand.Uid, ConvetToolBase.ByteArrayToHexString(Read((ref byte[] d) => comm.GetISO6BCard(ref d, 0, 8))));
            }
        }

        [Fact]
        public void SecretResetAndRemoteAreDone()
        {
            using (ReaderStub reader = Stand.Start("p30", false))
            {
                P30Comm comm = Connect(reader);
                Assert.Equal(0, comm.SetSecret());
                Assert.Equal(0, comm.SetReset());
                Assert.Equal(0, comm.SetRemote(2, 1));
                Assert.Equal(1, reader.Gpo[2]);
            }
        }

        [Fact]
        public void NewAddressIsUsedAfterSetAddress()
        {
            using (ReaderStub reader = Stand.Start("p30", false, Stand.Epc1))
            {
                P30Comm comm = Connect(reader);
                Assert.Equal(0, comm.SetAddress(0x0105));
                byte[] card = null;
                // This read succeeds right after SetAddress and before GetInfomation, so the
                // client already uses the new address.
                Assert.Equal(0, comm.GetEPCSingleCard(ref card));
                Assert.Equal(0, comm.GetInfomation());
                Assert.Equal(0x0105, comm.Address);
                Assert.Equal(0, comm.GetEPCSingleCard(ref card));
            }
        }

        [Fact]
        public void InputManageListsSingleAndMultiReportsAfterNoise()
        {
            List<byte> buffer = new List<byte> { 0x01, 0x7C };
            // After the two noise bytes comes a single-tag report (CID1 10, length 0D) carrying
            // FrameLikeEpc. The parser must keep those bytes as data and not start a new frame at
            // them.
            buffer.AddRange(ConvetToolBase.HexStringToByteArray("CC0100 1000 0D 01" + Stand.FrameLikeEpc + "21"));
            // Next is a multi-tag report (CID1 11): count 02, record length 0E, two records of 01,
            // EPC and record checksum, then the frame checksum 12.
            buffer.AddRange(ConvetToolBase.HexStringToByteArray("CC0100 1100 02 0E 01" + Stand.Epc1 + "17 01" + Stand.Epc2 + "EA 12"));
            List<CommandInfo> infoList = null;

            Assert.True(new P30Manage().InputManage(ref buffer, ref infoList));
            Assert.Equal(2, infoList.Count);
            Assert.Equal(0x10, infoList[0].CID1);
            // The single report yields Count 1. For the multi report, Count is the tag count and
            // Long is the record length.
            Assert.Equal(1, infoList[0].Count);
            Assert.Equal("01" + Stand.FrameLikeEpc, infoList[0].DataString);
            Assert.Equal(0x11, infoList[1].CID1);
            Assert.Equal(2, infoList[1].Count);
            Assert.Equal(14, infoList[1].Long);
            // DataString keeps each record's checksum (17, EA) but not the frame checksum.
            Assert.Equal("01" + Stand.Epc1 + "1701" + Stand.Epc2 + "EA", infoList[1].DataString);
        }
    }
}
