/*
 * Exchanges length-prefixed UTF-8 JSON messages with a local helper process over TCP. Construction
 * connects at once: SocketConnect reads the port from the registry and, if connecting fails,
 * starts the helper executable, retrying up to ten times a second apart. Callers then build a
 * request with CreateJSONRequest, send it, read the reply with ReceiveJSONMessage and call
 * Release. The static TCPPortNum and OpenPython are shared by all instances, so the helper is not
 * started again once OpenPython is true, and ClosePythonApp relies on them to request shutdown.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZenveRo.Function
{
    internal class SocketTCP
    {
        /// <summary>
        /// Names sent in a request's FunName field; static so ClosePythonApp can use one without an
        /// instance.
        /// </summary>
        public static readonly string TCPFunShutdown = "Shutdown";
        public static readonly string TCPFunChatAction = "ChatAction";
        public static readonly string TCPFunAddEmbeddingsRow = "AddEmbeddingsRow";
        public static readonly string TCPFunGetEmbeddingsCount = "GetEmbeddingsCount";
        public static readonly string TCPFunClearEmbeddingsTable = "ClearEmbeddingsTable";
        public static readonly string TCPFunLanguageDetect = "LanguageDetect";
        public readonly string PythonAppName = "JalbetorforOutlookExPack.exe";
        public readonly string TCPArgs = "Args";
        public readonly string TCPFunName = "FunName";
        public readonly string SuccessStatus = "1";
        public readonly string EndStatus = "\x01";
        public readonly string Localhost;
        public readonly string PortNumber;
        public TcpClient CurrentTcpClient;


        public string FunName { get; set; }
        /// <summary>
        /// True only after a successful Connect; while false, sending does nothing and receiving
        /// returns null.
        /// </summary>
        public bool ConnectState { get; set; }
        public bool LoadFunState { get; set; }
        /// <summary>
        /// Set when the helper could not be started or exited at once with a non-zero code.
        /// </summary>
        public bool NeedDownPythonApp { get; set; }

        public static int TCPPortNum = -1;
        /// <summary>
        /// Set once the helper has been started, so later attempts by any instance only try to
        /// connect.
        /// </summary>
        public static bool OpenPython = false;

        /// <summary>
        /// May block for about ten seconds; failures are swallowed and show only as ConnectState
        /// false.
        /// </summary>
        public SocketTCP(string aFunName)
        {
            FunName = aFunName;
            ConnectState = false;
            LoadFunState = false;
            NeedDownPythonApp = false;
            try
            {
                CurrentTcpClient = new TcpClient();
                SocketConnect();
            }
            catch
            {
            }
        }

        public void Release()
        {
            try
            {
                if (CurrentTcpClient != null)
                {
                    if (CurrentTcpClient.Connected)
                    {
                        CurrentTcpClient.Close();
                    }
                    CurrentTcpClient.Dispose();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Acts only when a port is known and this process started the helper. The registry port is
        /// reset to -1 only when the connection succeeded, so a later SocketConnect does not try a
        /// stale port.
        /// </summary>
        public static void ClosePythonApp()
        {
            try
            {
                if (TCPPortNum != -1 && OpenPython)
                {
                    //通知Python程序关闭，注意要立即释放socket
                    SocketTCP lSocketTCP = new SocketTCP(TCPFunShutdown);
                    if (lSocketTCP.ConnectState)
                    {
                        string lMessage = lSocketTCP.CreateJSONRequest();
                        lSocketTCP.SendMessage(lMessage);
                        GlobalHelper.CurrentRegistry.WriteValueToRegistry<int>(GlobalHelper.CurrentRegistry.RegistryJalbetorConfig, "PortNumber", -1, false);
                    }
                    lSocketTCP.Release();
                }
            }
            catch
            {

            }
        }

        public void SocketConnect()
        {
            int i = 0;
            NeedDownPythonApp = false;
            string lPythonAppFile = GlobalHelper.CurrentOutlook.AppPath + PythonAppName;
            for (; i < 10; i++)
            {
                try
                {
                    // Re-read on every pass, so a port that appears after the helper starts is
                    // used on a later pass.
                    TCPPortNum = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<int>(GlobalHelper.CurrentRegistry.RegistryJalbetorConfig, "PortNumber",
                        GlobalHelper.CurrentRegistry.DefaultIntegerNegative, false);

                    //获得注册表中存储的端口号
                    if (TCPPortNum != -1)
                    {
                        try
                        {
                            CurrentTcpClient.Connect("Localhost", TCPPortNum);
                            ConnectState = true;
                            break;
                        }
                        catch
                        {
                        }
                    }

                    //启动Python程序端
                    if (!OpenPython)
                    {
                        ProcessStartInfo info = new ProcessStartInfo()
                        {
                            FileName = lPythonAppFile,
                            Arguments = "",
                            WindowStyle = ProcessWindowStyle.Hidden
                        };
                        using (Process lProcessPython = Process.Start(info))
                        {
                            // Catches only an immediate failure: no process, or one that has
                            // already exited with a non-zero code. Either case stops the retries;
                            // disposing the Process handle does not end the program.
                            if (lProcessPython == null || (lProcessPython.HasExited == true && lProcessPython.ExitCode != 0))
                            {
                                //重新下载Python程序
                                NeedDownPythonApp = true;
                                break;
                            }
                        }
                        // If Process.Start throws instead, this is skipped and the next pass tries
                        // to start the helper again.
                        OpenPython = true;
                    }
                }
                catch
                {
                }
                // Runs after every failed pass, so ten failures take about ten seconds.
                Thread.Sleep(1000);
            }
        }


        /// <summary>
        /// Frames a message as a 4-byte big-endian length followed by the UTF-8 bytes, the same
        /// layout ReceiveMessage reads: "héllo" is 6 bytes, so the header is 00 00 00 06.
        /// </summary>
        public void SendMessage(string aMessage)
        {
            if (!ConnectState)
            {
                return;
            }
            try
            {
                // Get a stream for reading and writing
                NetworkStream lNetworkStream = CurrentTcpClient.GetStream();

                //解决发送UTF8字符不对称问题，还需要加上长度信息
                byte[] lBuff = Encoding.UTF8.GetBytes(aMessage);
                byte[] lMessageHeadBuff = BitConverter.GetBytes(lBuff.Length);
                // BitConverter uses host byte order; reversing on little-endian machines yields
                // big-endian order.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(lMessageHeadBuff);
                }

                lNetworkStream.Write(lMessageHeadBuff, 0, lMessageHeadBuff.Length);
                // Send the message to the connected TcpServer. 
                lNetworkStream.Write(lBuff, 0, lBuff.Length);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reads exactly four header bytes, looping because Read may return fewer, then the
        /// announced body. Returns null when not connected, when the peer closes during the header,
        /// or on an error; if the stream ends mid-body, the partial text is returned.
        /// </summary>
        public string ReceiveMessage()
        {
            if (!ConnectState)
            {
                return null;
            }
            try
            {
                // Get a stream for reading and writing
                NetworkStream lNetworkStream = CurrentTcpClient.GetStream();

                //获得消息的长度
                byte[] lMessageLengthBuffer = new byte[4];
                int i = 0;
                while (i < lMessageLengthBuffer.Length)
                {
                    int lRead = lNetworkStream.Read(lMessageLengthBuffer, i, lMessageLengthBuffer.Length - i);
                    // Return null if client is disconnected
                    if (lRead == 0)
                    {
                        return null;
                    }
                    i += lRead;
                }
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(lMessageLengthBuffer);
                }
                // Header 00 00 01 00 becomes 256 after the reversal; a zero length gives an empty
                // string, which ReceiveJSONMessage treats as failure.
                byte[] lBuffer = new byte[(BitConverter.ToInt32(lMessageLengthBuffer, 0))];

                // Read the TcpServer response bytes.
                int lTotal = 0;
                while (lTotal < lBuffer.Length)
                {
                    i = lNetworkStream.Read(lBuffer, lTotal, lBuffer.Length - lTotal);
                    if (i == 0)
                    {
                        break;
                    }
                    lTotal += i;
                }
                return Encoding.UTF8.GetString(lBuffer, 0, lTotal);
            }
            catch
            {
            }
            return null;
        }

        public bool ReceiveJSONMessage(ref string aOutput)
        {
            string lMessage = ReceiveMessage();
            if (string.IsNullOrEmpty(lMessage))
            {
                return false;
            }
            return ParseJSONToOutput(lMessage, ref aOutput);
        }

        /// <summary>
        /// For {"success":true,"result":{"output":"hi"}} this sets aOutput to "hi" and returns
        /// true. aOutput changes only when a string output exists, but the success flag is returned
        /// either way; a missing or non-boolean success, or unparsable text, yields false.
        /// </summary>
        public bool ParseJSONToOutput(string aMessage, ref string aOutput)
        {
            try
            {
                JObject lResponseJson = JObject.Parse(aMessage);
                var successToken = lResponseJson["success"];
                if (successToken != null && successToken.Type == JTokenType.Boolean)
                {
                    var lSuccess = successToken.Value<bool>();

                    var resultToken = lResponseJson["result"];
                    if (resultToken != null && resultToken.Type == JTokenType.Object)
                    {
                        var outputToken = resultToken["output"];
                        if (outputToken != null && outputToken.Type == JTokenType.String)
                        {
                            aOutput = outputToken.Value<string>();
                        }
                    }

                    return lSuccess;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// With no argument, Args is JSON null; returns an empty string if building fails.
        /// </summary>
        public string CreateJSONRequest(JObject argsObject = null)
        {
            try
            {
                JObject lRequestObject = new JObject()
                {
                    [TCPFunName] = FunName,
                    [TCPArgs] = argsObject
                };
                return lRequestObject.ToString();
            }
            catch
            {
            }
            return string.Empty;
        }


        /// <summary>
        /// Reads alternating keys and values: ["lang","en","text","hi"] gives
        /// {"lang":"en","text":"hi"}. A repeated key keeps the later value; an odd count throws on
        /// the last key.
        /// </summary>
        public JObject CreateJSONObject(string[] args)
        {
            JObject lObject = new JObject();
            for (int i = 0; i < args.Length; i += 2)
            {
                lObject[args[i]] = args[i + 1];
            }
            return lObject;
        }

    }
}
