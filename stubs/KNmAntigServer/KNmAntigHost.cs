// Stand-in for the application server's net.tcp host: the framing of a NetTcpBinding with
// SecurityMode.None, one session (and one KNmAntigService) per connection, dispatched by Action
// over the contract IKNmAntigWCF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmAntigBD.ServiceReference;

namespace KNmAntigServer
{
    public class KNmAntigHost : IDisposable
    {
        const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        static readonly string Namespace = typeof(IKNmAntigWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        static readonly Dictionary<string, MethodInfo> Operations =
            typeof(IKNmAntigWCF).GetMethods().ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);
        readonly TcpListener listener;
        readonly string user, password, database;
        readonly TimeSpan idle;
        readonly TextWriter log;
        readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);

        public KNmAntigHost(int port, string user, string password, string database, TimeSpan idle, TextWriter log)
        {
            (this.user, this.password, this.database, this.idle, this.log) = (user, password, database, idle, log);
            // This stub binds loopback only, unlike a net.tcp service host, which by default
            // listens on every interface.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Dispose() => listener.Stop();

        void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            client.ReceiveTimeout = (int)idle.TotalMilliseconds;
            var stream = client.GetStream();
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            using var service = new KNmAntigService(user, password, database);
            try
            {
                for (int record = ReadByte(stream); record != 0x0C; record = ReadByte(stream))
                {
                    // Version (two bytes), mode, via (sized) and known encoding records.
                    int skip = record switch { 0x00 => 2, 0x01 => 1, 0x02 => ReadSize(stream), 0x03 => 1, _ => throw new IOException($"record {record}") };
                    // The via is skipped, so any path reaches this contract; WCF matches it to an
                    // endpoint and faults an unknown one.
                    ReadBytes(stream, skip);
                }
                stream.WriteByte(0x0B);
                for (int record = ReadByte(stream); record == 0x06; record = ReadByte(stream))
                {
                    var request = encoder.ReadMessage(new ArraySegment<byte>(ReadBytes(stream, ReadSize(stream))), buffers);
                    var reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                    var frame = new MemoryStream();
                    frame.WriteByte(0x06);
                    for (uint size = (uint)reply.Count; ; size >>= 7)
                    {
                        frame.WriteByte((byte)(size < 0x80 ? size : (size & 0x7F) | 0x80));
                        if (size < 0x80) break;
                    }
                    frame.Write(reply.Array, reply.Offset, reply.Count);
                    stream.Write(frame.ToArray());
                    buffers.ReturnBuffer(reply.Array);
                }
                stream.WriteByte(0x07);
            }
            catch (Exception)
            {
                // Idle past the timeout, the client went away or sent what this host can't read:
                // the session is dropped.
            }
            client.Close();
        }

        Message Dispatch(KNmAntigService service, Message request)
        {
            // An unknown Action throws outside the try and drops the session, where WCF answers
            // with an ActionNotSupported fault.
            var operation = Operations[request.Headers.Action];
            var parameters = operation.GetParameters();
            var args = new object[parameters.Length];
            var body = request.GetReaderAtBodyContents();
            body.ReadStartElement(operation.Name, Namespace);
            foreach (var p in parameters.Where(p => !p.IsOut))
            {
                if (body.IsStartElement(p.Name, Namespace))
                    args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
            }
            log.WriteLine($"{operation.Name}({string.Join(", ", parameters.Where(p => !p.IsOut).Select(p => Format(args[p.Position])))})");
            Message reply;
            try
            {
                if (operation.Name != "ProgramLogin" && operation.Name != "BuscarFechaServidor" && !service.LoggedIn)
                    throw new FaultException("Debe ingresar al servidor");
                var result = operation.Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);
                reply = Message.CreateMessage(request.Version, operation.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new ResponseWriter(w =>
                    {
                        w.WriteStartElement(operation.Name + "Response", Namespace);
                        if (operation.ReturnType != typeof(void))
                            Serializer(operation.ReturnType, operation.Name + "Result").WriteObject(w, result);
                        foreach (var p in parameters.Where(p => p.ParameterType.IsByRef))
                            Serializer(p.ParameterType, p.Name).WriteObject(w, args[p.Position]);
                        w.WriteEndElement();
                    }));
            }
            catch (Exception e)
            {
                reply = Message.CreateMessage(request.Version, new FaultCode("Receiver", Soap12), e.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name) =>
            new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, new[] { typeof(object[]) });

        static string Format(object value) => value switch
        {
            object[] items => "[" + string.Join(", ", items.Select(Format)) + "]",
            string text => "\"" + text + "\"",
            null => "null",
            _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
        };

        static int ReadByte(Stream stream) => stream.ReadByte() is int b and >= 0 ? b : throw new IOException("closed");

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0, b = 0x80; (b & 0x80) != 0; shift += 7)
            {
                b = ReadByte(stream);
                size |= (b & 0x7F) << shift;
            }
            return size;
        }

        static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        class ResponseWriter : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;
            public ResponseWriter(Action<XmlDictionaryWriter> write) : base(true) => this.write = write;
            protected override void OnWriteBodyContents(XmlDictionaryWriter writer) => write(writer);
        }
    }
}
