/*
 * Checks the conversion and helper methods of ConvetToolBase against hand-worked values that fix
 * byte order, digit order and checksum arithmetic. The class derives from ConvetToolBase, so the
 * helpers are called without a class name. The settings test uses a fresh key and a temp file, so
 * no earlier run can decide its result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SOLRINIX.Base;
using Xunit;

namespace SELROMEX.Tests
{
    public class BaseTests : ConvetToolBase
    {
        /// <summary>
        /// Pack = 1 keeps the fields back to back, 1 + 2 + 4 = 7 bytes; default packing would align
        /// them into 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Head
        {
            public byte Soi;
            public short Address;
            public int Value;
        }

        private struct Named
        {
            public string Name;
        }

        [Fact]
        public void AppSettingsKeepValuesInTheProgramConfigAndInANamedFile()
        {
            // A new GUID makes the key unique, so neither the program config nor an earlier temp
            // file can already hold it.
            string key = "key" + Guid.NewGuid().ToString("N");
            Assert.Equal("", AppSettings.GetValue(key));
            AppSettings.SetValue(key, "COM3");
            AppSettings.SetValue(key, "COM4");
            Assert.Equal("COM4", AppSettings.GetValue(key));

            string file = Path.Combine(Path.GetTempPath(), key + ".config");
            Assert.Equal("", AppSettings.GetValue(key, file));
            AppSettings.SetValue(key, "192.168.1.5", file);
            Assert.Equal("192.168.1.5", AppSettings.GetValue(key, file));
            Assert.Contains("192.168.1.5", File.ReadAllText(file));
            Assert.Equal("COM4", AppSettings.GetValue(key));
        }

        [Fact]
        public void ConvertDateTimeReadsSixDeviceBytes()
        {
            DateTime expected = new DateTime(2026, 12, 10, 15, 9, 59);
            // Year byte 26 becomes 2026; the others are month, day, hour, minute and second in
            // that order, in both overloads.
            Assert.Equal(expected, ConvertDateTime(26, 12, 10, 15, 9, 59));
            Assert.Equal(expected, ConvertDateTime(new byte[] { 26, 12, 10, 15, 9, 59 }));
        }

        [Fact]
        public void StructBytesRoundTrip()
        {
            byte[] bytes = StructToBytes(new Head { Soi = 0x7C, Address = 0x0201, Value = 0x06050403 });
            // Fields come out little-endian, Address 0x0201 as 01 02 and Value 0x06050403 as 03 04
            // 05 06.
            Assert.Equal(new byte[] { 0x7C, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 }, bytes);
            Head head = BytesToStruct<Head>(bytes);
            Assert.Equal(0x7C, head.Soi);
            Assert.Equal(0x0201, head.Address);
            Assert.Equal(0x06050403, head.Value);

            // 含字符串字段的结构: 新分配的内存里没有可释放的旧字符串
            Assert.Equal("P30", BytesToStruct<Named>(StructToBytes(new Named { Name = "P30" })).Name);
        }

        [Fact]
        public void NumbersAreBigEndianBothWays()
        {
            // The first byte is the most significant: 01 02 03 04 reads as 0x01020304, and the
            // writers give the same order back.
            Assert.Equal(0x01020304, ByteTOint32(new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(0x0102030405060708L, ByteTOint64(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, intTobyte(0x01020304));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, Int64Tobyte(0x0102030405060708L));
        }

        [Fact]
        public void Ox10IsDoubledAndRemovedAgain()
        {
            byte[] doubled = InsertOX10CHAR(new byte[] { 0x7C, 0x10, 0x02, 0x10, 0x03 });
            // Each 0x10 is followed by a second 0x10, so five bytes with two 0x10 become seven;
            // deleting takes one of each pair away.
            Assert.Equal(new byte[] { 0x7C, 0x10, 0x10, 0x02, 0x10, 0x10, 0x03 }, doubled);
            Assert.Equal(new byte[] { 0x7C, 0x10, 0x02, 0x10, 0x03 }, DeleteOX10CHAR(doubled));
            Assert.Equal(new byte[] { 0x7C, 0x10 }, DeleteOX10CHAR(new byte[] { 0x7C, 0x10 }));
        }

        [Fact]
        public void BcdAndNibbleConversions()
        {
            Assert.Equal(0x45, IntToBCD(45));
            Assert.Equal("45", BCDtoSTRING((byte)0x45));
            // The array form reads bytes last to first, giving 3412 for 12 34, while BCDtoSTRING_A
            // keeps the order, giving 1234.
            Assert.Equal("3412", BCDtoSTRING(new byte[] { 0x12, 0x34 }));
            Assert.Equal("1234", BCDtoSTRING_A(new byte[] { 0x12, 0x34 }));
            // Each byte splits into its high then its low nibble, 0x12 into 01 02 and 0xAF into 0A
            // 0F; HextoBiany joins each pair back.
            Assert.Equal(new byte[] { 0x01, 0x02, 0x0A, 0x0F }, BianyTOHex(new byte[] { 0x12, 0xAF }));
            Assert.Equal(new byte[] { 0x12, 0xAF }, HextoBiany(BianyTOHex(new byte[] { 0x12, 0xAF })));
        }

        [Fact]
        public void HexStringsAndDataSegments()
        {
            byte[] bytes = { 0x0A, 0xFF, 0x10, 0x7C };
            Assert.Equal("0AFF107C", ByteArrayToHexString(bytes));
            Assert.Equal("4131", ByteArrayToHexString(new[] { 'A', '1' }));
            Assert.Equal("FF10", ByteArrayToHexString(bytes, 1, 2));
            Assert.Equal(bytes, HexStringToByteArray("0a ff 10 7C"));
            Assert.Equal(new byte[] { 0xFF, 0x10 }, GetData(bytes, 1, 2));
            Assert.Equal(new byte[] { 0x10, 0x7C }, GetData(new List<byte>(bytes), 2, 2));
        }

        [Fact]
        public void ChecksumsOfArraysAndListsAgreeFromAnyStart()
        {
            byte[] bytes = { 0x01, 0x02, 0x03, 0x04 };
            // Bytes 1 and 2 sum to 5, and 256 - 5 = 251; the list overload must give the same.
            Assert.Equal(251, Checksum(bytes, 1, 2));
            Assert.Equal(251, Checksum(new List<byte>(bytes), 1, 2));
            // 0x80 + 0x80 = 0x100, whose low byte is 0, so the checksum is 0.
            Assert.Equal(0, Checksum(new byte[] { 0x80, 0x80 }, 0, 2));

            List<byte> frame = new List<byte> { 0x7C, 0xFF, 0xFF, 0x82, 0x32, 0x00, 0xD2, 0x99 };
            Assert.True(Checksum(frame, 7));
            frame[6] = 0xD3;
            // Changing one byte of the frame must make the boolean check fail.
            Assert.False(Checksum(frame, 7));
        }

        [Fact]
        public void CrcOfAllFourOverloads()
        {
            byte[] modbus = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01 };
            byte[] within = { 0xAA, 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0xBB };
            Assert.Equal(0x840A, CRCCheckSum(modbus));
            // 0x840A must also come from the six bytes inside a longer buffer, so the offset
            // overloads must skip 0xAA before and 0xBB after.
            Assert.Equal(0x840A, CRCCheckSum(within, 1, 6));
            Assert.Equal(0x840A, CRCCheckSum(new List<byte>(modbus)));
            Assert.Equal(0x840A, CRCCheckSum(new List<byte>(within), 1, 6));
        }

        [Fact]
        public void IPStrPadsEachPart()
        {
            Assert.Equal("192.168.001.005", IPStr("192.168.1.5"));
            Assert.Equal("", IPStr("192.168.1"));
            Assert.Equal("", IPStr(null));
        }

        [Fact]
        public void ImageToJpegBytesAndBack()
        {
            byte[] bytes = ImageToByteArray(new Bitmap(4, 3));
            // A JPEG stream starts with FF D8, and decoding it must give the 4 by 3 size back.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, GetData(bytes, 0, 2));
            Image image = ByteArrayToImage(bytes, bytes.Length);
            Assert.Equal(new Size(4, 3), image.Size);
        }

        [Fact]
        public void ValiTextAcceptsValidTextAndBackspaceOnlyWhenEditable()
        {
            // The upper-case AB passes against a lower-case set, so case is ignored; a backspace
            // passes only when the last argument is true.
            Assert.True(ValiText("12AB", "0123456789abcdef", false));
            Assert.False(ValiText("12G", "0123456789abcdef", false));
            Assert.True(ValiText("1\b", "0123456789", true));
            Assert.False(ValiText("1\b", "0123456789", false));

            Assert.Equal('A', ValiText('A', "abc", false));
            Assert.Equal('\0', ValiText('z', "abc", false));
            Assert.Equal('\b', ValiText('\b', "abc", true));
            Assert.Equal('\0', ValiText('\b', "abc", false));
        }

        [Fact]
        public void AutoCompleteSelectsTheItemAKeyCompletes()
        {
            ComboBox combo = new ComboBox();
            combo.Items.AddRange(new object[] { "COM1", "TCP/IP" });

            KeyPressEventArgs key = new KeyPressEventArgs('T');
            AutoComplete(combo, key, false);
            Assert.Equal(1, combo.SelectedIndex);
            Assert.True(key.Handled);

            foreach (bool limit in new[] { true, false })
            {
                // The text is cleared so 'X' alone is the typed prefix and matches no item; the
                // key is then handled only when limit is true.
                combo.Text = "";
                key = new KeyPressEventArgs('X');
                AutoComplete(combo, key, limit);
                Assert.Equal(limit, key.Handled);
            }
        }
    }
}
