/*
 * Holds the P20 frame constants that P20Command inherits. Each command value packs the two command
 * bytes low byte first, so IDEN_6B 0x0701 is the pair 0x01, 0x07 that Identify6B writes.
 */
namespace SELROMEX.RFID.P20
{
    public class P20Quote
    {
        #region protocol variable

        /// <summary>
        /// Same value as the default ReaderInfo address.
        /// </summary>
        public const int ADDR_PUB = 0xFFFF;
        public const int LEN_SIX = 6;
        public const int LEN_SEVEN = 7;
        public const int SOI_SEND = 0x7c;
        public const int SOI_RECIVE = 0xCC;

        public const int IDEN_6B = 0x0701;
        public const int GET_6B = 0x0702;
        public const int SET_6B = 0x0703;

        public const int IDEN_6C = 0x0801;
        public const int GET_6C = 0x0802;
        public const int SET_6C = 0x0803;

        public const int SET_PARA = 0x3081;
        public const int GET_PARA = 0x3082;

        public const int SOI_RCV_INFO = 0x0A;
        public const int ADDR_INFO = 0xBBAA;

        public const int SET_ADDR = 0x708C;
        public const int GET_INFO = 0x2080;
        public const int SET_GPO = 0x2087;

        public const int SET_CONVERT = 0x2110;
        public const int GET_CONVERT = 0x2210;

        #endregion
    }
}
