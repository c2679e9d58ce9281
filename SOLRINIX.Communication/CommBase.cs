/*
 * Wraps either a serial port or a TCP client behind one request/reply API, returning the integer
 * status codes from Quote. Connect and Connect(string, int) pick the link type and open it, and
 * Communication writes a frame, polls for the reply and reads whatever bytes have arrived. In
 * Passive mode each Communication call opens the link when needed and closes it afterwards.
 * Switching Mode to Active keeps the link open and starts a background thread that polls every 50
 * ms and raises DataReceived with unsolicited bytes. _commLock keeps that thread from reading
 * while Communication is waiting for a reply.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;

namespace SOLRINIX.Communication
{
    public class CommBase
    {
        /// <summary>
        /// The sender argument is the SerialPort or TcpClient the bytes were read from.
        /// </summary>
        public delegate void DataReceivedEventHandler(object sender, byte[] data);
        /// <summary>
        /// Raised only from the background thread started in Active mode, and only for bytes read
        /// outside a Communication call.
        /// </summary>
        public event DataReceivedEventHandler DataReceived;

        /// <summary>
        /// Set by Connect from the port's IsOpen or the client's Connected state, and cleared by
        /// DisConnect.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }
        private bool _isConnected = false;

        /// <summary>
        /// Serial settings are copied into sp only when Connect opens the port, so changing them
        /// while open has no effect until the next Connect.
        /// </summary>
        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }
        private string _portName = "COM1";
        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }
        private int _baudRate = 9600;

        /// <summary>
        /// TCP target used when the link type is Net, and read each time Connect creates a new
        /// TcpClient.
        /// </summary>
        public string IP
        {
            get { return _ip; }
            set { _ip = value; }
        }
        private string _ip = "192.168.5.115";
        public int IPPort
        {
            set { _ipPort = value; }
            get { return _ipPort; }
        }
        private int _ipPort = 0xC000;

        /// <summary>
        /// Reply wait in milliseconds, polled in 10 ms steps: 1000 gives 100 polls, about one
        /// second, before Communication gives up.
        /// </summary>
        public int DelayTime
        {
            set { _DelayTime = value; }
            get { return _DelayTime; }
        }
        private int _DelayTime = 1000;

        SerialPort sp = new SerialPort("COM1", 9600);
        /// <summary>
        /// Replaced by a fresh TcpClient on every Net Connect, so this first instance is only a
        /// placeholder until then.
        /// </summary>
        TcpClient sk = new TcpClient();

        Thread ThreadP;
        // Communication 收发期间, 后台线程不读取端口
        readonly object _commLock = new object();
        public CommBase()//构造函数
        {
        }

        /// <summary>
        /// Stops the polling thread before closing the link, so the thread does not touch a port
        /// that is being closed.
        /// </summary>
        ~CommBase()//析构函数
        {
            ThreadPStop();
            DisConnect();
        }

        /// <summary>
        /// Starts the polling loop as a background thread so it does not keep the process alive on
        /// exit.
        /// </summary>
        private bool ThreadPStart()
        {
            ThreadP = new Thread(new ThreadStart(ThreadPProc));
            if (ThreadP == null)
                return false;
            ThreadP.IsBackground = true;
            ThreadP.Start();
            return true;
        }
        /// <summary>
        /// Waits 200 ms after Abort so the loop has time to end before the caller closes the link.
        /// </summary>
        private void ThreadPStop()
        {
            if (ThreadP != null && ThreadP.ThreadState != ThreadState.Stopped)
            {
                ThreadP.Abort();
                Thread.Sleep(200);
            }
        }
        /// <summary>
        /// Each pass reads everything already buffered while holding _commLock, then raises
        /// DataReceived after releasing it, so subscribers do not hold the port. Reads happen only
        /// in Active mode. Exceptions are swallowed so one bad read does not end the loop.
        /// </summary>
        private void ThreadPProc()
        {
            while (true)
            {
                try
                {
                    byte[] bRet = null;
                    object sender = null;
                    lock (_commLock)
                    {
                        if (_commType == CommType.Net && _commMode == CommMode.Active && sk.Available > 0)
                        {
                            bRet = new byte[sk.Available];
                            sk.GetStream().Read(bRet, 0, bRet.Length);
                            sender = sk;
                        }
                        else if (_commType == CommType.Serial && _commMode == CommMode.Active && sp.BytesToRead > 0)
                        {
                            bRet = new byte[sp.BytesToRead];
                            sp.Read(bRet, 0, bRet.Length);
                            sender = sp;
                        }
                    }
                    if (bRet != null && DataReceived != null) DataReceived(sender, bRet);
                }
                catch { }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The setter discards SetMode's status, so a failed Connect or DisConnect leaves the mode
        /// unchanged without telling the caller.
        /// </summary>
        public virtual CommMode Mode
        {
            get { return _commMode; }
            set
            {
                SetMode(value);
            }
        }

        //设置主被动模式
        private int SetMode(CommMode mode)
        {
            int ret = Quote.SUCCEED;
            if (_commMode != mode)
            {
                switch (mode)
                {
                    case CommMode.Active:
                        ret = Connect();
                        if (ret == Quote.SUCCEED)
                        {
                            _commMode = mode;
                            ThreadPStart();
                        }
                        return ret;
                    case CommMode.Passive:
                        ret = DisConnect();
                        if (ret == Quote.SUCCEED)
                        {
                            _commMode = mode;
                            ThreadPStop();
                        }
                        return ret;
                }
            }
            return ret;
        }
        public virtual CommType Type
        {
            get { return _commType; }
        }

        CommMode _commMode = CommMode.Passive;
        CommType _commType = CommType.Serial;

        //连接
        public int Connect()
        {
            try
            {
                DisConnect();
                switch (_commType)
                {
                    case CommType.Serial:
                        sp.PortName = _portName;
                        sp.BaudRate = _baudRate;
                        sp.Open();
                        Thread.Sleep(10);
                        _isConnected = sp.IsOpen;
                        break;
                    case CommType.Net:
                        sk = new TcpClient();
                        sk.Connect(_ip, _ipPort);
                        Thread.Sleep(10);
                        _isConnected = sk.Connected;
                        break;
                }
            }
            catch
            {
                return Quote.ERROR_CONNECT;
            }
            if (_isConnected)
                return Quote.SUCCEED;
            else
                return Quote.FAIL;
        }
        public int Connect(string comOrIP, int baudRateOrIPPort)
        {
            _commType = IsIPv4(comOrIP) ? CommType.Net : CommType.Serial;

            switch (_commType)
            {
                case CommType.Serial:
                    _portName = comOrIP;
                    _baudRate = baudRateOrIPPort;
                    break;
                case CommType.Net:
                    _ip = comOrIP;
                    _ipPort = baudRateOrIPPort;
                    break;
            }
            return Connect();
        }
        /// <summary>
        /// Each octet pattern accepts 0 to 255. The expression is anchored only at the end, so it
        /// matches when the input ends in four dotted octets.
        /// </summary>
        private static bool IsIPv4(string input)
        {
            string num = "(25[0-5]|2[0-4]\\d|[0-1]\\d{2}|[1-9]?\\d)";
            string patten = string.Format(@"{0}\.{0}\.{0}\.{0}$", num);
            return new Regex(patten).IsMatch(input);
        }

        //断开连接
        public int DisConnect()
        {
            try
            {
                if (_isConnected)
                {
                    switch (_commType)
                    {
                        case CommType.Serial:
                            sp.Close();
                            break;
                        case CommType.Net:
                            sk.Close();
                            break;
                    }
                    _isConnected = false;
                }
            }
            catch
            {
                return Quote.ERROR_DISCONNECT;
            }
            if (_isConnected)
                return Quote.FAIL;
            else
                return Quote.SUCCEED;
        }

        int _intDelay = 0;

        //数据通信
        public int Communication(ref byte[] rcvData, byte[] sndData)
        {
            _intDelay = 0;
            int ret = Quote.FAIL;

            // In Active mode the link is assumed to be open already, so no reconnect is tried
            // here.
            if (_commMode == CommMode.Passive && !_isConnected)
            {
                ret = Connect();
                if (ret != Quote.SUCCEED)
                    return ret;
            }

            ret = Quote.FAIL;
            // Held across the write and the read so the background thread cannot take the reply
            // bytes.
            Monitor.Enter(_commLock);
            try
            {
                switch (_commType)
                {
                    case CommType.Serial:      // 串口通讯方式
                        sp.Write(sndData, 0, sndData.Length);

                        while (sp.BytesToRead <= 0)// 延时,等待数据返回  
                        {
                            Thread.Sleep(10);
                            _intDelay++;
                            if (_intDelay >= _DelayTime / 10)
                            {
                                break;
                            }
                        }

                        // delay for enough length of data being received
                        Thread.Sleep(_DelayTime > 1000 ? 150 : 50);

                        if (sp.BytesToRead > 0)//获得数据  
                        {
                            rcvData = new byte[sp.BytesToRead];
                            sp.Read(rcvData, 0, rcvData.Length);
                            ret = Quote.SUCCEED;
                        }
                        else
                        {
                            ret = Quote.TIMEOUT_RECIVE;
                        }
                        break;
                    case CommType.Net:
                        sk.GetStream().Write(sndData, 0, sndData.Length);

                        while (sk.Available <= 0) // 延时,等待数据返回
                        {
                            Thread.Sleep(10);
                            _intDelay++;
                            if (_intDelay >= _DelayTime / 10)
                            {
                                break;
                            }
                        }
                        // delay for enough length of data being received
                        Thread.Sleep(50);

                        if (sk.Available > 0)//获得数据  
                        {
                            rcvData = new byte[sk.Available];
                            sk.GetStream().Read(rcvData, 0, rcvData.Length);
                            ret = Quote.SUCCEED;
                        }
                        else
                        {
                            ret = Quote.TIMEOUT_RECIVE;
                        }
                        break;
                }
            }
            catch
            {
                ret = Quote.ERROR_RECIVE;
            }
            finally
            {
                Monitor.Exit(_commLock);
            }
            // Passive mode closes the link after every exchange, including failed ones.
            if (_commMode == CommMode.Passive)
            {
                DisConnect();
            }
            return ret;
        }
    }
    public enum CommMode { Active, Passive }
    public enum CommType { Serial, Net }
}
