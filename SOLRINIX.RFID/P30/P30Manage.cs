/*
 * Parses P30 reader reply frames out of a byte stream. InputReceived gathers incoming bytes into a
 * private buffer that lasts between calls and passes it to InputManage. InputManage cuts complete
 * frames off the front, fills a CommandInfo for each one and raises InfoReceived. The overload
 * with infoList returns the parsed frames in a list instead of raising the event. A frame that has
 * not fully arrived stays in the buffer until more bytes come, so bytes must be fed in arrival
 * order.
 */
using System;
using System.Collections.Generic;
using SOLRINIX.Base;
using SOLRINIX.Communication;

namespace SOLRINIX.RFID.P30
{
    public class P30Manage : P30Quote
    {
        #region public function and properties

        public delegate void InfoReceivedEventHandler(CommandInfo info);

        /// <summary>
        /// Raised synchronously from InputManage for each delivered frame, before that frame is
        /// removed from the buffer.
        /// </summary>
        public event InfoReceivedEventHandler InfoReceived;

        /// <summary>
        /// The backing field is the one CommandInfo that the event-raising parser overwrites for
        /// every frame.
        /// </summary>
        public virtual CommandInfo CmdInfo
        {
            get { return _cmdInfo; }
            set { _cmdInfo = value; }
        }

        /// <summary>
        /// Moves the caller's bytes into _manageBuffer and points the caller's variable at a new
        /// empty list, so the same bytes are not fed twice; any partial frame left from earlier
        /// calls is parsed together with the new bytes.
        /// </summary>
        public void InputReceived(ref List<byte> inputBuffer)
        {
            if (inputBuffer.Count >= 0)
            {
                _manageBuffer.AddRange(inputBuffer);
                inputBuffer = new List<byte>();
                InputManage(ref _manageBuffer);
            }
        }

        public bool InputManage(ref List<byte> inputBuffer)
        {
            // True once at least one frame has been delivered during this call.
            var result = false;

            try
            {
                // Seven bytes is the fixed reply header: start 0xCC, address low and high, two
                // command bytes, a count byte and a size byte.
                while (inputBuffer.Count >= LEN_SEVEN)
                {
                    #region verify data validity

                    // Discards bytes until the buffer starts with SOI_RECIVE, which resynchronises
                    // the parser after stray or cut-off bytes.
                    while (inputBuffer[0] != SOI_RECIVE)
                    {
                        inputBuffer.RemoveAt(0);
                        if (inputBuffer.Count < LEN_SEVEN) { break; }
                    }

                    if (inputBuffer.Count < LEN_SEVEN) { break; }
                    #endregion

                    // Every frame overwrites this same _cmdInfo object, so event handlers must
                    // copy anything they keep; CID2 and RTN are both read from byte 4.
                    _cmdInfo.Address = Convert.ToInt32(inputBuffer[1] + inputBuffer[2] * 256);
                    _cmdInfo.CID = Convert.ToInt32(inputBuffer[3]) + Convert.ToInt32(inputBuffer[4]) * 256;
                    _cmdInfo.CID1 = Convert.ToInt32(inputBuffer[3]);
                    _cmdInfo.CID2 = Convert.ToInt32(inputBuffer[4]);
                    _cmdInfo.RTN = Convert.ToInt32(inputBuffer[4]);
                    _cmdInfo.Count = Convert.ToInt32(inputBuffer[5]);
                    _cmdInfo.Long = Convert.ToInt32(inputBuffer[6]);
                    _cmdInfo.Length = 0;

                    // Multi-tag and matched replies hold count records of Long bytes each,
                    // starting after the header. Example: count 3 and Long 12 give 36 data bytes,
                    // and a 43-byte frame is removed.
                    if ((_cmdInfo.CID1 == EPC_MULT || _cmdInfo.CID1 == EPC_APPOINT) && _cmdInfo.Count > 0)
                    {
                        _cmdInfo.Length = _cmdInfo.Count * _cmdInfo.Long;
                        // If the data has not all arrived, stop and keep the frame for the next
                        // call.
                        if (inputBuffer.Count < (LEN_SEVEN + _cmdInfo.Length)) { break; }

                        _cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SEVEN, _cmdInfo.Length);

                        result = true;
                        if (InfoReceived != null) InfoReceived(_cmdInfo);
                    }
                    else if ((_cmdInfo.CID1 == ISO6B_IDEN || _cmdInfo.CID1 == EPC_IDEN) && _cmdInfo.Count > 0)
                    {
                        // For identify replies, byte 5 is the data byte count and Count becomes 1
                        // for a single tag. Data is taken from offset 6, so it includes byte 6.
                        // Example: byte 5 = 8 takes bytes 6 to 13, and a 15-byte frame is removed.
                        _cmdInfo.Length = _cmdInfo.Count;
                        _cmdInfo.Count = 1;
                        if (inputBuffer.Count < (LEN_SEVEN + _cmdInfo.Length)) { break; }

                        _cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SIX, _cmdInfo.Length);

                        result = true;
                        if (InfoReceived != null) InfoReceived(_cmdInfo);
                    }
                    else if (_cmdInfo.CID1 == EPC_RW && _cmdInfo.RTN == 0)
                    {
                        // Successful read or write replies (action byte 0) carry Count - 1 data
                        // bytes from offset 6.
                        _cmdInfo.Length = _cmdInfo.Count - 1;
                        if (inputBuffer.Count < (LEN_SEVEN + _cmdInfo.Length)) { break; }

                        _cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SIX, _cmdInfo.Length);

                        result = true;
                        if (InfoReceived != null) InfoReceived(_cmdInfo);
                    }


                    // Frames that match no case, such as reads with a nonzero action byte, drop
                    // only the 7 header bytes because Length stays 0.
                    inputBuffer.RemoveRange(0, LEN_SEVEN + _cmdInfo.Length);

                }


            }
            catch (Exception ex)
            {
                throw ex;

            }
            return result;
        }

        public bool InputManage(ref List<byte> inputBuffer, ref List<CommandInfo> infoList)
        {
            var result = false;
            // infoList is replaced rather than appended to, so it holds only the frames parsed in
            // this call.
            infoList = new List<CommandInfo>();
            try
            {
                while (inputBuffer.Count >= LEN_SEVEN)
                {
                    #region verify data validity

                    while (inputBuffer[0] != SOI_RECIVE)
                    {
                        inputBuffer.RemoveAt(0);
                        if (inputBuffer.Count < LEN_SEVEN) { break; }
                    }

                    if (inputBuffer.Count < LEN_SEVEN) { break; }
                    #endregion

                    // A fresh CommandInfo for each frame keeps the list entries independent;
                    // _cmdInfo ends up holding the last frame parsed.
                    _cmdInfo = new CommandInfo();
                    _cmdInfo.Address = Convert.ToInt32(inputBuffer[1] + inputBuffer[2] * 256);
                    _cmdInfo.CID = Convert.ToInt32(inputBuffer[3]) + Convert.ToInt32(inputBuffer[4]) * 256;
                    _cmdInfo.CID1 = Convert.ToInt32(inputBuffer[3]);
                    _cmdInfo.CID2 = Convert.ToInt32(inputBuffer[4]);
                    _cmdInfo.RTN = Convert.ToInt32(inputBuffer[4]);
                    _cmdInfo.Count = Convert.ToInt32(inputBuffer[5]);
                    _cmdInfo.Long = Convert.ToInt32(inputBuffer[6]);
                    _cmdInfo.Length = 0;

                    if ((_cmdInfo.CID1 == EPC_MULT || _cmdInfo.CID1 == EPC_APPOINT) && _cmdInfo.Count > 0)
                    {
                        _cmdInfo.Length = _cmdInfo.Count * _cmdInfo.Long;
                        if (inputBuffer.Count < (LEN_SEVEN + _cmdInfo.Length)) { break; }

                        _cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SEVEN, _cmdInfo.Length);

                        infoList.Add(_cmdInfo);
                        result = true;
                    }
                    else if ((_cmdInfo.CID1 == ISO6B_IDEN || _cmdInfo.CID1 == EPC_IDEN) && _cmdInfo.Count > 0)
                    {
                        _cmdInfo.Length = _cmdInfo.Count;
                        _cmdInfo.Count = 1;
                        if (inputBuffer.Count < (LEN_SEVEN + _cmdInfo.Length)) { break; }

                        _cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SIX, _cmdInfo.Length);

                        infoList.Add(_cmdInfo);
                        result = true;
                    }
                    else if (_cmdInfo.CID1 == EPC_RW && _cmdInfo.RTN == 0)
                    {
                        _cmdInfo.Length = _cmdInfo.Count - 1;
                        if (inputBuffer.Count < (LEN_SEVEN + _cmdInfo.Length)) { break; }

                        _cmdInfo.DataBytes = ConvetToolBase.GetData(inputBuffer, LEN_SIX, _cmdInfo.Length);


                        infoList.Add(_cmdInfo);
                        result = true;
                    }


                    inputBuffer.RemoveRange(0, LEN_SEVEN + _cmdInfo.Length);


                }


            }
            catch (Exception ex)
            {
                throw ex;

            }
            return result;
        }
        #endregion

        #region private field and implementation

        private CommandInfo _cmdInfo = new CommandInfo();
        /// <summary>
        /// Holds the bytes not yet parsed between InputReceived calls.
        /// </summary>
        private List<byte> _manageBuffer = new List<byte>();

        #endregion
    }
}
