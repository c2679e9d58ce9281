/*
 * Holds shared tag identifiers and a helper that creates and starts a ReaderStub for a model,
 * passing auto and the tags straight through.
 */
using Reader;

namespace SELROMEX.Tests
{
    // 在本机随机端口启动读写器替身
    static class Stand
    {
        public const string Epc1 = "E20034120123456789ABCDEF";
        public const string Epc2 = "300833B2DDD9014000000001";
        public const string Uid = "0102030405060708";
        // 含有一段像应答帧 (CC 01 00 10 00 02 01 12) 的 EPC
        public const string FrameLikeEpc = "CC0100100002011234567800";

        public static ReaderStub Start(string model, bool auto, params string[] tags)
        {
            // Port 0 is passed, and callers connect through reader.Port once Start has run.
            ReaderStub reader = new ReaderStub(model, 0, auto, tags);
            reader.Start();
            return reader;
        }
    }
}
