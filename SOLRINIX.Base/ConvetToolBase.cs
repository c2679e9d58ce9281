/*
 * Static helpers for a byte-oriented protocol and a WinForms UI. They decode packed time fields
 * and big-endian integers, and convert between structs and raw bytes. They double and collapse
 * 0x10 bytes and handle BCD digits and hex text. They copy slices of buffers and compute a
 * two's-complement byte sum and a CRC-16. Other helpers restrict keyboard input, autocomplete a
 * ComboBox, pad IP addresses and convert images to and from JPEG bytes. The methods share no
 * state; each works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace SOLRINIX.Base
{
    public class ConvetToolBase
    {

        #region --- 时间转换 ---

        public static DateTime ConvertDateTime(byte year, byte month, byte day, byte hour, byte min, byte sec)
        {

            // Each field is zero-padded to two digits. Prefixing the year with "20" places year
            // values 0–99 in 2000–2099. DateTime.Parse then reads the text under the current
            // culture and throws on an impossible value such as month 13.
            string x = year.ToString("00");
            string y = month.ToString("00");
            string z = day.ToString("00");
            string h = hour.ToString("00");
            string m = min.ToString("00");
            string s = sec.ToString("00");

            string str = string.Format("20{0}-{1}-{2} {3}:{4}:{5}", x, y, z, h, m, s);

            return DateTime.Parse(str);
        }

        public static DateTime ConvertDateTime(byte[] time)
        {

            // The array holds year, month, day, hour, minute and second at indexes 0–5, and needs
            // at least six elements.
            string x = time[0].ToString("00");
            string y = time[1].ToString("00");
            string z = time[2].ToString("00");
            string h = time[3].ToString("00");
            string m = time[4].ToString("00");
            string s = time[5].ToString("00");

            string str = string.Format("20{0}-{1}-{2} {3}:{4}:{5}", x, y, z, h, m, s);

            return DateTime.Parse(str);
        }

        #endregion

        #region --- Struct 和 bytes的相互转换 ---

        public static T BytesToStruct<T>(byte[] body)
        {
            object str = null;

            // Marshal.SizeOf gives the unmanaged size of T, so body must hold at least that many
            // bytes. Only the first size bytes are read.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(body, 0, buffer, size);
                str = Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                // The unmanaged buffer is freed in finally, so a failed copy or conversion does
                // not leak it.
                Marshal.FreeHGlobal(buffer);
            }
            return (T)str;
        }

        public static byte[] StructToBytes<T>(T packet)
        {
            int rawsize = Marshal.SizeOf(typeof(T));
            byte[] rawdatas = new byte[rawsize];

            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            try
            {
                // The buffer is freshly allocated, so there is no old structure to release and
                // fDeleteOld is false.
                Marshal.StructureToPtr(packet, buffer, false);
                Marshal.Copy(buffer, rawdatas, 0, rawsize);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return rawdatas;
        }

        #endregion

        #region --- 字节转换 ---

        public static int ByteTOint32(byte[] D)
        {
            // The array is cloned so the caller's array is not reversed. On a little-endian host,
            // reversing reads the bytes big-endian: {0,0,1,2} becomes {2,1,0,0}, which is 258.
            // Only the first four bytes after reversal are used, which are the last four of the
            // input.
            D = (byte[])D.Clone();
            Array.Reverse(D);
            return BitConverter.ToInt32(D, 0);
        }


        public static long ByteTOint64(byte[] D)
        {
            // Same big-endian decode as ByteTOint32, reading eight bytes.
            D = (byte[])D.Clone();
            Array.Reverse(D);
            return BitConverter.ToInt64(D, 0);
        }

        public static byte[] intTobyte(int i)
        {
            // GetBytes follows host byte order, so on a little-endian host the reversal gives
            // big-endian output: 258 becomes {0,0,1,2}.
            byte[] D = BitConverter.GetBytes(i);
            Array.Reverse(D);
            return D;
        }

        public static byte[] Int64Tobyte(long i)
        {
            byte[] D = BitConverter.GetBytes(i);
            Array.Reverse(D);
            return D;
        }

        #endregion

        #region --- OX10CHAR --- 

        /// <summary>
        /// 插入t适应ASII头安卓包
        /// </summary>
        /// <param name="lSendBuf"></param>
        /// <returns></returns>
        protected static byte[] InsertOX10CHAR(byte[] lSendBuf)
        {
            // Every 0x10 byte is written twice, so {0x05,0x10} becomes {0x05,0x10,0x10}.
            // DeleteOX10CHAR is the inverse.
            List<byte> Tmpbuf = new List<byte>();
            for (int i = 0; i < lSendBuf.Length; i++)
            {
                Tmpbuf.Add(lSendBuf[i]);
                if (lSendBuf[i] == 0X10)
                {
                    Tmpbuf.Add(lSendBuf[i]);
                }
            }
            return Tmpbuf.ToArray();
        }

        /// <summary>
        /// 去除转义头
        /// </summary>
        /// <param name="recoures"></param>
        /// <returns></returns>
        protected static byte[] DeleteOX10CHAR(byte[] recoures)
        {
            byte[] dester = new byte[recoures.Length];
            int j = 0;
            for (int i = 0; i < recoures.Length; i++, j++)
            {
                // Only a pair of 0x10 bytes collapses to one. A lone 0x10 is copied as-is. The
                // bounds check keeps a final 0x10 from reading past the end.
                if (recoures[i] == 0x10 && i + 1 < recoures.Length && recoures[i + 1] == 0x10)
                {
                    dester[j] = 0X10;
                    // Skips the second byte of the pair. The loop's j++ still advances the output
                    // by one, so j ends as the output length.
                    i++;
                }
                else
                {
                    dester[j] = recoures[i];
                }
            }
            // The output is never longer than the input, so it is trimmed to the j bytes written:
            // {0x10,0x10,0x05} gives {0x10,0x05}.
            Array.Resize(ref dester, j);
            return dester;
        }

        #endregion

        #region --- BCDandSTRING  ---

        /// <summary>
        /// 一个byte 转换为bcd码
        /// </summary>
        /// <param name="sum"></param>
        /// <returns></returns>
        public static byte IntToBCD(int sum)
        {
            // Tens go to the high nibble and units to the low nibble: 45 gives 0x40 + 0x05 = 0x45.
            // Only 0–99 give two valid BCD digits.
            byte top = (byte)((sum / 10) << 4);
            byte bottom = (byte)(sum % 10);
            byte bcdCode = (byte)(top + bottom);
            return bcdCode;
        }

        public static string BCDtoSTRING(byte[] j)
        {
            string s="";
            // The clone keeps the caller's array intact. Reversing makes the last byte come first,
            // so {0x12,0x34} gives "3412".
            byte[] whb = (byte[])j.Clone();
            Array.Reverse(whb);
                foreach (byte q in whb)
            {
                s += BCDtoSTRING(q);
            }
            return s;
        }

        public static string BCDtoSTRING(byte m)
        {
            // Shifting left then right inside a byte cast isolates the low nibble. Each nibble is
            // printed in decimal, so 0x45 gives "45", and a nibble above 9, as in 0x4C, prints two
            // characters: "412".
            return (m >> 4).ToString() + ((byte)(m << 4) >> 4).ToString();
        }

        /// <summary>
        /// 将byte数组，一个byte 转换为两个16进制的字符串
        /// </summary>
        /// <param name="Des"></param>
        /// <returns></returns>
        public static byte[] BianyTOHex(byte[] Des)
        {
            // Each byte becomes two bytes holding its high and low nibble values 0–15, not ASCII
            // characters. {0xAB} gives {0x0A,0x0B}.
            byte[] WHB = new byte[Des.Length * 2];
            for (int i = 0, j = 0; i < Des.Length; i++)
            {
                byte left = (byte)(Des[i] >> 4);//取高四位
                byte right = (byte)((byte)(Des[i] << 4) >> 4);//取低四位
                WHB[j++] = left;//追加8个位字符
                WHB[j++] = right;//追加8个位字符
            }
            return WHB;
        }

        /// <summary>
        /// 两个16进制的字符串，一个byte表示到一个byte 之前可样式
        /// </summary>
        /// <param name="Des"></param>
        /// <returns></returns>
        public static byte[] HextoBiany(byte[] Des)
        {
            // Pairs of nibble values are packed back into bytes, the first as the high nibble,
            // since C# evaluates operands left to right. An odd final element is ignored. Values
            // above 15 overlap the high nibble's bits.
            byte[] WHB = new byte[Des.Length / 2];
            for (int i = 0, j = 0; i < WHB.Length; i++)
            {
                WHB[i] = (byte)(Des[j++] << 4 | Des[j++]);
            }
            return WHB;
        }

        /// <summary>
        /// 将byte数组，一个byte 转换为两个16进制的字符串
        /// </summary>
        /// <param name="Des"></param>
        /// <returns></returns>
        public static string BCDtoSTRING_A(byte[] j)
        {
            string s = "";
            // The reversal and the prepend cancel out, so digits come in the array's own order.
            // {0x12,0x34} is reversed to {0x34,0x12}, giving "34" and then "1234".
            byte[] whb = (byte[])j.Clone();
                Array.Reverse(whb);
         
            foreach (byte q in whb)
            {
                s = BCDtoSTRING(q)+s;
            }
            return s;
        } 

        #endregion

        #region --- 限制控件的输入 ---

        /// <summary>
        /// 验证文本
        /// </summary>
        /// <param name="KeyInString">要验证的文字</param>
        /// <param name="VaLidateString">有效字符</param>
        /// <param name="Editable">是否可编辑</param>
        /// <returns>boolean</returns>
        public static bool ValiText(
            string KeyInString,
            string VaLidateString,
            bool Editable)
        {
            string suff = "";
            if (Editable)
            {
                // Char 8 is Backspace, added so an editable control still accepts it. The allowed
                // set is upper-cased but the input is not, so lowercase letters are rejected.
                suff = VaLidateString.ToUpper() + Convert.ToChar(8);
            }
            else
            {
                suff = VaLidateString.ToUpper();
            }
            // Each input character must appear in the allowed set. An empty input returns true.
            char[] Keychar = KeyInString.ToCharArray();
            for (int i = 0; i < KeyInString.Length; i++)
            {
                int j = suff.IndexOf(Keychar[i]);
                if (j == -1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 验证文本
        /// </summary>
        /// <param name="KeyIn"></param>
        /// <param name="VaLidateString"></param>
        /// <param name="Editable"></param>
        /// <returns></returns>
        public static char ValiText(
            char KeyIn,
            string VaLidateString,
            bool Editable)
        {
            string suff = "";
            if (Editable)
            {
                suff = VaLidateString.ToUpper() + Convert.ToChar(8);
            }
            else
            {
                suff = VaLidateString.ToUpper();
            }
            // A rejected key comes back as char 0 instead of false.
            if (suff.IndexOf(KeyIn) >= 0)
            {
                return KeyIn;
            }
            else
            {
                return Convert.ToChar(0);
            }
        }

        public static void AutoComplete(ComboBox cb, KeyPressEventArgs e, bool blnLimitToList)
        {
            string newString = "";
            int intFoundAt;

            // KeyChar 8 is Backspace. The text the edit would produce is built first and then
            // matched against the items.
            if (e.KeyChar == 8)
            {
                // With the caret at position 0 or 1, Backspace clears the text and skips matching.
                if (cb.SelectionStart > 1)
                {
                    if (cb.SelectionLength == 0) newString = cb.Text.Substring(0, cb.Text.Length - 1);
                    else newString = cb.Text.Substring(0, cb.SelectionStart - 1);
                }
                else
                {
                    cb.Text = "";
                    return;
                }
            }
            else
            {
                // With no selection, the key is appended to the text. Otherwise it replaces
                // everything from the selection start, which is the auto-filled tail from an
                // earlier match.
                if (cb.SelectionLength == 0) newString = cb.Text + e.KeyChar;
                else newString = cb.Text.Substring(0, cb.SelectionStart) + e.KeyChar;
            }


            intFoundAt = -1;
            // FindString returns the first item whose text starts with newString, ignoring case,
            // or -1 if none does.
            intFoundAt = cb.FindString(newString);
            if (intFoundAt != -1)
            {
                cb.SelectedText = "";
                cb.SelectedIndex = intFoundAt;
                // The typed prefix stays and the auto-filled remainder is selected, so the next
                // key overwrites it. Handled stops the key from also being inserted by the
                // control.
                cb.SelectionStart = newString.Length;
                cb.SelectionLength = cb.Text.Length;
                e.Handled = true;
            }
            else
                e.Handled = blnLimitToList;
        }

        #endregion

        #region --- ip地址和字符转换 ---

        /// <summary>
        /// 把IP地址转换为字符串（每段补足三位）
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string IPStr(string str)
        {
            // Null input, or input that does not split into exactly four parts on '.', gives an
            // empty string.
            if (str == null)
                return "";
            string[] ip = str.Split('.');
            if (ip.Length != 4)
                return "";
            for (int i = 0; i < ip.Length; i++)
            {
                switch (ip[i].Length)
                {
                    case 1:
                        ip[i] = "00" + ip[i];
                        break;
                    case 2:
                        ip[i] = "0" + ip[i];
                        break;
                    case 3:
                        ip[i] = ip[i];
                        break;
                    default:
                        break;
                }
            }
            return ip[0] + "." + ip[1] + "." + ip[2] + "." + ip[3];
        }
        
        #endregion

        #region --- 图片转换 ---

        public static byte[] ImageToByteArray(Image image)
        {
            byte[] bytes;
            MemoryStream ms = new MemoryStream();
            try
            {

                // The image is always encoded as JPEG, whatever its source format.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                bytes = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(bytes, 0, Convert.ToInt32(ms.Length));
            }
            catch
            {
                // Any encoding failure returns null instead of throwing.
                bytes = null;
            }
            finally
            {
                ms.Close();             
            }   
            return bytes;
        }

        /// <summary>
        /// 指定长度的位图数组转换为位图
        /// </summary>
        /// <param name="byteArrayIn">位图数组</param>
        /// <param name="count">指定长度</param>
        /// <returns>位图</returns>
        public static Image ByteArrayToImage(byte[] byteArrayIn, int count)
        {
            Image newImage = null;
            try
            {
                // Only the first count bytes are decoded. The stream is left open, as GDI+ needs
                // the source stream for the image's lifetime.
                MemoryStream ms = new MemoryStream(byteArrayIn, 0, count);
                newImage = Image.FromStream(ms);
            }
            catch
            {
            }
            return newImage;
        }

        #endregion

        #region --- 字节数组和16进制字符串之间的转换 ---

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytArray"></param>
        /// <returns></returns>
        public static string ByteArrayToHexString(byte[] bytArray)
        {
            StringBuilder builder = new StringBuilder(bytArray.Length * 3);
            foreach (byte num in bytArray)
            {
                try
                {
                    // Each byte becomes two uppercase hex characters with no separator:
                    // {0x0A,0xFF} gives "0AFF".
                    builder.Append(Convert.ToString(num, 16).PadLeft(2, '0'));
                }
                catch
                {
                }
            }
            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytArray"></param>
        /// <returns></returns>
        public static string ByteArrayToHexString(char[] bytArray)
        {
            StringBuilder builder = new StringBuilder(bytArray.Length * 3);
            // Each char is explicitly converted to byte, keeping only its low 8 bits.
            foreach (byte num in bytArray)
            {
                try
                {
                    builder.Append(Convert.ToString(num, 16).PadLeft(2, '0'));
                }
                catch
                {
                }
            }
            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// 字节数组从start开始，length个数据转16进制字符串
        /// </summary>
        /// <param name="bytArray"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string ByteArrayToHexString(byte[] bytArray, int start, int length)
        {
            StringBuilder builder = new StringBuilder(bytArray.Length * 3);
            // An index outside the array throws inside the try and is skipped, so the result can
            // be shorter than 2×length characters.
            for (int i = start; i < (length + start); i++)
            {
                try
                {
                    builder.Append(Convert.ToString(bytArray[i], 16).PadLeft(2, '0'));
                }
                catch
                {
                }
            }
            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// 16进制字符串转字节数组
        /// </summary>
        /// <param name="hexStr">16进制字符串 以空格划分</param>
        /// <returns></returns>
        public static byte[] HexStringToByteArray(string hexStr)
        {
            // Spaces are removed first, so "0A FF" and "0AFF" both give {0x0A,0xFF}.
            hexStr = hexStr.Replace(" ", "");
            byte[] bytArray = new byte[hexStr.Length / 2];
            for (int i = 0; i < hexStr.Length; i += 2)
            {
                try
                {
                    // An invalid pair leaves that byte 0. With an odd character count, the last
                    // Substring throws and is caught, so the trailing character is dropped.
                    bytArray[i / 2] = Convert.ToByte(hexStr.Substring(i, 2), 16);
                }
                catch
                {
                }
            }
            return bytArray;
        }

        #endregion

        #region --- 取数据段 ---

        /// <summary>
        /// 从List<Byte> 中取start下标开始，length个数据
        /// </summary>
        /// <param name="InputBuffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] GetData(List<byte> InputBuffer, int start, int length)
        {
            // Copies length bytes beginning at start. A range past the end of InputBuffer throws.
            byte[] dataArr = new byte[length];

            try
            {

                for (int i = 0; i < dataArr.Length; i++)
                {
                    dataArr[i] = InputBuffer[start + i];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dataArr;
        }

        /// <summary>
        /// 从字节数组中取start下标开始，length个数据
        /// </summary>
        /// <param name="InputBuffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] GetData(byte[] InputBuffer, int start, int length)
        {
            byte[] dataArr = new byte[length];

            try
            {

                for (int i = 0; i < dataArr.Length; i++)
                {
                    dataArr[i] = InputBuffer[start + i];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dataArr;
        }

        #endregion

        #region --- 和校验 ---

        /// <summary>
        /// 累加和校验 （byte数组）下标从start开始，length个数据
        /// </summary>
        /// <param name="InputBuffer"></param>
        /// <returns></returns>
        public static int Checksum(byte[] buffer, int start, int length)
        {
            int sum = 0;

            for (int i = start; i < (start + length); i++)
            {

                // The running sum is kept in 0–255, making it the byte sum mod 256.
                sum += buffer[i];
                if (sum >= 256)
                    sum -= 256;
            }


            // Returns the two's complement of that sum, so the data plus the checksum total 0 mod
            // 256. Bytes 0x01 and 0x02 sum to 3 and give 253 (0xFD). A zero sum gives 0 instead of
            // 256.
            return (sum == 0 ? 00 : 256 - sum);
        }

        /// <summary>
        /// 累加和校验 （byte数组）下标从start开始，length个数据
        /// </summary>
        /// <param name="InputBuffer"></param>
        /// <returns></returns>
        public static int Checksum(List<byte> buffer, int start, int length)
        {
            int sum = 0;

            for (int i = start; i < (start + length); i++)
            {

                sum += buffer[i];
                if (sum >= 256)
                    sum -= 256;
            }


            return (sum == 0 ? 00 : 256 - sum);
        }

        /// <summary>
        /// 累加和校验 （byte列表）
        /// </summary>
        /// <param name="InputBuffer"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static bool Checksum(List<byte> InputBuffer,int length)
        {
            try
            {
                // The first length elements are copied. The last one is taken as the stored
                // checksum and the rest are summed, so length must be at least 1 and no more than
                // the list's count.
                byte[] bytes = new byte[length];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = InputBuffer[i];
                }

                if (Checksum(bytes, 0, bytes.Length - 1) == bytes[bytes.Length - 1])
                    return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        #endregion

        #region --- CRC16 循环冗余校验 ---

        public static int CRCCheckSum(byte[] data)
        {
            // Starts from 0xFFFF and uses the reflected polynomial 0xA001, the CRC-16/Modbus
            // computation.
            byte CRCH = 0XFF;
            byte CRCL = 0XFF;
            ushort CRC = 0;
            for (int i = 0; i < data.Length; i++)
            {
                // Equivalent to XORing the data byte into the low byte of the running CRC.
                CRC = (ushort)((CRCH << 8) | (data[i] ^ CRCL));
                for (int j = 0; j < 8; j++)
                {
                    // Eight shifts per byte. When the bit shifted out is 1, the polynomial is
                    // XORed in after the shift.
                    if ((CRC % 2) == 1)
                    {
                        CRC = (ushort)(CRC >> 1);
                        CRC = (ushort)(CRC ^ 0XA001);
                    }
                    else
                    {
                        CRC = (ushort)(CRC >> 1);
                    }
                }
                CRCH = (byte)(CRC >> 8);
                CRCL = (byte)(CRC);
            }
            // The two bytes are swapped, so 0x1234 is returned as 0x3412. Writing the result
            // big-endian therefore puts the CRC's low byte first.
            return (ushort)((CRC << 8) | (CRC >> 8));
        }

        public static int CRCCheckSum(byte[] data,int start,int len)
        {
            byte CRCH = 0XFF;
            byte CRCL = 0XFF;
            ushort CRC = 0;
            // Covers only data[start] through data[start+len-1].
            for (int i = start; i < start+len; i++)
            {
                CRC = (ushort)((CRCH << 8) | (data[i] ^ CRCL));
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC % 2) == 1)
                    {
                        CRC = (ushort)(CRC >> 1);
                        CRC = (ushort)(CRC ^ 0XA001);
                    }
                    else
                    {
                        CRC = (ushort)(CRC >> 1);
                    }
                }
                CRCH = (byte)(CRC >> 8);
                CRCL = (byte)(CRC);
            }
            return (ushort)((CRC << 8) | (CRC >> 8));
        }

        public static int CRCCheckSum(List<byte> data)
        {
            byte CRCH = 0XFF;
            byte CRCL = 0XFF;
            ushort CRC = 0;
            // Same CRC computation as for a byte array, over every list element.
            for (int i = 0; i < data.Count; i++)
            {
                CRC = (ushort)((CRCH << 8) | (data[i] ^ CRCL));
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC % 2) == 1)
                    {
                        CRC = (ushort)(CRC >> 1);
                        CRC = (ushort)(CRC ^ 0XA001);
                    }
                    else
                    {
                        CRC = (ushort)(CRC >> 1);
                    }
                }
                CRCH = (byte)(CRC >> 8);
                CRCL = (byte)(CRC);
            }
            return (ushort)((CRC << 8) | (CRC >> 8));
        }

        public static int CRCCheckSum(List<byte> data, int start, int len)
        {
            byte CRCH = 0XFF;
            byte CRCL = 0XFF;
            ushort CRC = 0;
            // Same CRC over the list range start through start+len-1.
            for (int i = start; i < (start + len); i++)
            {
                CRC = (ushort)((CRCH << 8) | (data[i] ^ CRCL));
                for (int j = 0; j < 8; j++)
                {
                    if ((CRC % 2) == 1)
                    {
                        CRC = (ushort)(CRC >> 1);
                        CRC = (ushort)(CRC ^ 0XA001);
                    }
                    else
                    {
                        CRC = (ushort)(CRC >> 1);
                    }
                }
                CRCH = (byte)(CRC >> 8);
                CRCL = (byte)(CRC);
            }
            return (ushort)((CRC << 8) | (CRC >> 8));
        }

        #endregion

   
    }
}
