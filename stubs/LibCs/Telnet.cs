// Stand-in for the maker's VeldaNix.LibCs.Net.Telnet TelnetWrapper: a TCP client that refuses every telnet option and hands on the text.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VeldaNix.LibCs.Net.Telnet
{
    public delegate void DisconnectedEventHandler(object sender, EventArgs e);

    public delegate void DataAvailableEventHandler(object sender, DataAvailableEventArgs e);

    public class DataAvailableEventArgs : EventArgs
    {
        public DataAvailableEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; private set; }
    }

    public class TelnetWrapper
    {
        private const byte SE = 240, SB = 250, WILL = 251, WONT = 252, DO = 253, DONT = 254, IAC = 255;

        private TcpClient client;
        private NetworkStream stream;
        private Thread receiver;
        private readonly object sendLock = new object();
        private readonly AutoResetEvent received = new AutoResetEvent(false);
        private volatile bool connected;
        private volatile bool closing;

        public event DisconnectedEventHandler Disconnected;
        public event DataAvailableEventHandler DataAvailable;

        /// <summary>
        /// Kept for the caller; every option is refused, so it is never sent.
        /// </summary>
        public string TerminalType { get; set; }
        public string Hostname { get; set; }
        public int Port { get; set; } = 23;

        public bool Connected
        {
            get { return connected; }
        }

        /// <summary>
        /// Throws when the host cannot be reached.
        /// </summary>
        public void Connect()
        {
            client = new TcpClient();
            client.Connect(Hostname, Port);
            stream = client.GetStream();
            closing = false;
            connected = true;
        }

        public void StartReceiving()
        {
            receiver = new Thread(ReceiveLoop);
            receiver.IsBackground = true;
            receiver.Start();
        }

        public void SendLine(string s)
        {
            Send(Encoding.ASCII.GetBytes(s + "\r\n"));
        }

        /// <summary>
        /// True when data arrived since the previous wait or within ms; false on timeout or once disconnected.
        /// </summary>
        public bool WaitReceive(int ms)
        {
            if (!connected)
                return false;
            return received.WaitOne(ms) && connected;
        }

        public void Disconnect()
        {
            closing = true;
            connected = false;
            if (client != null)
                client.Close();
            received.Set();
        }

        public void Close()
        {
            Disconnect();
        }

        private void Send(byte[] bytes)
        {
            lock (sendLock)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private void ReceiveLoop()
        {
            byte[] buffer = new byte[4096];
            // 0 = data, IAC = after IAC, WILL..DONT = waiting for the option byte, SB = inside a subnegotiation,
            // SE = after IAC inside a subnegotiation.
            int state = 0;

            while (true)
            {
                int n;
                try
                {
                    n = stream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    n = 0;
                }
                if (n <= 0)
                    break;

                List<byte> text = new List<byte>();
                for (int i = 0; i < n; i++)
                {
                    byte b = buffer[i];
                    switch (state)
                    {
                        case 0:
                            if (b == IAC)
                                state = IAC;
                            else
                                text.Add(b);
                            break;

                        case IAC:
                            if (b == IAC)
                            {
                                text.Add(IAC);
                                state = 0;
                            }
                            else if (b == WILL || b == WONT || b == DO || b == DONT || b == SB)
                                state = b;
                            else
                                state = 0;
                            break;

                        case WILL:
                        case DO:
                            // Refused; a WONT or DONT needs no answer since every option is already off.
                            try
                            {
                                Send(new byte[] { IAC, (byte)(state == DO ? WONT : DONT), b });
                            }
                            catch (Exception)
                            {
                            }
                            state = 0;
                            break;

                        case WONT:
                        case DONT:
                            state = 0;
                            break;

                        case SB:
                            if (b == IAC)
                                state = SE;
                            break;

                        case SE:
                            state = (b == SE) ? 0 : SB;
                            break;
                    }
                }

                if (text.Count > 0)
                {
                    DataAvailable?.Invoke(this, new DataAvailableEventArgs(Encoding.ASCII.GetString(text.ToArray())));
                    received.Set();
                }
            }

            connected = false;
            received.Set();
            if (!closing)
            {
                closing = true;
                client.Close();
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
