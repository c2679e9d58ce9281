/*
 * Builds P30 request frames as byte arrays by appending to a List<byte>, so the frame length
 * follows from what is added rather than from a preset size. The layout is: start byte SOI_SEND,
 * the address low byte then high byte, a command group byte and an action byte from P30Quote, a
 * payload length byte, the payload, and a checksum over every earlier byte. Basic commands use
 * COMM_GET or COMM_SET as the action byte. The network, bus and remote settings use SENIOR_GET or
 * SENIOR_SET. Nothing is sent or stored here, and each call returns a new array.
 */
using System;
using System.Collections.Generic;
using SOLRINIX.Base;

namespace SOLRINIX.RFID.P30
{
    public class P30Command : P30Quote
    {
        #region private
        /// <summary>
        /// Narrows ConvetToolBase.Checksum to one byte for array buffers.
        /// </summary>
        private byte ReturnCheckSum(byte[] buff, int start, int len)
        {
            return (byte)ConvetToolBase.Checksum(buff, start, len);
        }

        /// <summary>
        /// List overload used by every builder here, always with start 0 and the current count, so
        /// the checksum covers everything appended so far but not itself.
        /// </summary>
        private byte ReturnCheckSum(List<byte> buff, int start, int len)
        {
            return (byte)ConvetToolBase.Checksum(buff, start, len);
        }
        #endregion

        #region general

        public byte[] GetInformation()
        {
            // Writes ADDR_PUB into both address bytes, so the address field reads 0xFFFF and no
            // address argument is needed; SetAddress uses the same INFO group with COMM_SET.
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add(ADDR_PUB);
            protocalData.Add(ADDR_PUB);
            protocalData.Add(INFO);
            protocalData.Add(COMM_GET);
            protocalData.Add(0x00);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] GetParameters(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            // The address is split low byte first: 0x0102 sends 0x02 then 0x01. The byte casts
            // keep 8 bits each, so only 0 to 0xFFFF is represented.
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(PARA);
            protocalData.Add(COMM_GET);
            protocalData.Add(0x00);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] SetParameters(int address, byte[] para)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(PARA);
            protocalData.Add(COMM_SET);
            // The length byte holds para.Length while AddRange appends every element, so para must
            // stay within 255 bytes for the two to agree.
            protocalData.Add((byte)para.Length);
            protocalData.AddRange(para);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        /// <summary>
        /// TCP/IP, CAN bus and SYRIS settings use the SENIOR_GET and SENIOR_SET action bytes
        /// instead of COMM_GET and COMM_SET; otherwise these get/set pairs mirror GetParameters and
        /// SetParameters.
        /// </summary>
        public byte[] GetTcpip(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(TCPIP);
            protocalData.Add(SENIOR_GET);
            protocalData.Add(0x00);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] SetTcpip(int address, byte[] para)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(TCPIP);
            protocalData.Add(SENIOR_SET);
            protocalData.Add((byte)para.Length);
            protocalData.AddRange(para);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        /// <summary>
        /// Same frame as GetTcpip, but with the CANBUS group byte.
        /// </summary>
        public byte[] GetCanbus(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(CANBUS);
            protocalData.Add(SENIOR_GET);
            protocalData.Add(0x00);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] SetCanbus(int address, byte[] para)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(CANBUS);
            protocalData.Add(SENIOR_SET);
            protocalData.Add((byte)para.Length);
            protocalData.AddRange(para);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        /// <summary>
        /// Same frame as GetTcpip, but with the SYRIS group byte.
        /// </summary>
        public byte[] GetSyris(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(SYRIS);
            protocalData.Add(SENIOR_GET);
            protocalData.Add(0x00);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] SetSyris(int address, byte[] para)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(SYRIS);
            protocalData.Add(SENIOR_SET);
            protocalData.Add((byte)para.Length);
            protocalData.AddRange(para);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }
        #endregion

        #region 6C command

        /// <summary>
        /// Empty payload with the EPC_IDEN group; P30Manage reads a reply with this group byte as
        /// one tag whose byte count sits in the count field.
        /// </summary>
        public byte[] Identify6C(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(EPC_IDEN);
            protocalData.Add(COMM_GET);
            protocalData.Add(0x00);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] Read6C(int address, byte mem, byte state, byte length)
        {
            // Converts the byte count to 16-bit words, rounding up: length 7 gives 4, length 6
            // gives 3.
            var wordLen = length % 2 > 0 ? (length / 2 + 1) : (length / 2);
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(EPC_RW);
            protocalData.Add(COMM_GET);
            // The payload is always three bytes: mem, state and the word count.
            protocalData.Add(0x03);
            protocalData.Add(mem);
            protocalData.Add(state);
            protocalData.Add((byte)wordLen);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] Write6C(int address, byte mem, byte state, byte length, byte[] data)
        {
            // Same rounded-up word count as Read6C; it drives both the length byte and the word
            // count byte.
            var wordLen = length % 2 > 0 ? (length / 2 + 1) : (length / 2);
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(EPC_RW);
            protocalData.Add(COMM_SET);
            // The payload length counts mem, state, the word count byte and wordLen * 2 data
            // bytes. Example: length 5 gives wordLen 3 and a length byte of 9.
            protocalData.Add((byte)(3 + wordLen * 2));
            protocalData.Add(mem);
            protocalData.Add(state);
            protocalData.Add((byte)wordLen);
            // All of data is appended whatever length says, so data must hold exactly length bytes
            // for the payload to match the length byte and the word count.
            protocalData.AddRange(data);
            // An odd byte count gets one zero pad byte to complete the last word: 5 data bytes
            // plus the pad fill the 6 bytes that 3 words announce.
            if (length % 2 > 0)
            {
                protocalData.Add(0x00);//fill byte.
            }
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }
        #endregion

        #region multi reader

        /// <summary>
        /// EPC_MULT group with an empty payload; P30Manage splits its reply into count records of
        /// Long bytes each.
        /// </summary>
        public byte[] Identify6CMult(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(EPC_MULT);
            protocalData.Add(COMM_GET);
            protocalData.Add(0x00);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        /// <summary>
        /// Addresses one tag through a match pattern: appointLen and the pattern bytes go before
        /// mem, state and the word count.
        /// </summary>
        public byte[] Read6CAppoint(int address, byte mem, byte state, byte length, byte appointLen, byte[] appointData)
        {
            var wordLen = length % 2 > 0 ? (length / 2 + 1) : (length / 2);
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(EPC_APPOINT);
            protocalData.Add(COMM_GET);
            // The payload is the appointLen byte, the pattern bytes, mem, state and the word
            // count, which is 4 + appointLen bytes.
            protocalData.Add((byte)(4 + appointLen));
            protocalData.Add(appointLen);
            byte appoint = 0;
            // Exactly appointLen pattern bytes are written whatever appointData holds. An element
            // that cannot be read, because appointData is shorter or null, throws inside the try
            // and is sent as 0x00. Example: appointLen 4 with two data bytes sends a0, a1, 0x00,
            // 0x00.
            for (int i = 0; i < appointLen; i++)
            {
                // Reset on every pass so that a failed read sends 0x00 rather than repeating the
                // previous pattern byte.
                appoint = 0x00;
                try
                {
                    appoint = appointData[i];
                }
                catch { }
                protocalData.Add(appoint);
            }
            protocalData.Add(mem);
            protocalData.Add(state);
            protocalData.Add((byte)wordLen);
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] Write6CAppoint(int address, byte mem, byte state, byte length, byte[] data, byte appointLen, byte[] appointData)
        {
            var appoint = (byte)0;
            var wordLen = length % 2 > 0 ? (length / 2 + 1) : (length / 2);
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));
            protocalData.Add(EPC_APPOINT);
            protocalData.Add(COMM_SET);
            // Counts the appointLen byte, the pattern bytes, mem, state, the word count and
            // wordLen * 2 data bytes: length 5 with appointLen 4 gives 4 + 6 + 4 = 14.
            protocalData.Add((byte)(4 + wordLen * 2 + appointLen));
            protocalData.Add(appointLen);
            for (var i = 0; i < appointLen; i++)
            {
                appoint = 0x00;
                try
                {
                    appoint = appointData[i];
                }
                catch { }
                protocalData.Add(appoint);
            }
            protocalData.Add(mem);
            protocalData.Add(state);
            protocalData.Add((byte)wordLen);//word length.
            // data is appended whole, so it must hold exactly length bytes to agree with the
            // length byte and the word count; an odd count is padded below as in Write6C.
            protocalData.AddRange(data);
            if (length % 2 > 0)
            {
                protocalData.Add(0x00);//fill byte.
            }
            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }
        #endregion

        #region iso 6B
        /// <summary>
        /// ISO6B_IDEN group with an empty payload; P30Manage parses its reply the same way as an
        /// Identify6C reply.
        /// </summary>
        public byte[] Identify6B(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));

            protocalData.Add(ISO6B_IDEN);
            protocalData.Add(COMM_GET);
            protocalData.Add(0x00);

            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] Read6B(int address, byte state, byte length)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));

            protocalData.Add(ISO6B_RW);
            protocalData.Add(COMM_GET);
            // The payload is state and length; here length is a byte count and is not converted to
            // words as in the 6C commands.
            protocalData.Add(0x02);
            protocalData.Add(state);
            protocalData.Add(length);

            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] Write6B(int address, byte state, byte length, byte[] data)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));

            protocalData.Add(ISO6B_RW);
            protocalData.Add(COMM_SET);
            // The length byte counts state, length and the data; data is appended whole, so it
            // must hold exactly length bytes.
            protocalData.Add((byte)(2 + length));
            protocalData.Add(state);
            protocalData.Add(length);
            protocalData.AddRange(data);

            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }
        #endregion

        #region reset command

        /// <summary>
        /// Both reset-region commands carry no payload; only the group byte, SECRET here and
        /// SOFTRESET in SetReset, tells them apart.
        /// </summary>
        public byte[] SetSecret(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));

            protocalData.Add(SECRET);
            protocalData.Add(COMM_SET);
            protocalData.Add(0x00);

            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        public byte[] SetReset(int address)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));

            protocalData.Add(SOFTRESET);
            protocalData.Add(COMM_SET);
            protocalData.Add(0x00);

            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }
        #endregion

        #region special command

        /// <summary>
        /// Uses the INFO group like GetInformation, but with COMM_SET and a two-byte payload
        /// holding the new address paraAddr low byte first; the header still carries the current
        /// address.
        /// </summary>
        public byte[] SetAddress(int address, int paraAddr)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));

            protocalData.Add(INFO);
            protocalData.Add(COMM_SET);
            protocalData.Add(0x02);
            protocalData.Add((byte)(paraAddr % 256));
            protocalData.Add((byte)(paraAddr / 256));

            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }

        /// <summary>
        /// REMOTE group with SENIOR_SET; the payload is two bytes, position then state.
        /// </summary>
        public byte[] SetRemote(int address, byte position, byte state)
        {
            List<byte> protocalData = new List<byte>();
            protocalData.Add(SOI_SEND);
            protocalData.Add((byte)(address % 256));
            protocalData.Add((byte)(address / 256));

            protocalData.Add(REMOTE);
            protocalData.Add(SENIOR_SET);
            protocalData.Add(0x02);
            protocalData.Add(position);
            protocalData.Add(state);

            protocalData.Add(ReturnCheckSum(protocalData, 0, protocalData.Count));
            return protocalData.ToArray();
        }
        #endregion
    }
}
