/*
 * Holds one controller command frame: address, function codes, return code, length fields and a
 * payload. The payload can be read or set as raw bytes or as an uppercase hex string. Two clone
 * paths each produce a shallow copy.
 */
using System;
using System.Text;

namespace SOLRINIX.Communication
{
    //数据帧结构          命令信息 
    //[Address][CID][CID1][CID2][RTN][LEN][DATAs][Length][CS]
    //[Address][RTN][LEN][DATAs][Length][CS]
    public class CommandInfo : ICloneable
    {
        public string Name { get; set; }        //控制器功能名称
        public int Address { get; set; }        //控制器地址
        public int CID { get; set; }            //控制码功能代码
        public int CID1 { get; set; }           //控制器大类功能代码
        public int CID2 { get; set; }           //控制器细分功能代码
        public int RTN { get; set; }            //返回码
        public int Count { get; set; }          //LEN中表示空格数
        public int Long { get; set; }           //LEN中表示区域长度
        public int Length { get; set; }         //数据长度
        public byte[] DataBytes { get; set; }     //数据

        /// <summary>
        /// Round trip example: bytes {0x0A, 0xFF} read as "0AFF", and setting "0A FF" stores {0x0A,
        /// 0xFF} because spaces are stripped.
        /// </summary>
        public string DataString
        {
            get { return ByteArrayToHexString(DataBytes); }
            set { DataBytes = HexStringToByteArray(value); }
        }

        /// <summary>
        /// Each byte becomes two hex digits with no separator. A null array throws inside the try
        /// and yields an empty string.
        /// </summary>
        private string ByteArrayToHexString(byte[] bytArray)
        {
            StringBuilder builder = new StringBuilder();

            try
            {
                builder = new StringBuilder(bytArray.Length * 3);
                foreach (Byte data in bytArray)
                {
                    builder.Append(Convert.ToString(data, 16).PadLeft(2, '0'));
                }
            }
            catch
            {
            }

            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// The array is sized before parsing, so a bad digit or an odd length ends the loop early
        /// and returns a partly filled array. For "ABC" the result is {0xAB}; a null input returns
        /// null.
        /// </summary>
        private byte[] HexStringToByteArray(String hexStr)
        {
            byte[] bytes = null;
            try
            {
                hexStr = hexStr.Replace(" ", "");
                bytes = new byte[hexStr.Length / 2];
                for (int i = 0; i < hexStr.Length; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(hexStr.Substring(i, 2), 16);
                }
            }
            catch
            { }
            return bytes;
        }

        public override string ToString()
        {
            return Name;
        }
        public CommandInfo()
        {
            Name = "";
        }
        public CommandInfo(String name)
        {
            System.Diagnostics.Debug.Assert(name != null);
            Name = name;
        }
        /// <summary>
        /// Shallow copy: the clone and the original share the same DataBytes array.
        /// </summary>
        public CommandInfo Clone()
        {
            return (CommandInfo)this.MemberwiseClone();
        }

        /// <summary>
        /// Copies the same members field by field, so DataBytes is again shared rather than
        /// duplicated.
        /// </summary>
        object ICloneable.Clone()
        {
            CommandInfo tmp = new CommandInfo();

            tmp.Name = Name;
            tmp.Address = Address;
            tmp.CID = CID;
            tmp.CID1 = CID1;
            tmp.CID2 = CID2;
            tmp.RTN = RTN;
            tmp.Count = Count;
            tmp.Long = Long;
            tmp.Length = Length;
            tmp.DataBytes = DataBytes;

            return tmp;
        }
    }
}
