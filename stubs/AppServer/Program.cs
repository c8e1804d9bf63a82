// Stands in for the application server behind IKSlInselWCF, which can't be had here: a net.tcp
// listener on the host:port given as the first argument, which speaks the .NET Message Framing
// protocol with the binary session encoder and hands each request, by reflection over the
// contract, to one KSlInselService a connection.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using KSlInselBD.ServiceReference;

namespace AppServer
{
    static class Program
    {
        static readonly string Ns = typeof(IKSlInselWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        const string FaultAction = "http://www.w3.org/2005/08/addressing/soap/fault";
        static readonly BufferManager Buffers = BufferManager.CreateBufferManager(0, int.MaxValue);

        static async Task Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPEndPoint.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>Reads the client's framing records until it sends End or drops the connection.</summary>
        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                KSlInselService session = new KSlInselService();
                try
                {
                    while (true)
                    {
                        switch (stream.ReadByte())
                        {
                            case 0x00: stream.ReadExactly(new byte[2]); break;              // Version
                            case 0x01: case 0x03: stream.ReadExactly(new byte[1]); break;   // Mode, KnownEncoding
                            case 0x02: stream.ReadExactly(new byte[ReadSize(stream)]); break; // Via
                            case 0x0C: stream.WriteByte(0x0B); break;                       // PreambleEnd: PreambleAck
                            case 0x06:                                                      // SizedEnvelope
                                int size = ReadSize(stream);
                                byte[] buffer = Buffers.TakeBuffer(size);
                                stream.ReadExactly(buffer, 0, size);
                                Message reply = Dispatch(session, encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, size), Buffers));
                                ArraySegment<byte> bytes = encoder.WriteMessage(reply, int.MaxValue, Buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, bytes.Count);
                                stream.Write(bytes.Array, bytes.Offset, bytes.Count);
                                Buffers.ReturnBuffer(bytes.Array);
                                break;
                            case 0x07: stream.WriteByte(0x07); return;                       // End
                            default: return;                                                 // closed
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0) return size;
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        /// <summary>
        /// Calls the operation whose Action is the request's with the parameters read from the
        /// body wrapper, and answers with the result and the ref and out parameters, or with the
        /// fault that the operation threw.
        /// </summary>
        static Message Dispatch(KSlInselService session, Message request)
        {
            (MethodInfo method, OperationContractAttribute operation) = typeof(IKSlInselWCF).GetMethods()
                .Select(m => (m, m.GetCustomAttribute<OperationContractAttribute>()))
                .First(pair => pair.Item2.Action == request.Headers.Action);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
            {
                reader.ReadStartElement(method.Name, Ns);
                foreach (ParameterInfo p in parameters.Where(p => !p.IsOut))
                    args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(reader);
            }
            Message reply;
            try
            {
                // An exception other than a FaultException, and an Action the contract lacks
                // (First then throws), are not caught: either ends Serve and drops the connection,
                // where a WCF service host would answer with a fault message and keep the session.
                object result = method.Invoke(session, args);
                reply = Message.CreateMessage(request.Version, operation.ReplyAction,
                    new Body(writer =>
                    {
                        writer.WriteStartElement(method.Name + "Response", Ns);
                        if (method.ReturnType != typeof(void))
                            Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                        foreach (ParameterInfo p in parameters.Where(p => p.ParameterType.IsByRef))
                            Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                        writer.WriteEndElement();
                    }));
            }
            catch (TargetInvocationException e) when (e.InnerException is FaultException fault)
            {
                reply = Message.CreateMessage(request.Version, fault.Code, fault.Message, FaultAction);
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name) =>
            new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;
            public Body(Action<XmlDictionaryWriter> write) : base(true) { this.write = write; }
            protected override void OnWriteBodyContents(XmlDictionaryWriter writer) => write(writer);
        }
    }
}
