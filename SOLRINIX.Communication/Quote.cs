/*
 * Integer status codes returned by the CommBase methods: 0 means success, 1 means a plain failure,
 * and the 200-range codes identify the failing step.
 */
namespace SOLRINIX.Communication
{
    public class Quote 
    {
        public const int SUCCEED = 0;//执行成功
        /// <summary>
        /// Returned when a link did not come up or go down, with no exception raised.
        /// </summary>
        public const int FAIL = 1;

        public const int ERROR_CONNECT = 201;//连接错误
        public const int ERROR_GET = 202;//控制器读取错误
        public const int ERROR_SET = 203;//控制器设置错误
        public const int TIMEOUT_SET = 204;//发送命令超时错误
        public const int ERROR_SEND = 205;//数据发送错误
        public const int ERROR_RECIVE = 206;//接收数据发送错误
        public const int ERROR_DISCONNECT = 207;//断开连接错误
        public const int TIMEOUT_SEND = 208;//发送数据超时错误
        public const int TIMEOUT_RECIVE = 209;//接收数据超时错误
    }
}
