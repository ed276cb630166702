using System;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using ElreVel.Logging;

namespace LX500_StatusMon
{
    /// <summary>
    /// Server side of the two pipes the printer driver connects to: the driver writes its
    /// commands into the "to server" pipe and reads the answers from the "from server" pipe.
    /// </summary>
    class NamedPipes
    {
        private readonly TracerST _trace = TracerST.Instance;
        private readonly StringBuilder _received = new StringBuilder();
        private NamedPipeServerStream _toServer;
        private NamedPipeServerStream _fromServer;

        /// <summary>
        /// Creates both pipes. The names may be given in the "\\.\Pipe\name" form.
        /// </summary>
        public bool SetupPipe(string toServer, string fromServer)
        {
            try
            {
                _toServer = new NamedPipeServerStream(BareName(toServer), PipeDirection.In);
                _fromServer = new NamedPipeServerStream(BareName(fromServer), PipeDirection.Out);
                return true;
            }
            catch (Exception exc)
            {
                _trace.LogError("NamedPipes: SetupPipe failed: " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Waits until the driver has connected to both pipes, then reads its commands in the
        /// background. Returns false when the pipes fail or are closed meanwhile.
        /// </summary>
        public bool Connect()
        {
            try
            {
                _toServer.WaitForConnection();
                _fromServer.WaitForConnection();
                lock (_received)
                {
                    _received.Clear();
                }
                NamedPipeServerStream pipe = _toServer;
                new Thread(() => ReadPipe(pipe)) { IsBackground = true }.Start();
                return true;
            }
            catch (Exception exc)
            {
                _trace.LogError("NamedPipes: Connect failed: " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns what the driver has written since the last call, "" when nothing has arrived.
        /// </summary>
        public string Read()
        {
            lock (_received)
            {
                string data = _received.ToString();
                _received.Clear();
                return data;
            }
        }

        public void Write(string data)
        {
            try
            {
                byte[] bytes = Encoding.ASCII.GetBytes(data);
                _fromServer.Write(bytes, 0, bytes.Length);
                _fromServer.Flush();
            }
            catch (Exception exc)
            {
                _trace.LogError("NamedPipes: Write failed: " + exc.Message);
            }
        }

        /// <summary>
        /// Ends the driver's connection; Connect can then wait for the driver again.
        /// </summary>
        public void Disconnect()
        {
            Disconnect(_toServer);
            Disconnect(_fromServer);
        }

        public void Close()
        {
            _toServer?.Dispose();
            _fromServer?.Dispose();
        }

        private void Disconnect(NamedPipeServerStream pipe)
        {
            try
            {
                pipe.Disconnect();
            }
            catch (Exception exc)
            {
                _trace.LogError("NamedPipes: Disconnect failed: " + exc.Message);
            }
        }

        private void ReadPipe(NamedPipeServerStream pipe)
        {
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = pipe.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (_received)
                    {
                        _received.Append(Encoding.ASCII.GetString(buffer, 0, count));
                    }
                }
            }
            catch (Exception exc)
            {
                // The driver went away or the pipe was disconnected.
                _trace.LogMsg("NamedPipes: reading ended: " + exc.Message);
            }
        }

        private static string BareName(string name)
        {
            return name.Substring(name.LastIndexOf('\\') + 1);
        }
    }
}
