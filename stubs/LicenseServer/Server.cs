// Stand-in for the licence web service (SOAP 1.1, namespace http://tempuri.org/) that ApplicationServicesClientHelper's
// proxy ApplicationServicesServer calls, which can't be had here. A small HTTP server on
// 127.0.0.1 that answers each of the proxy's nine actions with the matching
// <ActionResponse><ActionResult> holding a refusing State; it never grants anything. Any other
// action gets a SOAP fault. A request without a SOAP action (a plain GET) is a probe of a public
// website, as CheckInternetAccess makes when this server is its HTTP proxy: it answers 200, so
// the probe goes no further than this machine.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace LicenseServer
{
    public class Server
    {
        /// <summary>The State of every answer: the first of the states the client takes for an invalid licence (20-50).</summary>
        public const int Refused = 20;

        private static readonly string[] Actions = { "GetAuthorizationKey", "VerifyLicense", "VerifyLicense2", "GetLicense",
            "RegisterCustomer", "SendSMS", "DeleteSMS", "GetSMSBalanceDetails", "CheckForUpdates" };

        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly TcpListener listener;

        /// <summary>Listens on 127.0.0.1 at the port given; 0 takes a free one.</summary>
        public Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>The address to give the client as its ServerURL.</summary>
        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/ApplicationServicesServer.asmx"; }
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    client.ReceiveTimeout = 10000;
                    string[] head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    string soapAction = Header(head, "SOAPAction");
                    if (Header(head, "Expect") == "100-continue")
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    byte[] body = new byte[int.Parse(Header(head, "Content-Length") ?? "0")];
                    for (int read = 0, n; read < body.Length; read += n)
                    {
                        if ((n = stream.Read(body, read, body.Length - read)) == 0)
                            throw new IOException("request ended early");
                    }
                    if (soapAction == null)
                        Respond(stream, "200 OK", "text/html", "<html><body>online</body></html>");
                    else
                        Answer(stream, soapAction.Trim('"'), body);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("LicenseServer: " + ex.Message);
                }
            }
        }

        /// <summary>Answers the action named by the first element of the SOAP body, which must match the SOAPAction header.</summary>
        private static void Answer(Stream stream, string soapAction, byte[] body)
        {
            XmlDocument request = new XmlDocument();
            request.Load(new MemoryStream(body));
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("soap", Soap);
            XmlElement call = request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns) as XmlElement;
            string action = call == null ? soapAction : call.LocalName;
            string reply;
            if (call != null && call.NamespaceURI == "http://tempuri.org/" && soapAction == "http://tempuri.org/" + action && Actions.Contains(action))
            {
                reply = string.Format("<{0}Response xmlns=\"http://tempuri.org/\"><{0}Result><State>{1}</State></{0}Result></{0}Response>", action, Refused);
                Console.WriteLine("LicenseServer: " + action + " refused with State " + Refused);
            }
            else
            {
                reply = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown action "
                    + System.Security.SecurityElement.Escape(soapAction) + "</faultstring></soap:Fault>";
            }
            Respond(stream, reply.Contains("soap:Fault") ? "500 Internal Server Error" : "200 OK", "text/xml; charset=utf-8",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body>" + reply + "</soap:Body></soap:Envelope>");
        }

        private static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("connection closed");
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static string Header(string[] head, string name)
        {
            string line = head.Skip(1).FirstOrDefault(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase));
            return line == null ? null : line.Substring(name.Length + 1).Trim();
        }

        private static void Respond(Stream stream, string status, string contentType, string content)
        {
            byte[] body = Encoding.UTF8.GetBytes(content);
            Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(body, 0, body.Length);
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    class Program
    {
        static int Main(string[] args)
        {
            Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8731);
            Console.WriteLine("Licence server stand-in: ServerURL " + server.Url + ", HTTP proxy http://127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
