/*
 * Builds request frames for the P20 reader protocol as byte arrays; nothing is sent here. Each
 * frame has the same layout: start byte SOI_SEND, the device address low byte then high byte, two
 * command bytes, a payload length byte, the payload, and a final checksum byte computed over all
 * the bytes before it. Each method fills a fixed-size array through a running index i, so the
 * array size has to equal the number of bytes written.
 */
using System.Collections.Generic;
using SOLRINIX.Base;

namespace SELROMEX.RFID.P20
{
    public class P20Command : P20Quote
    {
        /// <summary>
        /// Narrows the shared ConvetToolBase.Checksum result to one byte; callers pass start 0 and
        /// the count already written, so the checksum slot itself is not included.
        /// </summary>
        private byte ReturnCheckSum(byte[] buff, int start, int len)
        {
            return (byte)ConvetToolBase.Checksum(buff, start, len);
        }

        /// <summary>
        /// List overload of the same one-byte narrowing.
        /// </summary>
        private byte ReturnCheckSum(List<byte> buff, int start, int len)
        {
            return (byte)ConvetToolBase.Checksum(buff, start, len);
        }

        /// <summary>
        /// Uses the fixed address bytes 0xAA, 0xBB instead of a caller address; read low byte first
        /// they form P20Quote.ADDR_INFO, and the command pair 0x80, 0x20 forms GET_INFO.
        /// </summary>
        public byte[] GetInformation()
        {
            var i = 0;
            var s = new byte[LEN_SEVEN];
            s[i++] = SOI_SEND;
            s[i++] = 0xAA;
            s[i++] = 0xBB;
            s[i++] = 0x80;
            s[i++] = 0x20;
            s[i++] = 0x00;
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        public byte[] Identify6B(int address)
        {
            var i = 0;
            var s = new byte[LEN_SEVEN];
            s[i++] = SOI_SEND;
            // The address is split low byte first: 0x1234 sends 0x34 then 0x12. The byte casts
            // keep 8 bits each, so only addresses 0 to 0xFFFF survive the split.
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            // Command pair 0x01, 0x07 read low byte first is P20Quote.IDEN_6B; the payload is
            // empty, so the length byte is 0 and the frame is seven bytes.
            s[i++] = 0x01;
            s[i++] = 0x07;
            s[i++] = 0x00;
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        public byte[] Read6B(int address, byte state, byte length)
        {
            var i = 0;
            // Nine bytes: the six header bytes, state, length and the checksum.
            var s = new byte[9];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x02;
            s[i++] = 0x07;
            s[i++] = 0x02;
            s[i++] = state;
            // Here length is a byte count sent as it is, unlike the 6C methods, which convert it
            // to words.
            s[i++] = length;
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        public byte[] Write6B(int address, byte state, byte length, byte[] data)
        {
            var i = 0;
            // Sized for the header, state, length byte, length data bytes and the checksum; data
            // must hold at least length bytes because the loop indexes it directly. Example:
            // length 4 gives a 13-byte frame with payload length byte 6.
            var s = new byte[9 + length];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x03;
            s[i++] = 0x07;
            // The payload length counts state and the length byte as well as the data.
            s[i++] = (byte)(2 + length);
            s[i++] = state;
            s[i++] = length;
            for (var j = 0; j < length; j++)
            {
                s[i++] = data[j];
            }
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        public byte[] Identify6C(int address)
        {
            var i = 0;
            var s = new byte[LEN_SEVEN];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x01;
            s[i++] = 0x08;
            s[i++] = 0x00;
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        public byte[] Read6C(int address, byte mem, byte state, byte length)
        {
            var i = 0;
            // Ten bytes: the header, mem, state, the word count and the checksum.
            var s = new byte[10];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x02;
            s[i++] = 0x08;
            s[i++] = 0x03;
            s[i++] = mem;
            s[i++] = state;
            // Converts the byte count to 16-bit words, rounding up: length 5 sends 3, length 4
            // sends 2.
            s[i++] = (byte)(length % 2 > 0 ? (length / 2 + 1) : (length / 2));//word length.
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        public byte[] Write6C(int address, byte mem, byte state, byte length, byte[] data)
        {
            // Word count rounded up as in Read6C; it sizes both the frame and the payload.
            var len = length % 2 > 0 ? (length / 2 + 1) : (length / 2);//word length.
            var i = 0;
            // Example: length 5 gives len 3, a 16-byte frame and payload length byte 9 (mem,
            // state, word count and 6 data bytes).
            var s = new byte[10 + len * 2];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x03;
            s[i++] = 0x08;
            s[i++] = (byte)(3 + len * 2);
            s[i++] = mem;
            s[i++] = state;
            s[i++] = (byte)len;//word length.
            for (var j = 0; j < length; j++)
            {
                s[i++] = data[j];
            }
            // An odd byte count leaves the last word half full, so one zero byte completes it;
            // without it the checksum would land in the pad slot and the last array byte would
            // stay 0.
            if (length % 2 > 0)
            {
                s[i++] = 0x00;//fill byte.
            }
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        /// <summary>
        /// Command pair 0x82, 0x30 matches P20Quote.GET_PARA; SetParameters sends 0x81, 0x30
        /// (SET_PARA) with the parameter bytes as payload.
        /// </summary>
        public byte[] GetParameters(int address)
        {
            var i = 0;
            var s = new byte[LEN_SEVEN];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x82;
            s[i++] = 0x30;
            s[i++] = 0x00;
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        public byte[] SetParameters(int address, byte[] para)
        {
            var i = 0;
            // Seven fixed bytes plus the parameters; the length byte is a cast, so para must stay
            // within 255 bytes for it to match.
            var len = para.Length + LEN_SEVEN;
            var s = new byte[len];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x81;
            s[i++] = 0x30;
            s[i++] = (byte)para.Length;
            for (var j = 0; j < para.Length; j++)
            {
                s[i++] = para[j];
            }
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        /// <summary>
        /// The header carries the current address and the payload carries the new address paraAddr,
        /// split low byte first the same way.
        /// </summary>
        public byte[] SetAddress(int address, int paraAddr)
        {
            var i = 0;
            var s = new byte[9];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x8C;
            s[i++] = 0x70;
            s[i++] = 0x02;
            s[i++] = (byte)(paraAddr % 256);
            s[i++] = (byte)(paraAddr / 256);
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        /// <summary>
        /// position and action are cast to byte, so only their low 8 bits are sent.
        /// </summary>
        public byte[] SetGPO(int address, int position, int action)
        {
            var i = 0;
            var s = new byte[9];
            s[i++] = SOI_SEND;
            s[i++] = (byte)(address % 256);
            s[i++] = (byte)(address / 256);
            s[i++] = 0x87;
            s[i++] = 0x20;
            s[i++] = 0x02;
            s[i++] = (byte)position;
            s[i++] = (byte)action;
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        /// <summary>
        /// Converter frames use the fixed address 0xFF, 0xFF instead of a caller address; the
        /// command pairs 0x10, 0x22 and 0x10, 0x21 match GET_CONVERT and SET_CONVERT.
        /// </summary>
        public byte[] GetConverter()
        {
            var i = 0;
            var s = new byte[LEN_SEVEN];
            s[i++] = SOI_SEND;
            s[i++] = 0xFF;
            s[i++] = 0xFF;
            s[i++] = 0x10;
            s[i++] = 0x22;
            s[i++] = 0x00;
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }

        /// <summary>
        /// Same layout as SetParameters, but with the fixed converter address.
        /// </summary>
        public byte[] SetConverter(byte[] para)
        {
            var i = 0;
            var len = para.Length + LEN_SEVEN;
            var s = new byte[len];
            s[i++] = SOI_SEND;
            s[i++] = 0xFF;
            s[i++] = 0xFF;
            s[i++] = 0x10;
            s[i++] = 0x21;
            s[i++] = (byte)para.Length;
            for (var j = 0; j < para.Length; j++)
            {
                s[i++] = para[j];
            }
            s[i++] = ReturnCheckSum(s, 0, i);
            return s;
        }
    }
}
