// Stand-in for a SELROMEX P20/P30 RFID reader (a device, not rebuilt here). It listens on
// 127.0.0.1 and answers the frames that P20Command/P30Command send, as P20Comm/P30Comm and
// P20Manage/P30Manage read the replies; with "auto" it pushes what a reader in active mode reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Reader
{
    public class ReaderStub : IDisposable
    {
        private const byte Antenna = 1;

        public int Address = 1;
        public readonly Dictionary<int, byte> Gpo = new Dictionary<int, byte>();

        private readonly bool _p20;
        private readonly bool _auto;
        private readonly TcpListener _listener;
        private readonly List<NetworkStream> _clients = new List<NetworkStream>();
        private readonly Dictionary<int, byte[]> _blocks = new Dictionary<int, byte[]>();
        // GEN2 标签: 0 保留区, 1 EPC 区 (EPC 从第 0 字开始), 2 TID 区, 3 用户区
        private readonly List<List<byte>[]> _gen2 = new List<List<byte>[]>();
        // ISO18000-6B 标签: 8 字节 UID 后接数据字节
        private readonly List<List<byte>> _iso6B = new List<List<byte>>();
        private volatile bool _running;

        public ReaderStub(string model, int port, bool auto, params string[] tags)
        {
            _p20 = model.ToLower() == "p20";
            _auto = auto;
            _listener = new TcpListener(IPAddress.Loopback, port);
            foreach (int block in new[] { 0x81, 0xB8, 0xB9, 0xBA })
            {
                _blocks[block] = new byte[8];
            }
            foreach (string tag in tags)
            {
                if (tag.StartsWith("6B:", StringComparison.OrdinalIgnoreCase))
                {
                    _iso6B.Add(new List<byte>(Hex(tag.Substring(3)).Concat(new byte[24])));
                }
                else
                {
                    _gen2.Add(new[] { new List<byte>(new byte[8]), new List<byte>(Hex(tag)),
                        new List<byte>(new byte[] { 0xE2, 0x00, 0x34, 0x12, 0x01, 0x02, 0x03, 0x04 }), new List<byte>(new byte[16]) });
                }
            }
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _running = true;
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            if (_auto)
            {
                new Thread(PushLoop) { IsBackground = true }.Start();
            }
        }

        public void Dispose()
        {
            _running = false;
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
            }
        }

        private void AcceptLoop()
        {
            while (_running)
            {
                try
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            lock (_clients)
            {
                _clients.Add(stream);
            }
            try
            {
                byte[] buffer = new byte[1024];
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // 一帧分几次到达时, 收齐后再处理
                    Thread.Sleep(20);
                    List<byte> frame = new List<byte>(buffer.Take(count));
                    while (stream.DataAvailable)
                    {
                        count = stream.Read(buffer, 0, buffer.Length);
                        frame.AddRange(buffer.Take(count));
                    }
                    byte[] reply;
                    lock (this)
                    {
                        reply = _p20 ? AnswerP20(frame.ToArray()) : AnswerP30(frame.ToArray());
                    }
                    Send(stream, reply);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(stream);
                }
                client.Close();
            }
        }

        private static void Send(NetworkStream stream, byte[] data)
        {
            if (data == null)
            {
                return;
            }
            lock (stream)
            {
                stream.Write(data, 0, data.Length);
            }
        }

        // 主动模式: 每隔一段时间向每个连接推送识别到的标签
        private void PushLoop()
        {
            while (_running)
            {
                Thread.Sleep(300);
                List<byte[]> reports = new List<byte[]>();
                lock (this)
                {
                    if (_p20)
                    {
                        reports.AddRange(_gen2.Select(t => P20Reply(0x01, 0x08, Identify(t))));
                    }
                    else if (_gen2.Count == 1)
                    {
                        reports.Add(P30Reply(0x10, Identify(_gen2[0])));
                    }
                    else if (_gen2.Count > 1)
                    {
                        reports.Add(MultReport());
                    }
                }
                NetworkStream[] clients;
                lock (_clients)
                {
                    clients = _clients.ToArray();
                }
                foreach (NetworkStream client in clients)
                {
                    try
                    {
                        reports.ForEach(r => Send(client, r));
                    }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                }
            }
        }

        #region P30

        // 7C addrL addrH CID1 CID2 LEN DATA CS, d = DATA
        private byte[] AnswerP30(byte[] f)
        {
            if (!Wellformed(f) || !ForMe(f))
            {
                return null;
            }
            byte[] d = f.Skip(6).ToArray();
            byte[] data = null;
            switch (f[3] << 8 | f[4])
            {
                case 0x8232:
                    data = Encoding.ASCII.GetBytes(string.Format("{0,-18}{1}{2}{3,5}{4:D5}", "SELROMEX RFID", "3", "V2.10", "", Address));
                    break;
                case 0x8231:
                    data = new byte[0];
                    byte[] reply = P30Reply(f[3], data);
                    Address = d[0] | d[1] << 8;
                    return reply;
                case 0x8132:
                case 0xB822:
                case 0xB922:
                case 0xBA22:
                    data = _blocks[f[3]];
                    break;
                case 0x8131:
                case 0xB821:
                case 0xB921:
                case 0xBA21:
                    _blocks[f[3]] = d.Take(f[5]).ToArray();
                    data = new byte[0];
                    break;
                case 0x1032:
                    data = _gen2.Count > 0 ? Identify(_gen2[0]) : null;
                    break;
                case 0x1132:
                    return _gen2.Count > 0 ? MultReport() : P30Reply(f[3], null);
                case 0x1232:
                    data = ReadGen2(_gen2.FirstOrDefault(), d, 0);
                    break;
                case 0x1231:
                    data = WriteGen2(_gen2.FirstOrDefault(), d, 0);
                    break;
                case 0x2232:
                case 0x2231:
                    // appointLen appoint... mem start wordLen [data]
                    byte[] appoint = d.Skip(1).Take(d[0]).ToArray();
                    List<byte>[] tag = _gen2.FirstOrDefault(t => t[1].Take(appoint.Length).SequenceEqual(appoint));
                    data = f[4] == 0x32 ? ReadGen2(tag, d, 1 + d[0]) : WriteGen2(tag, d, 1 + d[0]);
                    break;
                case 0x0132:
                    data = _iso6B.Count > 0 ? new[] { Antenna }.Concat(_iso6B[0].Take(8)).ToArray() : null;
                    break;
                case 0x0232:
                    data = _iso6B.Count > 0 ? Read(_iso6B[0], d[0], d[1]) : null;
                    break;
                case 0x0231:
                    data = _iso6B.Count > 0 ? Write(_iso6B[0], d[0], d.Skip(2).Take(d[1]).ToArray()) : null;
                    break;
                case 0x3031:
                case 0x8F31:
                    data = new byte[0];
                    break;
                case 0xBB21:
                    Gpo[d[0]] = d[1];
                    data = new byte[0];
                    break;
            }
            return P30Reply(f[3], data);
        }

        // CC addrL addrH CID1 RTN LEN DATA CS, RTN 00 执行成功, 01 失败
        private byte[] P30Reply(byte cid1, byte[] data)
        {
            List<byte> reply = new List<byte> { 0xCC, (byte)Address, (byte)(Address >> 8), cid1, (byte)(data == null ? 1 : 0) };
            reply.Add((byte)(data == null ? 0 : data.Length));
            reply.AddRange(data ?? new byte[0]);
            reply.Add(Sum(reply.ToArray(), reply.Count));
            return reply.ToArray();
        }

        // CC addrL addrH 11 00 COUNT LONG {antenna EPC cs}... CS
        private byte[] MultReport()
        {
            int length = _gen2[0][1].Count + 2;
            List<byte> reply = new List<byte> { 0xCC, (byte)Address, (byte)(Address >> 8), 0x11, 0x00, (byte)_gen2.Count, (byte)length };
            foreach (List<byte>[] tag in _gen2)
            {
                byte[] record = Identify(tag);
                reply.AddRange(record);
                reply.Add(Sum(record, record.Length));
            }
            reply.Add(Sum(reply.ToArray(), reply.Count));
            return reply.ToArray();
        }

        #endregion

        #region P20

        // 7C addrL addrH CID1 CID2 LEN DATA CS, d = DATA
        private byte[] AnswerP20(byte[] f)
        {
            if (!Wellformed(f))
            {
                return null;
            }
            if (f[1] == 0xAA && f[2] == 0xBB && f[3] == 0x80 && f[4] == 0x20)
            {
                return Encoding.ASCII.GetBytes(("SELROMEX P20 UHF Reader Ver2.15 SerialNo: " + Address.ToString("D5")).PadRight(112));
            }
            if (!ForMe(f))
            {
                return null;
            }
            byte[] d = f.Skip(6).Take(f[5]).ToArray();
            byte[] data = null;
            switch (f[3] << 8 | f[4])
            {
                case 0x8230:
                    data = _blocks[0x81];
                    break;
                case 0x8130:
                    _blocks[0x81] = d;
                    data = new byte[0];
                    break;
                case 0x0108:
                    data = _gen2.Count > 0 ? Identify(_gen2[0]) : null;
                    break;
                case 0x0208:
                    data = ReadGen2(_gen2.FirstOrDefault(), d, 0);
                    break;
                case 0x0308:
                    data = WriteGen2(_gen2.FirstOrDefault(), d, 0);
                    break;
                case 0x0107:
                    data = _iso6B.Count > 0 ? new[] { Antenna }.Concat(_iso6B[0].Take(8)).ToArray() : null;
                    break;
                case 0x0207:
                    data = _iso6B.Count > 0 ? Read(_iso6B[0], d[0], d[1]) : null;
                    break;
                case 0x0307:
                    data = _iso6B.Count > 0 ? Write(_iso6B[0], d[0], d.Skip(2).Take(d[1]).ToArray()) : null;
                    break;
                case 0x8C70:
                    Address = d[0] | d[1] << 8;
                    data = new byte[0];
                    break;
                case 0x8720:
                    Gpo[d[0]] = d[1];
                    data = new byte[0];
                    break;
            }
            return P20Reply(f[3], f[4], data);
        }

        // CC addrL addrH CID1 CID2 N DATA(N-1) CS, N = 0 未找到
        private byte[] P20Reply(byte cid1, byte cid2, byte[] data)
        {
            List<byte> reply = new List<byte> { 0xCC, (byte)Address, (byte)(Address >> 8), cid1, cid2, (byte)(data == null ? 0 : data.Length + 1) };
            reply.AddRange(data ?? new byte[0]);
            reply.Add(Sum(reply.ToArray(), reply.Count));
            return reply.ToArray();
        }

        #endregion

        #region tag memory

        private static byte[] Identify(List<byte>[] tag)
        {
            return new[] { Antenna }.Concat(tag[1]).ToArray();
        }

        // d[at]: mem, start (word), wordLen
        private static byte[] ReadGen2(List<byte>[] tag, byte[] d, int at)
        {
            return tag == null || d[at] > 3 ? null : Read(tag[d[at]], d[at + 1] * 2, d[at + 2] * 2);
        }

        // d[at]: mem, start (word), wordLen, then the bytes
        private static byte[] WriteGen2(List<byte>[] tag, byte[] d, int at)
        {
            return tag == null || d[at] > 3 ? null : Write(tag[d[at]], d[at + 1] * 2, d.Skip(at + 3).Take(d[at + 2] * 2).ToArray());
        }

        private static byte[] Read(List<byte> memory, int start, int count)
        {
            return start + count <= memory.Count ? memory.GetRange(start, count).ToArray() : null;
        }

        private static byte[] Write(List<byte> memory, int start, byte[] data)
        {
            while (memory.Count < start + data.Length)
            {
                memory.Add(0);
            }
            for (int i = 0; i < data.Length; i++)
            {
                memory[start + i] = data[i];
            }
            return new byte[0];
        }

        #endregion

        // 帧头 7C, LEN 等于数据字节数, 末字节为校验和; 不合格的帧不应答
        private static bool Wellformed(byte[] f)
        {
            return f.Length >= 7 && f[0] == 0x7C && f[5] == f.Length - 7 && Sum(f, f.Length - 1) == f[f.Length - 1];
        }

        private bool ForMe(byte[] f)
        {
            int address = f[1] | f[2] << 8;
            return address == Address || address == 0xFFFF;
        }

        // 累加和取反加一
        private static byte Sum(byte[] b, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += b[i];
            }
            return (byte)-sum;
        }

        private static byte[] Hex(string text)
        {
            return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
