/*
 * Drives one reader through the base class's Communication exchange, and also turns unsolicited
 * incoming bytes into card events. Each command method asks P20Command for a frame addressed to
 * Address and sends it. It judges the reply by the command code in byte 3 and the value in byte 5,
 * returning a nonzero transport code unchanged, else 0 for an accepted reply or 1 otherwise. Bytes
 * from the base DataReceived event are queued in _recvBuffer and handed to P20Manage, whose
 * identify and read callbacks end up as CardReceived events. Address is 65535 from the default
 * ReaderInfo until GetInfomation or SetAddress changes it, so GetInfomation should run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SOLRINIX.Base;
using SOLRINIX.Communication;

namespace SELROMEX.RFID.P20
{
    public class P20Comm : CommBase
    {
        /// <summary>
        /// Raised once per identify or GET_6C frame on the incoming-data path; maxCount carries the
        /// frame's byte 5 count, antenna the first payload byte, and strCard the hex of the payload
        /// bytes after it.
        /// </summary>
        public delegate void CardReceivedEventHandler(int maxCount, int antenna, string strCard);
        public event CardReceivedEventHandler CardReceived;

        public bool IsConnectedReader
        {
            get { return _isConnectedReader; }
            set { _isConnectedReader = value; }
        }
        private bool _isConnectedReader = false;

        /// <summary>
        /// Replaced by a fresh default instance whenever GetInfomation fails, so Address falls back
        /// to 65535.
        /// </summary>
        public ReaderInfo ReadInformation = new ReaderInfo();

        private P20Command pcCommand = new P20Command();

        /// <summary>
        /// Holds bytes from DataReceived that P20Manage has not yet taken. P20Manage swaps it for
        /// an empty list once it copies them, but leaves it filled while it is busy parsing, so
        /// those bytes wait for the next DataReceived.
        /// </summary>
        private List<byte> _recvBuffer = new List<byte>();

        private P20Manage _inputManage = new P20Manage();

        public P20Comm()
        {
            // Sets the base class's DelayTime to 2000 before any exchange; the unit is whatever
            // the base class uses.
            DelayTime = 2000;
            DataReceived +=new DataReceivedEventHandler(P20Comm_DataReceived);
            // Both subscriptions are made once here, forming the chain DataReceived,
            // P20Comm_DataReceived, P20Manage.InputReceived, InfoReceived,
            // pmInputManage_InfoReceived.
            _inputManage.InfoReceived += new P20Manage.InfoReceivedEventHandler(pmInputManage_InfoReceived);
        }

        /// <summary>
        /// Every command frame is built with this value, so it must match the reader's working
        /// address; SetAddress updates it only after the reader accepts a new one.
        /// </summary>
        public int Address
        {
            get
            {
                return ReadInformation.Address;
            }
        }

        private void P20Comm_DataReceived(object sender, byte[] data)
        {
            _recvBuffer.AddRange(data);
            // Passed by ref so P20Manage can replace the list with an empty one after moving its
            // contents into its own buffer.
            _inputManage.InputReceived(ref _recvBuffer);
        }

        private void pmInputManage_InfoReceived(CommandInfo info)
        {
            // Only the two identify codes and GET_6C reach CardReceived; the other read and write
            // codes that P20Manage forwards are ignored here.
            switch (info.CID)
            { 
                case P20Quote.IDEN_6B:
                case P20Quote.IDEN_6C:
                case P20Quote.GET_6C:
                    DealSingleCard(info);
                    break;
            }
        }

        /// <summary>
        /// Payload byte 0 is taken as the antenna, and Length minus 1 bytes from index 1 are sent
        /// as hex. Any exception, whether from a handler or from an empty payload where index 0
        /// does not exist, is swallowed so the receive chain keeps running.
        /// </summary>
        public void DealSingleCard(CommandInfo info)
        {
            try
            {
                if (CardReceived != null)
                    CardReceived(info.Count, info.DataBytes[0], ConvetToolBase.ByteArrayToHexString(info.DataBytes, 1, info.Length - 1));
            }
            catch { }
        }
        #region load

        #region 1、获取 1 个读写器信息

        /// <summary>
        /// Accepts a reply only when it is exactly 112 bytes long; the Communication return code
        /// itself is not consulted. On success it fills ReadInformation from the ASCII text, sets
        /// IsConnectedReader and returns 0. Otherwise it resets ReadInformation and returns 1.
        /// </summary>
        public int GetInfomation()
        {
            byte[] cmdDataBytes = pcCommand.GetInformation();

            // If Communication leaves this one-byte array as it is, the length test fails and the
            // failure branch runs.
            byte[] rcvData = new byte[1];
            int retvalue = Communication(ref rcvData, cmdDataBytes);

            // 成功
            if (rcvData.Length == 112)
            {
                string strVersion = ASCIIEncoding.ASCII.GetString(rcvData, 0, rcvData.Length);
                int iPos = strVersion.IndexOf("Ver");
                // Takes six characters starting at the first "Ver", marker included. Example:
                // "Ver2.1" becomes Ver 21 after "Ver" and the dot are removed.
                ReadInformation.Version = strVersion.Substring(iPos, 6);
                string strVer = ReadInformation.Version.Replace("Ver", "");
                strVer = strVer.Replace(".", "");
                ReadInformation.Ver = Convert.ToInt32(strVer);
                // The character right after the six-character version is read as an update digit;
                // a space there yields the default of 2.
                if (strVersion.Substring(iPos + 6, 1) != " ")
                    ReadInformation.Update = Convert.ToInt32(strVersion.Substring(iPos + 6, 1));
                else
                    ReadInformation.Update = 2;
                iPos = strVersion.IndexOf("SerialNo");
                // Skips ten characters from the start of "SerialNo" (eight for the marker and two
                // more), then reads five digits as the working address.
                ReadInformation.Address = Convert.ToInt32(strVersion.Substring(iPos + 10, 5));

                IsConnectedReader = true;
                return 0;
            }
            else
            {
                // Resetting here puts Address back to 65535, so later commands use that default
                // until a successful GetInfomation.
                ReadInformation = new ReaderInfo();
                IsConnectedReader = false;
                return 1;
            }
        }

        #endregion

        #region 2、读取 1 个读写器参数

        /// <summary>
        /// Fills rcvData with the whole reply frame, header included. Success needs at least six
        /// bytes, byte 3 equal to 130 and a nonzero byte 5.
        /// </summary>
        public int GetPara(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.GetParameters(Address);

            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] > 0 && rcvData[3] == 130)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region 3、设置 1 个读写器参数
        /// <summary>
        /// Sends sndData as the new parameters. The reply must echo command code 129 in byte 3 and
        /// carry exactly 1 in byte 5.
        /// </summary>
        public int SetPara(byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.SetParameters(Address, sndData);

            // Starts empty, so a reply that never replaces it fails the six-byte length test and
            // yields 1.
            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] == 1 && rcvData[3] == 129)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion


        #region 6、识别 1 张 GEN2 标签
        /// <summary>
        /// Identify and read replies share a rule: byte 3 must equal the operation code (1
        /// identify, 2 read) and byte 5 must be nonzero. Writes instead expect code 3 and exactly 1
        /// in byte 5.
        /// </summary>
        public int GetEPCSingleCard(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.Identify6C(Address);

            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] > 0 && rcvData[3] == 1)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region 7、读取 GEN2 标签
        /// <summary>
        /// mem, state and len are passed unchanged to P20Command.Read6C to build the frame; rcvData
        /// receives the full reply including its header.
        /// </summary>
        public int GetEPCCard(ref byte[] rcvData, byte mem, byte state, byte len)
        {
            byte[] cmdDataBytes = pcCommand.Read6C(Address, mem, state, len);

            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] > 0 && rcvData[3] == 2)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region 8、写 GEN2 标签
        public int SetEPCCard(byte mem, byte state, byte len, byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.Write6C(Address, mem, state, len, sndData);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] == 1 && rcvData[3] == 3)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region 6、识别 1 张 ISO18000-6B 标签
        /// <summary>
        /// The ISO18000-6B identify reply is checked against the same code 1 as the GEN2 identify,
        /// so only the request frame differs between the two.
        /// </summary>
        public int GetISO6BSingleCard(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.Identify6B(Address);

            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] > 0 && rcvData[3] == 1)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region 7、读取 ISO18000-6B 标签
        public int GetISO6BCard(ref byte[] rcvData, byte state, byte len)
        {
            byte[] cmdDataBytes = pcCommand.Read6B(Address, state, len);

            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] > 0 && rcvData[3] == 2)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region 8、写 ISO18000-6B 标签
        /// <summary>
        /// Uses the same acknowledgement test as SetEPCCard: code 3 in byte 3 and exactly 1 in byte
        /// 5.
        /// </summary>
        public int SetISO6BCard(byte state, byte len, byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.Write6B(Address, state, len, sndData);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] == 1 && rcvData[3] == 3)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region 17、设置 1 个工作地址
        /// <summary>
        /// The request is built with the current Address and the new value para.
        /// ReadInformation.Address changes only after the reply carries code 140 and a count of 1,
        /// so a rejected change leaves later commands on the old address.
        /// </summary>
        public int SetAddress(int para)
        {
            byte[] cmdDataBytes = pcCommand.SetAddress(Address, para);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] == 1 && rcvData[3] == 140)
            {
                ReadInformation.Address = para;
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion

        #region 18、远程设置 1 个 GPO 通道状态
        /// <summary>
        /// position and state go to P20Command.SetGPO; success needs code 135 in byte 3 and exactly
        /// 1 in byte 5.
        /// </summary>
        public int SetRemote(byte position, byte state)
        {
            byte[] cmdDataBytes = pcCommand.SetGPO(Address, position, state);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);

            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[5] == 1 && rcvData[3] == 135)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
        #endregion
        #endregion
    }
}
