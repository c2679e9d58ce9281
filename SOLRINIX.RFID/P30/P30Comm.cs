/*
 * Drives one reader through the base class's Communication exchange and turns unsolicited incoming
 * bytes into CardReceived events. Each command method gets a frame addressed to Address from
 * P30Command, sends it, and passes the reply to CheckRecvData, which returns the transport code,
 * 0, or a get or set error from Quote. Successful read methods strip the header and return only
 * the payload through rcvData, leaving the caller's array untouched on failure. Incoming bytes go
 * through _recvBuffer to P30Manage, whose callback is routed by CID1 to single-tag or multi-tag
 * handling. Address stays 65535 until GetInfomation succeeds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SOLRINIX.Communication;
using SOLRINIX.Base;

namespace SOLRINIX.RFID.P30
{
    public class P30Comm:CommBase
    {
        /// <summary>
        /// antenna is the first byte of a tag's payload or record, strCard is the hex of the tag
        /// bytes after it, and maxCount is the frame's Count.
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

        private P30Command pcCommand = new P30Command();

        /// <summary>
        /// Holds incoming bytes until P30Manage takes them; it is passed by ref so that class can
        /// swap in an empty list.
        /// </summary>
        private List<byte> _recvBuffer = new List<byte>();

        private P30Manage _inputManage = new P30Manage();

        public P30Comm()
        {
            // Unlike P20Comm, DelayTime is left at the base class's value.
            DataReceived += new DataReceivedEventHandler(P30Comm_DataReceived);
            _inputManage.InfoReceived += new P30Manage.InfoReceivedEventHandler(pmInputManage_InfoReceived);
        }      

        public int Address
        {
            get
            {
                return ReadInformation.Address;
            }
        }

        private void P30Comm_DataReceived(object sender, byte[] data)
        {
            _recvBuffer.AddRange(data);
            _inputManage.InputReceived(ref _recvBuffer);
        }

        private void pmInputManage_InfoReceived(CommandInfo info)
        {
            // Routing uses CID1 rather than the full CID: both multi-tag and filtered reads go to
            // DealMultCard, and single identify goes to DealSingleCard.
            switch (info.CID1)
            { 
                case P30Quote.EPC_MULT:
                case P30Quote.EPC_APPOINT:
                    DealMultCard(info);
                    break;

                case P30Quote.EPC_IDEN:
                    DealSingleCard(info);
                    break;
            }
        }

        /// <summary>
        /// Payload byte 0 is the antenna, and Length minus 1 bytes from index 1 become the card
        /// hex. Exceptions are swallowed so the receive chain is not interrupted.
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

        /// <summary>
        /// Walks Count records of Long bytes each in DataBytes. Byte 0 of a record is the antenna,
        /// the last byte is compared with Checksum over the bytes before it, and the bytes between
        /// are the card. Example: Long 14 and i 2 start the record at 28, check byte 41 against the
        /// checksum of bytes 28 to 40, and send 12 bytes from 29 as hex. Records failing the check
        /// are skipped, and each record has its own try so one bad record does not stop the rest.
        /// </summary>
        public void DealMultCard(CommandInfo info)
        {
            for (int i = 0; i < info.Count; i++)
            {
                try
                {
                    if (ConvetToolBase.Checksum(info.DataBytes, i * info.Long, info.Long - 1) == info.DataBytes[i * info.Long + info.Long - 1])
                    {
                        if(CardReceived != null)
                            CardReceived(info.Count, info.DataBytes[i * info.Long], ConvetToolBase.ByteArrayToHexString(info.DataBytes, i * info.Long + 1, info.Long - 2));
                    }
                }
                catch { }
            }
        }

        #region load
        /// <summary>
        /// Returns a nonzero transport code unchanged. Otherwise the reply must be at least six
        /// bytes, echo cid1 in byte 3 and have 0 in byte 4. A failure maps to Quote.ERROR_SET when
        /// cid2 is COMM_SET and to Quote.ERROR_GET for anything else.
        /// </summary>
        private int CheckRecvData(int retvalue, byte[] rcvData, int cid1, int cid2)
        {
            if (retvalue != 0)
                return retvalue;

            if (rcvData.Length >= 6 && rcvData[4] == 0 && rcvData[3] == cid1)
            {
                return 0;
            }
            else
            {
                if (cid2 == P30Quote.COMM_SET)
                    return Quote.ERROR_SET;
                else
                    return Quote.ERROR_GET;
            }
        }

        #region 1、读取 1 个读写器信息

        /// <summary>
        /// Clears IsConnectedReader first, so a failed or throwing attempt never leaves it true
        /// from an earlier success. Returns the CheckRecvData code rather than a fixed 1.
        /// </summary>
        public int GetInfomation()
        {
            IsConnectedReader = false;
            byte[] cmdDataBytes = pcCommand.GetInformation();
            
            byte[] rcvData = new byte[1];
            int retvalue = Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.INFO, P30Quote.COMM_GET);
            if (retvalue == 0)
            {
                // Keeps the rcvData[5] payload bytes that follow the six-byte header, so the
                // offsets below count from the payload's start.
                rcvData = ConvetToolBase.GetData(rcvData, 6, rcvData[5]);
                string strVersion = ASCIIEncoding.ASCII.GetString(rcvData, 0, rcvData.Length);
                // Fixed positions: one type character at 18, five version characters at 19, and
                // five address digits at 29. Example: a version of "V1.23" becomes Ver 123 once
                // "V" and the dot are removed.
                ReadInformation.Type = strVersion.Substring(18, 1);
                ReadInformation.Version = strVersion.Substring(19, 5);
                string strVer = ReadInformation.Version.Replace("V", "");
                strVer = strVer.Replace(".", "");
                ReadInformation.Ver = Convert.ToInt32(strVer);
                ReadInformation.Address = Convert.ToInt32(strVersion.Substring(29, 5));
                IsConnectedReader = true;
            }
            else
            {
                // Falling back to a default ReaderInfo puts Address back to 65535 for later
                // commands.
                ReadInformation = new ReaderInfo();
                IsConnectedReader = false;
            }
                       
            return retvalue;
        }

        #endregion

        #region 2、读取 1 个读写器参数

        /// <summary>
        /// Receives into a local rtnData, so rcvData is replaced with the payload only on success.
        /// GetTcpipPara, GetCanbusPara, GetSyrisPara and the read methods below follow the same
        /// pattern with their own command codes.
        /// </summary>
        public int GetPara(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.GetParameters(Address);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.PARA, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]); 

            return retvalue;
        }
        #endregion

        #region 3、设置 1 个读写器参数
        /// <summary>
        /// Set methods return only the CheckRecvData verdict. An empty rcvData that Communication
        /// never replaces fails the six-byte test and yields Quote.ERROR_SET.
        /// </summary>
        public int SetPara(byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.SetParameters(Address, sndData);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.PARA, P30Quote.COMM_SET);            

            return retvalue;
        }
        #endregion

        #region 56、读取 1 个 TCP/IP 参数
        public int GetTcpipPara(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.GetTcpip(Address);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.TCPIP, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]);

            return retvalue;
        }
        #endregion

        #region 53、设置 1 个 TCP/IP 参数
        public int SetTcpipPara(byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.SetTcpip(Address, sndData);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.TCPIP, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion

        #region 54、读取 1 个 Canbus bus 参数
        public int GetCanbusPara(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.GetCanbus(Address);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.CANBUS, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]);

            return retvalue;
        }
        #endregion

        #region 51、设置 1 个 Canbus 参数
        public int SetCanbusPara(byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.SetCanbus(Address, sndData);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.CANBUS, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion


        #region 55、读取 1 个同步脉冲 (PULSE WITH) 输出参数
        public int GetSyrisPara(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.GetSyris(Address);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.SYRIS, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]);

            return retvalue;
        }
        #endregion

        #region 50、设置 1 个同步脉冲 (PULSE WITH) 输出参数
        public int SetSyrisPara(byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.SetSyris(Address, sndData);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.SYRIS, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion

        #region 6、识别 1 张 GEN2 标签
        public int GetEPCSingleCard(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.Identify6C(Address);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);

            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.EPC_IDEN, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]);

            return retvalue;
        }
        #endregion

        #region 7、读取 GEN2 标签
        public int GetEPCCard(ref byte[] rcvData, byte mem, byte state, byte len)
        {
            byte[] cmdDataBytes = pcCommand.Read6C(Address, mem, state, len);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.EPC_RW, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]);

            return retvalue;
        }
        #endregion

        #region 8、写 GEN2 标签
        public int SetEPCCard(byte mem, byte state, byte len, byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.Write6C(Address, mem, state, len, sndData);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.EPC_RW, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion

        #region 9、识别多张 GEN2 标签
        /// <summary>
        /// The payload here starts at byte 5 and is rtnData[5] times rtnData[6] plus 2 bytes long,
        /// so bytes 5 and 6 stay at the front of rcvData. Example: 3 and 14 give 44 bytes, indexes
        /// 5 through 48.
        /// </summary>
        public int GetEPCMultCard(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.Identify6CMult(Address);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);

            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.EPC_MULT, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 5, rtnData[5]*rtnData[6]+2);

            return retvalue;
        }
        #endregion

        #region 10、设置 GEN2 标签过滤条件并读取 GEN2 标签
        /// <summary>
        /// appointLen and appointData are passed to P30Command to build a filtered read. The reply
        /// is checked against EPC_APPOINT, the same code DealMultCard handles on the event path.
        /// </summary>
        public int GetEPCAppointCard(ref byte[] rcvData, byte mem, byte state, byte len, byte appointLen, byte[] appointData)
        {
            byte[] cmdDataBytes = pcCommand.Read6CAppoint(Address, mem, state, len,appointLen,appointData);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.EPC_APPOINT, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]);

            return retvalue;
        }
        #endregion

        #region 11、设置 GEN2 标签过滤条件并写 GEN2 标签
        /// <summary>
        /// Checked against EPC_APPOINT with COMM_SET, so a rejected reply yields Quote.ERROR_SET.
        /// </summary>
        public int SetEPCAppointCard(byte mem, byte state, byte len, 
            byte[] sndData, byte appointLen, byte[] appointData)
        {
            byte[] cmdDataBytes = pcCommand.Write6CAppoint(Address, mem, state, len, sndData,appointLen,appointData);
            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.EPC_APPOINT, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion

        #region 6、识别 1 张 ISO18000-6B 标签
        /// <summary>
        /// ISO18000-6B identify uses its own ISO6B_IDEN code, whereas P20Comm checks both standards
        /// against one reply code.
        /// </summary>
        public int GetISO6BSingleCard(ref byte[] rcvData)
        {
            byte[] cmdDataBytes = pcCommand.Identify6B(Address);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.ISO6B_IDEN, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]);

            return retvalue;
        }
        #endregion

        #region 7、读取 ISO18000-6B 标签
        public int GetISO6BCard(ref byte[] rcvData, byte state, byte len)
        {
            byte[] cmdDataBytes = pcCommand.Read6B(Address, state, len);

            byte[] rtnData = new byte[1];
            int retvalue = base.Communication(ref rtnData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rtnData, P30Quote.ISO6B_RW, P30Quote.COMM_GET);
            if (retvalue == 0)
                rcvData = ConvetToolBase.GetData(rtnData, 6, rtnData[5]);

            return retvalue;
        }
        #endregion

        #region 8、写 ISO18000-6B 标签
        /// <summary>
        /// Reading and writing ISO18000-6B tags share ISO6B_RW; only COMM_GET or COMM_SET decides
        /// which error code a failure returns.
        /// </summary>
        public int SetISO6BCard(byte state, byte len, byte[] sndData)
        {
            byte[] cmdDataBytes = pcCommand.Write6B(Address, state, len, sndData);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.ISO6B_RW, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion

        #region 12、设置安全模式
        /// <summary>
        /// Passes only Address to P30Command. Success needs the reply to echo SECRET with 0 in byte
        /// 4.
        /// </summary>
        public int SetSecret()
        {
            byte[] cmdDataBytes = pcCommand.SetSecret(Address);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.SECRET, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion

        #region 16、系统复位
        /// <summary>
        /// Success means only that the reply echoed SOFTRESET with 0 in byte 4.
        /// </summary>
        public int SetReset()
        {
            byte[] cmdDataBytes = pcCommand.SetReset(Address);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.SOFTRESET, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion

        #region 18、设置 1 个工作地址
        /// <summary>
        /// The reply is checked against the INFO code, the same as GetInfomation. Only after it
        /// passes does ReadInformation.Address take para, so later frames go to the new address.
        /// </summary>
        public int SetAddress(int para)
        {
            byte[] cmdDataBytes = pcCommand.SetAddress(Address,para);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.INFO, P30Quote.COMM_SET);
            if (retvalue == 0)
                ReadInformation.Address = para;

            return retvalue;
        }
        #endregion

        #region 59、远程设置 1 个 GPO 通道状态
        /// <summary>
        /// position and state go to P30Command.SetRemote, and the reply must echo REMOTE.
        /// </summary>
        public int SetRemote(byte position, byte state)
        {
            byte[] cmdDataBytes = pcCommand.SetRemote(Address, position, state);

            byte[] rcvData = new byte[0];
            int retvalue = base.Communication(ref rcvData, cmdDataBytes);
            retvalue = CheckRecvData(retvalue, rcvData, P30Quote.REMOTE, P30Quote.COMM_SET);

            return retvalue;
        }
        #endregion

        #endregion
    }
}
