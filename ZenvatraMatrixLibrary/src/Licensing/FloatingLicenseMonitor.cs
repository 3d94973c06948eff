/*
 * Finds a license server on the local network, checks it against an RSA public key whose modulus
 * is read from the low bits of an embedded image, and then exchanges license, heartbeat and
 * reflect messages with it over TCP. TryValidate does the discovery. It tries the loopback first
 * if the shared port cannot be bound, then multicast and broadcast UDP while listening for the
 * server's TCP connection, and it stores the result in serverEndPoint and sessionKey.
 * CheckLicenseStatus, RequestHeartbeat and ValidateWithSalt all go through SendMessage, which
 * needs both fields. A background thread started by StartMonitor sends heartbeats every
 * InfoInterval seconds, rediscovering once on NoServer or Revoked, and ends on stopEvent or when
 * the server is lost.
 */
namespace Zenvatra.MatrixLibrary.Licensing
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Threading;

    internal sealed class FloatingLicenseMonitor : IDisposable
    {
        /// <summary>
        /// Supplies the shared port, the timeout and heartbeat interval in seconds, the isolation
        /// key, and the license whose listeners receive logged exceptions.
        /// </summary>
        private readonly global::LicenseLimit limit;
        private Thread monitorThread;
        /// <summary>
        /// Set only after a signed ServerInfo reply: the address is the replying peer's and the
        /// port is always PrivatePort. While null, SendMessage reports NoServer; Revalidate and
        /// HandleErrorResponse clear it.
        /// </summary>
        private IPEndPoint serverEndPoint;
        /// <summary>
        /// Payload of the verified ServerInfo reply; SendMessage encrypts each request and decrypts
        /// each reply with it.
        /// </summary>
        private byte[] sessionKey;
        /// <summary>
        /// All three endpoints use PrivatePort: the TCP listener binds it on every local address,
        /// and discovery datagrams go to the broadcast address and to a fixed multicast group.
        /// </summary>
        private readonly IPEndPoint listenEndPoint;
        private readonly IPEndPoint broadcastEndPoint;
        private readonly IPEndPoint multicastEndPoint;
        /// <summary>
        /// When true, SendWithRetry writes unexpected exceptions to the default license context
        /// instead of dropping them.
        /// </summary>
        internal bool ReportErrors;
        private bool disposed;
        /// <summary>
        /// Set by StopMonitor to wake MonitorLoop early; stoppedEvent below is set by MonitorLoop
        /// on exit so StopMonitor can wait for it.
        /// </summary>
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent stoppedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Raised by Report and by TryValidate on failure, on the calling thread, which for
        /// heartbeats is the monitor thread.
        /// </summary>
        public event LicenseUpdateHandler StateChanged;

        public FloatingLicenseMonitor(global::LicenseLimit limit)
        {
            this.limit = limit;
            this.listenEndPoint = new IPEndPoint(IPAddress.Any, limit.PrivatePort);
            this.broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, limit.PrivatePort);
            this.multicastEndPoint = new IPEndPoint(new IPAddress(3772834016L), limit.PrivatePort);
        }

        private void OnStateChanged(LicenseUpdateArgs e)
        {
            if (this.StateChanged != null)
            {
                this.StateChanged(this, e);
            }
        }

        /// <summary>
        /// Only the disposing path does work: it stops the monitor thread with up to a 1000 ms wait
        /// before closing the events that MonitorLoop still waits on and sets.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                this.StopMonitor(0x3e8);
                this.stopEvent.Close();
                this.stoppedEvent.Close();
                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~FloatingLicenseMonitor()
        {
            this.Dispose(false);
        }

        public IPAddress ValidatedAddress
        {
            get
            {
                if (this.serverEndPoint != null)
                {
                    return this.serverEndPoint.Address;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns true at once if a server is already known; otherwise runs discovery within
        /// timeout milliseconds, where -1 means no limit. Returns false without touching the
        /// network when Guard rejects the caller.
        /// </summary>
        public bool TryValidate(int timeout)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("FloatingLicenseMonitor");
            }
            if (!Guard.IsCalledByType(typeof(global::LicenseLimit)) && !Guard.IsCalledByDeclaringType())
            {
                return false;
            }
            if (this.serverEndPoint != null)
            {
                return true;
            }
            // One budget covers every wait below, so binding, sending, accepting and receiving
            // together stay within timeout.
            Timeout remaining = new Timeout(timeout);
            IPEndPoint endPoint = null;
            IAsyncResult result = null;
            NetworkMessage request = new NetworkMessage(LicenseValidation.Discover);
            // The discovery request is serialised without a key, since no session key exists yet.
            request.Values["IsolationKey"] = this.limit.GetIsolationKey();
            byte[] sendBuffer = request.ToBytes(null);
            // Cleared so that the finally block raises NoServer on every path that does not find a
            // server, including exceptions.
            this.serverEndPoint = null;
            try
            {
                Socket udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                try
                {
                    udpSocket.Blocking = true;
                    Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        try
                        {
                            listener.Blocking = true;
                            try
                            {
                                // The server answers discovery by connecting to this listener on
                                // the shared port; one pending connection is enough for one reply.
                                listener.Bind(this.listenEndPoint);
                                listener.Listen(1);
                            }
                            catch (SocketException exception)
                            {
                                // For any other socket error code the exception is logged and
                                // rethrown; for this one code the method instead connects to the
                                // loopback on the same port and asks there directly.
                                if (exception.ErrorCode != 0x2740)
                                {
                                    this.LogException("E_UnexpectedValidate", this.limit, exception, LicenseTrust.Error, new object[0]);
                                    throw;
                                }
                                Socket localSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                try
                                {
                                    localSocket.Blocking = true;
                                    localSocket.Connect(new IPEndPoint(IPAddress.Loopback, this.limit.PrivatePort));
                                    // Captured before sending; its address becomes the server
                                    // address if the reply is accepted.
                                    endPoint = localSocket.RemoteEndPoint as IPEndPoint;
                                    localSocket.Send(sendBuffer);
                                    byte[] localBuffer = new byte[0x200];
                                    // A single receive into a 512-byte buffer, so the reply must
                                    // fit and arrive in one read.
                                    result = localSocket.BeginReceive(localBuffer, 0, localBuffer.Length, SocketFlags.None, null, null);
                                    // The wait is bounded by what is left of the budget; returning
                                    // here still raises NoServer in the outer finally.
                                    if (!result.AsyncWaitHandle.WaitOne(remaining.Remaining, false))
                                    {
                                        return false;
                                    }
                                    localSocket.EndReceive(result);
                                    NetworkMessage localReply = NetworkMessage.Parse(localBuffer, null);
                                    this.CloseSocket(localSocket);
                                    // Accepted only when the reply is ServerInfo and its signature
                                    // checks against the embedded key; its Payload becomes the
                                    // session key.
                                    if ((endPoint != null) && (localReply.Command == LicenseValidation.ServerInfo) && VerifySignature(localReply))
                                    {
                                        this.sessionKey = localReply.Payload;
                                        this.serverEndPoint = new IPEndPoint(endPoint.Address, this.limit.PrivatePort);
                                        return true;
                                    }
                                    return false;
                                }
                                catch (Exception exception2)
                                {
                                    this.LogException("E_UnexpectedValidate", this.limit, exception2, LicenseTrust.Error, new object[0]);
                                    // Non-socket exceptions and socket errors other than the five
                                    // listed codes are rethrown; the listed codes fall through to
                                    // the UDP discovery below.
                                    SocketException socketException = exception2 as SocketException;
                                    if (socketException == null)
                                    {
                                        throw;
                                    }
                                    int errorCode = socketException.ErrorCode;
                                    if ((errorCode != 0x2743) && (errorCode != 0x2746) && (errorCode != 0x274c) && (errorCode != 0x274d) && (errorCode != 0x2751))
                                    {
                                        throw;
                                    }
                                }
                                finally
                                {
                                    if (localSocket != null)
                                    {
                                        localSocket.Dispose();
                                    }
                                }
                            }
                            // Broadcast must be enabled to send to the broadcast address, and a
                            // multicast TTL of 1 keeps the datagram from being forwarded past the
                            // first router.
                            udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                            udpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
                            udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                            // Multicast is tried first; the server is expected to reply by
                            // connecting back to the listener rather than by datagram.
                            udpSocket.SendTo(sendBuffer, this.multicastEndPoint);
                            if (remaining.HasExpired)
                            {
                                return false;
                            }
                            result = listener.BeginAccept(null, null);
                            if (!result.AsyncWaitHandle.WaitOne(remaining.Remaining, false))
                            {
                                if (remaining.HasExpired)
                                {
                                    return false;
                                }
                                // Reached only when the accept wait returned false while the
                                // budget still reports time left; the budget then restarts at the
                                // full timeout for a broadcast attempt.
                                remaining = new Timeout(timeout);
                                udpSocket.SendTo(sendBuffer, this.broadcastEndPoint);
                                result = listener.BeginAccept(null, null);
                                if (!result.AsyncWaitHandle.WaitOne(remaining.Remaining, false))
                                {
                                    return false;
                                }
                            }
                            // Completes whichever accept result last signalled.
                            Socket client = listener.EndAccept(result);
                            try
                            {
                                try
                                {
                                    client.Blocking = true;
                                    endPoint = client.RemoteEndPoint as IPEndPoint;
                                    byte[] buffer = new byte[0x200];
                                    // Same 512-byte single-read rule as the loopback path, and the
                                    // wait still draws on the current budget.
                                    result = client.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, null, null);
                                    if (!result.AsyncWaitHandle.WaitOne(remaining.Remaining, false))
                                    {
                                        return false;
                                    }
                                    client.EndReceive(result);
                                    NetworkMessage reply = NetworkMessage.Parse(buffer, null);
                                    // Same acceptance rule as the loopback path; any other or
                                    // unsigned reply falls through to return false.
                                    if ((endPoint != null) && (reply.Command == LicenseValidation.ServerInfo) && VerifySignature(reply))
                                    {
                                        this.sessionKey = reply.Payload;
                                        this.serverEndPoint = new IPEndPoint(endPoint.Address, this.limit.PrivatePort);
                                        return true;
                                    }
                                }
                                finally
                                {
                                    // CloseSocket drains and shuts down the connection before the
                                    // outer finally disposes it.
                                    this.CloseSocket(client);
                                }
                            }
                            finally
                            {
                                if (client != null)
                                {
                                    client.Dispose();
                                }
                            }
                        }
                        finally
                        {
                            this.CloseSocket(listener);
                        }
                    }
                    finally
                    {
                        if (listener != null)
                        {
                            listener.Dispose();
                        }
                    }
                }
                finally
                {
                    if (udpSocket != null)
                    {
                        udpSocket.Dispose();
                    }
                }
            }
            finally
            {
                // Runs even when an exception is propagating, so handlers see NoServer before the
                // exception reaches the caller.
                if (this.serverEndPoint == null)
                {
                    this.OnStateChanged(new LicenseUpdateArgs(LicenseValidation.Discover, LicenseAction.NoServer));
                }
            }
            return (this.serverEndPoint != null);
        }

        /// <summary>
        /// Under the shared log lock, passes the exception to each listener of the license whose
        /// settings are enabled.
        /// </summary>
        private void LogException(string errorId, object referenceObject, Exception ex, LicenseTrust severity, params object[] args)
        {
            lock (ContextProvider.LogLock)
            {
                foreach (LicenseContext listener in this.limit.License.Listeners)
                {
                    if (listener.Settings.Enabled)
                    {
                        listener.WriteException(errorId, referenceObject, ex, severity, args);
                    }
                }
            }
        }

        /// <summary>
        /// The signature travels in ExtraPayload, so it is cleared before reserialising, and the
        /// verified bytes are the message without its signature. ExtraPayload stays null on the
        /// message afterwards. A fresh key provider is built for each call and disposed.
        /// </summary>
        private static bool VerifySignature(NetworkMessage message)
        {
            bool flag;
            RSACryptoServiceProvider csp;
            byte[] signature = message.ExtraPayload;
            message.ExtraPayload = null;
            csp = CreatePublicKeyProvider();
            try
            {
                flag = VerifySignature(csp, message.ToBytes(null), signature);
            }
            finally
            {
                if (csp != null)
                {
                    csp.Dispose();
                }
            }
            return flag;
        }

        /// <summary>
        /// Hashes data with SHA-1 and checks the hash with RSA VerifyHash. When the OS major
        /// version is below 5, the hash algorithm is passed as its dotted identifier instead of the
        /// name "SHA1".
        /// </summary>
        private static bool VerifySignature(RSACryptoServiceProvider rsa, byte[] data, byte[] signature)
        {
            SHA1Managed managed = new SHA1Managed();
            bool flag;
            try
            {
                byte[] buffer = managed.ComputeHash(data);
                RSACryptoServiceProvider provider = rsa;
                byte[] rgbHash = buffer;
                string str = Environment.OSVersion.Version.Major < 5 ? "1.3.14.3.2.26" : "SHA1";
                flag = provider.VerifyHash(rgbHash, str, signature);
            }
            finally
            {
                if (managed != null)
                {
                    managed.Dispose();
                }
            }
            return flag;
        }

        /// <summary>
        /// The modulus is read from the pixel data of an embedded image, and the exponent is the
        /// fixed big-endian bytes 1,0,1, which is 65537.
        /// </summary>
        private static RSACryptoServiceProvider CreatePublicKeyProvider()
        {
            byte[] buffer5;
            byte[] buffer6;
            MemoryStream stream = new MemoryStream(ImageResources.FirstImageBytes, false);
            try
            {
                byte[] buffer;
                byte[] buffer2;
                byte[] buffer3;
                Bitmap bitmap = Image.FromStream(stream) as Bitmap;
                try
                {
                    // Locking as 32bpp ARGB makes every pixel four bytes; the copy includes any
                    // stride padding, so indices below run over the whole locked buffer.
                    BitmapData data2 = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
                    buffer = new byte[data2.Stride * data2.Height];
                    Marshal.Copy(data2.Scan0, buffer, 0, buffer.Length);
                    buffer2 = new byte[2];
                    // The first two hidden bytes give the modulus length as a 16-bit integer in
                    // machine byte order, and reading the modulus continues from the index they
                    // returned. For example, a length of 128 reads 1024 more carrier bytes.
                    int hdx = ReadHiddenBytes(buffer2, buffer, 0);
                    buffer3 = new byte[BitConverter.ToInt16(buffer2, 0)];
                    ReadHiddenBytes(buffer3, buffer, hdx);
                    bitmap.UnlockBits(data2);
                }
                finally
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                }
                buffer5 = buffer3;
                buffer6 = new byte[] { 1, 0, 1 };
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
            RSAParameters p = new RSAParameters
            {
                Modulus = buffer5,
                Exponent = buffer6
            };
            return CreateProvider(p);
        }

        /// <summary>
        /// First tries the named Enhanced provider, letting its exception through to the catch. The
        /// fallbacks are, in order: the default provider; the machine key store with the named
        /// provider and then with the default one; a named key container in the user store; and
        /// then the same container in the machine store. The first provider that imports p is
        /// returned. If all fail, it throws LicenseException wrapping the first exception.
        /// </summary>
        private static RSACryptoServiceProvider CreateProvider(RSAParameters p)
        {
            CspParameters csp = new CspParameters(1, "Microsoft Enhanced Cryptographic Provider v1.0", null);
            try
            {
                return TryCreateProvider(ref p, csp, true);
            }
            catch (Exception exception)
            {
                RSACryptoServiceProvider provider;
                RSACryptoServiceProvider provider2;
                csp.ProviderName = null;
                provider = TryCreateProvider(ref p, csp, false);
                if (provider != null)
                {
                    return provider;
                }
                csp.Flags = CspProviderFlags.UseMachineKeyStore;
                csp.ProviderName = "Microsoft Enhanced Cryptographic Provider v1.0";
                provider = TryCreateProvider(ref p, csp, false);
                if (provider != null)
                {
                    return provider;
                }
                csp.Flags = CspProviderFlags.UseMachineKeyStore;
                csp.ProviderName = null;
                provider = TryCreateProvider(ref p, csp, false);
                if (provider != null)
                {
                    return provider;
                }
                csp.Flags = CspProviderFlags.NoFlags;
                csp.KeyContainerName = "DLX_v3";
                csp.ProviderName = null;
                provider = TryCreateProvider(ref p, csp, false);
                if (provider != null)
                {
                    return provider;
                }
                csp.Flags = CspProviderFlags.UseMachineKeyStore;
                csp.KeyContainerName = "DLX_v3";
                provider2 = TryCreateProvider(ref p, csp, false);
                if (provider2 != null)
                {
                    return provider2;
                }
                throw new LicenseException("E_RSADenied", exception);
            }
        }

        /// <summary>
        /// With throwOnError false, any failure yields null so CreateProvider can try the next
        /// combination. PersistKeyInCsp is set to false so the imported public key is not kept in
        /// the container, and failure to set it is ignored.
        /// </summary>
        private static RSACryptoServiceProvider TryCreateProvider(ref RSAParameters p, CspParameters csp, bool throwOnError)
        {
            try
            {
                RSACryptoServiceProvider provider = new RSACryptoServiceProvider(0x180, csp);
                try
                {
                    provider.PersistKeyInCsp = false;
                }
                catch
                {
                }
                provider.ImportParameters(p);
                return provider;
            }
            catch
            {
                if (throwOnError)
                {
                    throw;
                }
                return null;
            }
        }

        /// <summary>
        /// Builds one byte from the lowest bit of eight carrier bytes, least significant bit first,
        /// skipping each index where dx % 4 is 3, which is the alpha byte of a 32bpp ARGB pixel in
        /// memory. Starting at dx 0 it reads indices 0,1,2,4,5,6,8,9 and leaves dx at 10.
        /// </summary>
        private static byte ReadHiddenByte(byte[] data, ref int dx)
        {
            byte num = 0;
            for (int i = 0; i < 8; i++)
            {
                if ((dx % 4) == 3)
                {
                    dx++;
                }
                num = (byte) (num | ((byte) ((data[dx] & 1) << i)));
                dx++;
            }
            return num;
        }

        /// <summary>
        /// Fills hidden in order and returns the index after the last carrier byte read, so the
        /// next call can continue from there.
        /// </summary>
        private static int ReadHiddenBytes(byte[] hidden, byte[] data, int dx)
        {
            for (int i = 0; i < hidden.Length; i++)
            {
                hidden[i] = ReadHiddenByte(data, ref dx);
            }
            return dx;
        }

        /// <summary>
        /// Clears the server so TryValidate rediscovers. One budget of limit.Timeout seconds covers
        /// both discovery and the license check: with Timeout 10, if discovery takes 3000 ms the
        /// check gets about 7000 ms.
        /// </summary>
        public LicenseAction Revalidate()
        {
            this.serverEndPoint = null;
            Timeout remaining = new Timeout(this.limit.Timeout * 0x3e8);
            return this.TryValidate(remaining.Remaining) ? this.CheckLicenseStatus(remaining.Remaining) : LicenseAction.Failed;
        }

        /// <summary>
        /// Sends the license id, the limit id and the whole saved license document as payload. Only
        /// the resulting action is returned and the reply is discarded. Without a known server it
        /// reports NoServer and sends nothing.
        /// </summary>
        public LicenseAction CheckLicenseStatus(int timeout)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("FloatingLicenseMonitor");
            }
            if (this.serverEndPoint == null)
            {
                return this.Report(LicenseValidation.LicenseRequest, LicenseAction.NoServer);
            }
            NetworkMessage request = new NetworkMessage(LicenseValidation.LicenseRequest);
            request.Values["LicenseId"] = this.limit.License.Id;
            request.Values["LimitId"] = ((LicenseLimit) this.limit).Id;
            MemoryStream stream = new MemoryStream();
            try
            {
                this.limit.License.Document.Save(stream, false);
                request.Payload = stream.ToArray();
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
            NetworkMessage response;
            return this.SendMessage(request, timeout, out response);
        }

        /// <summary>
        /// Relies on SendMessage to report NoServer when no server is known.
        /// </summary>
        public LicenseAction RequestHeartbeat(int timeout)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("FloatingLicenseMonitor");
            }
            NetworkMessage request = new NetworkMessage(LicenseValidation.Heartbeat);
            NetworkMessage response;
            return this.SendMessage(request, timeout, out response);
        }

        /// <summary>
        /// Two round trips share one budget: ReflectRequest obtains a salt from the server, and
        /// Reflect sends it back. The first non-success result is returned unchanged, and a caller
        /// other than LicenseLimit gets Rejected without any network traffic.
        /// </summary>
        public LicenseAction ValidateWithSalt(int timeout)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("FloatingLicenseMonitor");
            }
            if (!Guard.IsCalledByType(typeof(global::LicenseLimit)))
            {
                return LicenseAction.Rejected;
            }
            Timeout remaining = new Timeout(timeout);
            NetworkMessage response;
            NetworkMessage request = new NetworkMessage(LicenseValidation.ReflectRequest);
            LicenseAction result = this.SendMessage(request, remaining.Remaining, out response);
            if (result != LicenseAction.Success)
            {
                return result;
            }
            NetworkMessage reflect = new NetworkMessage(LicenseValidation.Reflect);
            reflect.Values["ReflectSalt"] = response.Values["ReflectSalt"];
            return this.SendMessage(reflect, remaining.Remaining, out response);
        }

        /// <summary>
        /// Connects to the known server, sends the message encrypted with the session key, reads a
        /// length-prefixed reply, decrypts it, checks that it echoes the salt and maps its command
        /// to a LicenseAction. Unexpected exceptions anywhere become Failed. Every outcome except
        /// Success is raised through StateChanged.
        /// </summary>
        private LicenseAction SendMessage(NetworkMessage message, int timeout, out NetworkMessage response)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("FloatingLicenseMonitor");
            }
            Guard.ThrowIfNull(message, "message");
            response = null;
            try
            {
                IAsyncResult result;
                Timeout remaining = new Timeout(timeout);
                if (this.serverEndPoint == null)
                {
                    return this.Report(message.Command, LicenseAction.NoServer);
                }
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Blocking = true;
                    // The socket timeouts are set to the whole budget as well, so blocking calls
                    // such as the drain in CloseSocket are also bounded.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeout);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, timeout);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, 1);
                    socket.DontFragment = false;
                    try
                    {
                        result = socket.BeginConnect(this.serverEndPoint, null, null);
                        if (!result.AsyncWaitHandle.WaitOne(remaining.Remaining, false))
                        {
                            return this.Report(message.Command, LicenseAction.NoServer);
                        }
                        socket.EndConnect(result);
                    }
                    catch (SocketException exception)
                    {
                        this.LogException("E_UnexpectedValidate", this.limit, exception, LicenseTrust.Error, new object[0]);
                        return this.Report(message.Command, LicenseAction.NoServer);
                    }
                    if (remaining.HasExpired)
                    {
                        return this.Report(message.Command, LicenseAction.Timeout);
                    }
                    // These values are written into the caller's message, so a reused heartbeat
                    // message gets a new salt on every send; the reply is checked against it
                    // below.
                    message.Values["Salt"] = Guid.NewGuid().ToString();
                    message.Values["IsolationKey"] = this.limit.GetIsolationKey();
                    message.Values["SerialNumber"] = this.limit.License.SerialNumber;
                    message.ProcessId = Process.GetCurrentProcess().Id.ToString();
                    byte[] sendBuffer = message.ToBytes(this.sessionKey);
                    result = socket.BeginSend(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, null, null);
                    if (!result.AsyncWaitHandle.WaitOne(remaining.Remaining, false))
                    {
                        return this.Report(message.Command, LicenseAction.Timeout);
                    }
                    // A partial send counts as Failed rather than being retried.
                    if (socket.EndSend(result) != sendBuffer.Length)
                    {
                        return this.Report(message.Command, LicenseAction.Failed);
                    }
                    if (remaining.HasExpired)
                    {
                        return this.Report(message.Command, LicenseAction.Timeout);
                    }
                    try
                    {
                        byte[] buffer = new byte[0x1000];
                        MemoryStream stream = new MemoryStream(0x1000);
                        try
                        {
                            bool first = true;
                            // Until the first chunk arrives the target is 4096 bytes; after that
                            // it is the big-endian 32-bit value at bytes 2 to 5 of that chunk,
                            // taken as the total reply length. The loop also ends when the peer
                            // closes (count 0). Example: a first chunk of 100 bytes whose header
                            // says 100 ends the loop after one read.
                            int length = 0x1000;
                            while (stream.Length < length)
                            {
                                IAsyncResult receiveResult = socket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, null, null);
                                if (!receiveResult.AsyncWaitHandle.WaitOne(remaining.Remaining, false))
                                {
                                    return this.Report(message.Command, LicenseAction.Timeout);
                                }
                                int count = socket.EndReceive(receiveResult);
                                if (count == 0)
                                {
                                    break;
                                }
                                stream.Write(buffer, 0, count);
                                if (first)
                                {
                                    first = false;
                                    length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, 2));
                                }
                            }
                            stream.Position = 0L;
                            response = NetworkMessage.Parse(stream, null);
                            this.CloseSocket(socket);
                        }
                        finally
                        {
                            if (stream != null)
                            {
                                stream.Dispose();
                            }
                        }
                    }
                    catch (Exception exception2)
                    {
                        this.LogException("E_UnexpectedValidate", this.limit, exception2, LicenseTrust.Error, new object[0]);
                        return this.Report(message.Command, LicenseAction.Failed);
                    }
                    // An unencrypted reply is accepted only as Error, and even then only with a
                    // valid signature.
                    if (!response.IsEncrypted)
                    {
                        if (response.Command == LicenseValidation.Error)
                        {
                            return this.HandleErrorResponse(message, response);
                        }
                        return this.Report(message.Command, LicenseAction.InvalidReply);
                    }
                    // If decryption fails, an Error command still goes through the signature
                    // check; anything else is InvalidReply.
                    try
                    {
                        response = response.Decrypt(this.sessionKey);
                    }
                    catch
                    {
                        if (response.Command == LicenseValidation.Error)
                        {
                            return this.HandleErrorResponse(message, response);
                        }
                        return this.Report(message.Command, LicenseAction.InvalidReply);
                    }
                    // A salt that differs from the one sent gives InvalidReply. A missing salt
                    // passes here, but an Accepted reply without one is then reported as Failed.
                    if ((response.Values["Salt"] != null) && (response.Values["Salt"] != message.Values["Salt"]))
                    {
                        return this.Report(message.Command, LicenseAction.InvalidReply);
                    }
                    switch (response.Command)
                    {
                        case LicenseValidation.Accepted:
                            if (response.Values["Salt"] != null)
                            {
                                // Success returns without raising StateChanged.
                                return LicenseAction.Success;
                            }
                            return this.Report(response.Command, LicenseAction.Failed);

                        case LicenseValidation.Error:
                            return this.HandleErrorResponse(message, response);

                        case LicenseValidation.Unsupported:
                            return this.Report(message.Command, LicenseAction.InvalidReply);

                        // Any command other than Accepted, Error and Unsupported is Rejected.
                        default:
                            return this.Report(message.Command, LicenseAction.Rejected);
                    }
                }
                finally
                {
                    this.CloseSocket(socket);
                }
            }
            catch (Exception)
            {
                return this.Report(message.Command, LicenseAction.Failed);
            }
        }

        /// <summary>
        /// A signed error is taken as revocation: the server is forgotten, so the next send reports
        /// NoServer and SendWithRetry rediscovers. An unsigned error only reports Failed and keeps
        /// the server.
        /// </summary>
        private LicenseAction HandleErrorResponse(NetworkMessage message, NetworkMessage response)
        {
            if (!VerifySignature(response))
            {
                return this.Report(message.Command, LicenseAction.Failed);
            }
            this.serverEndPoint = null;
            return this.Report(message.Command, LicenseAction.Revoked);
        }

        /// <summary>
        /// Raises the event and returns the same value so that callers can report and return in one
        /// expression.
        /// </summary>
        private LicenseAction Report(LicenseValidation command, LicenseAction result)
        {
            this.OnStateChanged(new LicenseUpdateArgs(command, result));
            return result;
        }

        /// <summary>
        /// Closes gracefully: it shuts down sending, reads until the peer closes, then shuts down
        /// receiving and closes. The listed shutdown error code is tolerated. Any other error is
        /// logged, not thrown, so cleanup in finally blocks never masks the result.
        /// </summary>
        private void CloseSocket(Socket socket)
        {
            if (socket != null)
            {
                try
                {
                    if (socket.Connected)
                    {
                        try
                        {
                            socket.Shutdown(SocketShutdown.Send);
                        }
                        catch (SocketException exception)
                        {
                            if (exception.ErrorCode != 0x2746)
                            {
                                throw;
                            }
                        }
                        if (socket.Connected)
                        {
                            byte[] buffer = new byte[0x400];
                            while (socket.Receive(buffer) > 0)
                            {
                            }
                        }
                        socket.Shutdown(SocketShutdown.Receive);
                    }
                    socket.Close();
                }
                catch (Exception exception2)
                {
                    this.LogException("E_UnexpectedValidate", this.limit, exception2, LicenseTrust.Error, new object[0]);
                }
            }
        }

        /// <summary>
        /// Under the shared thread lock, starts at most one background monitor thread; a second
        /// call while one runs does nothing. The Guard result is not used.
        /// </summary>
        internal void StartMonitor()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("FloatingLicenseMonitor");
            }
            Guard.IsCalledByType(typeof(global::LicenseLimit));
            lock (ContextProvider.ThreadLock)
            {
                if (this.monitorThread == null)
                {
                    this.monitorThread = new Thread(new ThreadStart(this.MonitorLoop));
                    this.monitorThread.IsBackground = true;
                    this.monitorThread.Start();
                    this.stopEvent.Reset();
                }
            }
        }

        /// <summary>
        /// Waits ms between rounds, where ms is InfoInterval seconds but at least 1000. Each round
        /// sends a heartbeat, and while that fails and a server is still known it retries once a
        /// second until the round's ms have passed. The loop continues only while the round ended
        /// early and a server is known. Example: InfoInterval 30 gives 30000 ms between heartbeats
        /// and about 30 retries.
        /// </summary>
        private void MonitorLoop()
        {
            this.stoppedEvent.Reset();
            Timeout remaining;
            int ms = Math.Max(0x3e8, this.limit.InfoInterval * 0x3e8);
            bool stopped = false;
            do
            {
                if (this.stopEvent.WaitOne(ms, false))
                {
                    stopped = true;
                    break;
                }
                remaining = new Timeout(ms);
                NetworkMessage message = new NetworkMessage(LicenseValidation.Heartbeat);
                while (!remaining.HasExpired && (!this.SendWithRetry(message) && (this.serverEndPoint != null)))
                {
                    Thread.Sleep(0x3e8);
                }
            }
            while (!remaining.HasExpired && (this.serverEndPoint != null));
            // Ending without a stop request means the server was lost, so a license error is sent
            // out for this license.
            if (!stopped)
            {
                ContextProvider.Notify((LicenseContext) null, new LicenseErrorArgs(this.limit.License, (LicenseContext) null, (global::LicenseContext) null));
            }
            // Cleared under the lock so that StartMonitor can start a new thread; stoppedEvent is
            // set last, releasing StopMonitor.
            lock (ContextProvider.ThreadLock)
            {
                this.monitorThread = null;
            }
            this.stoppedEvent.Set();
        }

        /// <summary>
        /// A NoServer or Revoked result triggers Revalidate and, if that succeeds, one more send; a
        /// second failure, or any other result, returns false. Exceptions are reported only when
        /// ReportErrors is set and otherwise swallowed.
        /// </summary>
        private bool SendWithRetry(NetworkMessage message)
        {
            try
            {
                bool retried = false;
                while (true)
                {
                    NetworkMessage response;
                    LicenseAction result = this.SendMessage(message, this.limit.Timeout * 0x3e8, out response);
                    if (result == LicenseAction.Success)
                    {
                        return true;
                    }
                    if ((result != LicenseAction.NoServer) && (result != LicenseAction.Revoked))
                    {
                        return false;
                    }
                    if ((this.Revalidate() != LicenseAction.Success) || retried)
                    {
                        return false;
                    }
                    retried = true;
                }
            }
            catch (Exception exception)
            {
                if (this.ReportErrors && (LicenseContext.Default != null))
                {
                    LicenseContext.Default.WriteException("E_UnexpectedValidate", this.limit, exception, LicenseTrust.Error, new object[0]);
                }
            }
            return false;
        }

        /// <summary>
        /// Signals the loop and waits up to timeout milliseconds for stoppedEvent; if the thread
        /// has not finished by then it is aborted, ignoring any error.
        /// </summary>
        internal void StopMonitor(int timeout)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("FloatingLicenseMonitor");
            }
            if (this.monitorThread != null)
            {
                this.stopEvent.Set();
                if ((this.monitorThread != null) && !this.stoppedEvent.WaitOne(timeout, false))
                {
                    try
                    {
                        this.monitorThread.Abort();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
