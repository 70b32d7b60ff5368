// Stand-in for the application server: a net.tcp listener that speaks the WCF message framing of
// the client, decodes each request with the binary session encoder, runs the operation on the
// session's AppService and answers with its result or a fault.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KAcPecomBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        const string Ns = "http://kactus";

        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("Application server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Listens on 127.0.0.1:port (0 = any free port) in the background; returns the port bound.</summary>
        public static int Start(int port, int idleSeconds = 600)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    // Each connection gets its own background thread with no cap on their number,
                    // whereas a WCF service host throttles concurrent sessions.
                    new Thread(() => Serve(client, idleSeconds)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        // One connection is one session: its own encoder and service instance. A connection idle
        // for idleSeconds is closed.
        static void Serve(TcpClient client, int idleSeconds)
        {
            using (client)
            {
                NetworkStream s = client.GetStream();
                s.ReadTimeout = idleSeconds * 1000;
                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                AppService service = new AppService();
                try
                {
                    while (true)
                    {
                        int record = s.ReadByte();
                        // Version, mode, via and encoding records are read and dropped unchecked,
                        // whereas a WCF net.tcp listener checks the via and encoding against its
                        // endpoint before it acknowledges the preamble.
                        if (record == 0x00) Skip(s, 2);                        // version
                        else if (record == 0x01 || record == 0x03) s.ReadByte();    // mode, known encoding
                        else if (record == 0x02) Skip(s, ReadSize(s));         // via
                        else if (record == 0x0C) s.WriteByte(0x0B);                 // preamble end
                        else if (record == 0x06)                                    // sized envelope
                        {
                            int size = ReadSize(s);
                            byte[] buffer = buffers.TakeBuffer(size);
                            s.ReadExactly(buffer, 0, size);
                            Message request = encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, size), buffers, encoder.ContentType);
                            ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                            s.WriteByte(0x06);
                            for (uint n = (uint)reply.Count; ; n >>= 7)
                            {
                                if (n < 0x80) { s.WriteByte((byte)n); break; }
                                s.WriteByte((byte)(n | 0x80));
                            }
                            s.Write(reply.Array, reply.Offset, reply.Count);
                        }
                        else
                        {
                            if (record == 0x07) s.WriteByte(0x07);                  // end
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                    // Idle timeout or the client dropped the connection.
                }
            }
        }

        static void Skip(Stream s, int size)
        {
            s.ReadExactly(new byte[size], 0, size);
        }

        static int ReadSize(Stream s)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = s.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if (b < 0x80) return size;
            }
        }

        static Message Dispatch(AppService service, Message request)
        {
            string action = request.Headers.Action;
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            Message reply;
            try
            {
                if (operation != "ProgramLogin" && service.User == null)
                    throw new InvalidOperationException("The session is not logged in");
                MethodInfo method = typeof(IKAcPecomWCF).GetMethod(operation);
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                XmlDictionaryReader body = request.GetReaderAtBodyContents();
                body.ReadStartElement(operation, Ns);
                foreach (ParameterInfo p in parameters)
                {
                    if (!p.IsOut) args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
                }
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, action + "Response", new Body(method, result, args));
            }
            catch (Exception e)
            {
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender"), (e.InnerException ?? e).Message, action);
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        // <OperationResponse> holding <OperationResult> (unless void), then each out and ref parameter.
        class Body : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public Body(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void)) Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                foreach (ParameterInfo p in method.GetParameters())
                {
                    if (p.ParameterType.IsByRef) Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                }
                writer.WriteEndElement();
            }
        }
    }
}
