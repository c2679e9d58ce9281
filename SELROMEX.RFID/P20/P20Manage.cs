/*
 * Splits a stream of reader bytes into frames and reports the ones that carry tag data. A frame
 * starts with SOI_RECIVE, followed by a two-byte little-endian address, a two-byte command code in
 * bytes 3 and 4, and a count in byte 5; the payload starts at LEN_SIX. The instance path copies
 * input into _manageBuffer, parses it while _manageflag blocks re-entry, and raises InfoReceived
 * for each complete data frame. The static overload parses the same way but collects new
 * CommandInfo objects in a list instead of raising events. Incomplete frames stay buffered for the
 * next call.
 */
using System;
using System.Collections.Generic;
using SELROMEX.RFID;
using SOLRINIX.Base;
using SOLRINIX.Communication;
namespace SELROMEX.RFID.P20
{
    public class P20Manage : P20Quote
    {
        public delegate void InfoReceivedEventHandler(CommandInfo info);
        public event InfoReceivedEventHandler InfoReceived;

        /// <summary>
        /// _cmdInfo is one shared instance overwritten for every frame, so a subscriber that keeps
        /// the reference will see the next frame's values; copy what is needed inside the handler.
        /// </summary>
        public virtual CommandInfo CmdInfo
        {
            get { return _cmdInfo; }
            set { _cmdInfo = value; }
        }
        private CommandInfo _cmdInfo = new CommandInfo();

        /// <summary>
        /// True while InputManage runs; InputReceived returns at once while it is set, leaving the
        /// caller's bytes in place.
        /// </summary>
        private bool _manageflag = false;

        /// <summary>
        /// 控制器处理数据类方法
        /// </summary>
        public void InputReceived(ref List<byte> inputBuffer)
        {
            if (inputBuffer.Count < 0 || _manageflag)
                return;
            _manageBuffer.AddRange(inputBuffer);
            // Replaces the caller's list through ref, which is how P20Comm's _recvBuffer is
            // emptied after its bytes are moved.
            inputBuffer = new List<byte>();

            InputManage(ref _manageBuffer);
        }

        private List<byte> _manageBuffer = new List<byte>();

        public List<byte> ReceiveBuffer = new List<byte>();

        public bool InputManage(ref List<byte> inputBuffer)
        {
            bool retvalue = false;
            _manageflag = true;
            try
            {
                while (inputBuffer.Count >= LEN_SIX)
                {
                    // 判断包头
                    while (inputBuffer[0] != SOI_RECIVE)
                    {
                        // Drops bytes until one equals SOI_RECIVE, resynchronising after noise or
                        // a partial frame; it stops early once fewer than LEN_SIX bytes remain.
                        inputBuffer.RemoveAt(0);

                        if (inputBuffer.Count < LEN_SIX)
                            break;
                    }

                    if (inputBuffer.Count < LEN_SIX)
                        break;

                    // Example: bytes 1 and 2 of 0x34 and 0x12 give address 0x1234. Bytes 3 and 4
                    // combine the same way into CID, while CID1 and CID2 keep them apart.
                    _cmdInfo.Address = Convert.ToInt32(inputBuffer[1] + inputBuffer[2] * 256);
                    _cmdInfo.CID = Convert.ToInt32(inputBuffer[3]) + Convert.ToInt32(inputBuffer[4]) * 256;
                    _cmdInfo.CID1 = Convert.ToInt32(inputBuffer[3]);
                    _cmdInfo.CID2 = Convert.ToInt32(inputBuffer[4]);
                    _cmdInfo.RTN = Convert.ToInt32(inputBuffer[5]);
                    // Byte 5 is stored both as RTN and as Count; for data frames it is one more
                    // than the payload length.
                    _cmdInfo.Count = Convert.ToInt32(inputBuffer[5]);
                    _cmdInfo.Length = 0;

                    if ((_cmdInfo.CID == IDEN_6B || _cmdInfo.CID == IDEN_6C) && _cmdInfo.RTN > 0)
                    {
                        // Example: Count 13 gives Length 12, so the frame needs LEN_SIX plus 12
                        // bytes. If fewer are buffered the loop stops and waits for more data.
                        _cmdInfo.Length = _cmdInfo.Count - 1;

                        if (inputBuffer.Count < LEN_SIX + _cmdInfo.Length)
                            break;

                        _cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SIX, _cmdInfo.Length);
                        retvalue = true;

                        if(InfoReceived != null)
                            InfoReceived(_cmdInfo);
                    }
                    else if ((_cmdInfo.CID == GET_6B || _cmdInfo.CID == SET_6B || _cmdInfo.CID == GET_6C || _cmdInfo.CID == SET_6C) && _cmdInfo.RTN > 0)
                    {
                        _cmdInfo.Length = _cmdInfo.Count - 1;

                        if (inputBuffer.Count < LEN_SIX + _cmdInfo.Length)
                            break;

                        _cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SIX, _cmdInfo.Length);
                        retvalue = true;

                        if (InfoReceived != null)
                            InfoReceived(_cmdInfo);
                    }

                    // Frames with another CID or a zero byte 5 keep Length at 0, so only their
                    // header is removed; data frames are removed together with their payload.
                    inputBuffer.RemoveRange(0, LEN_SIX + _cmdInfo.Length);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Cleared in finally so an exception during parsing does not leave InputReceived
                // permanently blocked.
                _manageflag = false;
            }

            return retvalue;
        }

        /// <summary>
        /// Leaves inputBuffer holding only an incomplete trailing frame, replaces infoList with a
        /// new list, and returns true if at least one data frame was added. It neither reads nor
        /// sets _manageflag.
        /// </summary>
        public static bool InputManage(ref List<byte> inputBuffer, ref List<CommandInfo> infoList)
        {
            bool retvalue = false;
            infoList = new List<CommandInfo>();
            CommandInfo cmdInfo = new CommandInfo();
            try
            {
                while (inputBuffer.Count >= LEN_SIX)
                {
                    // 判断包头
                    while (inputBuffer[0] != SOI_RECIVE)
                    {
                        inputBuffer.RemoveAt(0);

                        if (inputBuffer.Count < LEN_SIX)
                            break;
                    }

                    if (inputBuffer.Count < LEN_SIX)
                        break;

                    // A fresh CommandInfo per frame keeps each list entry independent, unlike the
                    // shared _cmdInfo of the instance path.
                    cmdInfo = new CommandInfo();
                    cmdInfo.Address = Convert.ToInt32(inputBuffer[1] + inputBuffer[2] * 256);
                    cmdInfo.CID = Convert.ToInt32(inputBuffer[3]) + Convert.ToInt32(inputBuffer[4]) * 256;
                    cmdInfo.CID1 = Convert.ToInt32(inputBuffer[3]);
                    cmdInfo.CID2 = Convert.ToInt32(inputBuffer[4]);
                    cmdInfo.RTN = Convert.ToInt32(inputBuffer[5]);
                    cmdInfo.Count = Convert.ToInt32(inputBuffer[5]);
                    cmdInfo.Length = 0;

                    if ((cmdInfo.CID == IDEN_6B || cmdInfo.CID == IDEN_6C) && cmdInfo.RTN > 0)
                    {
                        cmdInfo.Length = cmdInfo.Count - 1;

                        if (inputBuffer.Count < LEN_SIX + cmdInfo.Length)
                            break;

                        cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SIX, cmdInfo.Length);
                        infoList.Add(cmdInfo);
                        retvalue = true;
                    }
                    else if ((cmdInfo.CID == GET_6B || cmdInfo.CID == SET_6B || cmdInfo.CID == GET_6C || cmdInfo.CID == SET_6C) && cmdInfo.RTN > 0)
                    {
                        cmdInfo.Length = cmdInfo.Count - 1;

                        if (inputBuffer.Count < LEN_SIX + cmdInfo.Length)
                            break;

                        cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SIX, cmdInfo.Length);
                        infoList.Add(cmdInfo);
                        retvalue = true;
                    }

                    inputBuffer.RemoveRange(0, LEN_SIX + cmdInfo.Length);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retvalue;
        }
    }
}
