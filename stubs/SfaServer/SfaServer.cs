// Stand-in for the SFA server's two SOAP services (the maker's server, which this machine lacks):
// the phone service phoneservices/phoneinterval.asmx and the sync service SynUserService.asmx.
// It answers SOAP 1.1 posts by the name of the body's element and keeps what it is told in memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
namespace SfaServer
{
    public class Call
    {
        public string Id;
        public int Channel;
        public string CallerId;
        public string Line;
        public string CallTime;
        public string RingCount;
        public bool Answered;
        public bool Closed;
        public string RecFile;
        public string Dtmf;
        public int RecTime;
        public int RecSize;
    }

    public class SfaStandIn
    {
        private const string Ns = "http://tempuri.org/";
        private HttpListener listener;
        private string recordFolder;
        private int sensitivity;
        // What the service has told it, each request as the line printed for it; lock the server to read these.
        public List<string> Requests = new List<string>();
        public List<Call> Calls = new List<Call>();
        public Dictionary<int, string> States = new Dictionary<int, string>();
        public DataSet Snapshot;

        public SfaStandIn(string prefix, string recordFolder, int sensitivity)
        {
            this.recordFolder = Path.GetFullPath(recordFolder).TrimEnd('/') + "/";
            this.sensitivity = sensitivity;
            Directory.CreateDirectory(this.recordFolder);
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            Thread th = new Thread(Serve);
            th.IsBackground = true;
            th.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                XmlDocument req = new XmlDocument();
                req.Load(ctx.Request.InputStream);
                XmlElement body = (XmlElement)req.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0];
                XmlElement call = (XmlElement)body.SelectSingleNode("*");
                object result;
                lock (this)
                {
                    result = Handle(call);
                }
                MemoryStream resp = new MemoryStream();
                XmlWriter w = XmlWriter.Create(resp);
                w.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
                w.WriteStartElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
                w.WriteStartElement(call.LocalName + "Response", Ns);
                if (result != null)
                {
                    w.WriteStartElement(call.LocalName + "Result", Ns);
                    DataTable t = result as DataTable;
                    if (t != null)
                    {
                        // as the framework's serializer writes a table: a schema and a diffgram
                        t.WriteXmlSchema(w);
                        t.WriteXml(w, XmlWriteMode.DiffGram);
                    }
                    else
                    {
                        w.WriteString((string)result);
                    }
                }
                w.Close();
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = resp.Length;
                ctx.Response.OutputStream.Write(resp.GetBuffer(), 0, (int)resp.Length);
                ctx.Response.Close();
            }
        }

        private static string Arg(XmlElement call, string name)
        {
            XmlNode n = call[name, Ns];
            return n == null ? "" : n.InnerText;
        }

        // Returns the call's result, a string or a table, or null for a void call.
        private object Handle(XmlElement call)
        {
            string name = call.LocalName;
            object result = null;
            if (name == "getPath")
            {
                result = recordFolder;
            }
            else if (name == "systemState")
            {
                XmlElement ds = call["ds", Ns];
                Snapshot = new DataSet();
                Snapshot.ReadXmlSchema(new XmlNodeReader(ds.FirstChild));
                Snapshot.ReadXml(new XmlNodeReader(ds.LastChild), XmlReadMode.DiffGram);
                name += " rows=" + Snapshot.Tables[0].Rows.Count;
            }
            else if (name == "getLingMinDu")
            {
                DataTable t = new DataTable("LingMinDu");
                t.Columns.Add("level", typeof(int));
                int rows = Snapshot == null ? 0 : Snapshot.Tables[0].Rows.Count;
                for (int i = 0; i < rows; i++)
                {
                    t.Rows.Add(sensitivity);
                }
                result = t;
                name += " rows=" + rows + " level=" + sensitivity;
            }
            else if (name == "updateSystemType")
            {
                States[Convert.ToInt32(Arg(call, "channel"))] = Arg(call, "state");
                name += " channel=" + Arg(call, "channel") + " state=" + Arg(call, "state");
            }
            else if (name == "addPhone")
            {
                result = AddPhone(Convert.ToInt32(Arg(call, "channel")), Arg(call, "state"), call);
                name += " channel=" + Arg(call, "channel") + " state=" + Arg(call, "state") + " callerId=" + Arg(call, "callerId") + " ringCount=" + Arg(call, "ringCount") + " id=" + result;
            }
            else if (name == "updatePhoneType")
            {
                result = "no such call: " + Arg(call, "callId");
                for (int i = 0; i < Calls.Count; i++)
                {
                    if (Calls[i].Id == Arg(call, "callId"))
                    {
                        Calls[i].Closed = true;
                        Calls[i].RecFile = Arg(call, "recFile");
                        Calls[i].Dtmf = Arg(call, "dtmf");
                        Calls[i].RecTime = Convert.ToInt32(Arg(call, "recTime"));
                        Calls[i].RecSize = Convert.ToInt32(Arg(call, "recSize"));
                        result = "";
                    }
                }
                name += " callId=" + Arg(call, "callId") + " recFile=" + Arg(call, "recFile") + " dtmf=" + Arg(call, "dtmf") + " recTime=" + Arg(call, "recTime") + " recSize=" + Arg(call, "recSize") + " -> " + result;
            }
            else if (name == "GetData")
            {
                // No user data to sync here: the reply tells what it holds.
                result = "sync success: group " + Arg(call, "groupId") + ", " + Calls.Count + " calls";
                name += " group=" + Arg(call, "groupId") + " -> " + result;
            }
            Requests.Add(name);
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + name);
            return result;
        }

        private string AddPhone(int channel, string state, XmlElement call)
        {
            if (state == "1")
            {
                Call c = new Call();
                c.Id = (Calls.Count + 1).ToString();
                c.Channel = channel;
                c.CallerId = Arg(call, "callerId");
                c.Line = Arg(call, "line");
                c.CallTime = Arg(call, "callTime");
                c.RingCount = Arg(call, "ringCount");
                Calls.Add(c);
                return c.Id;
            }
            for (int i = 0; i < Calls.Count; i++)
            {
                if (state == "2" && Calls[i].Channel == channel && !Calls[i].Closed)
                {
                    Calls[i].Answered = true;
                    return Calls[i].Id;
                }
            }
            return "";
        }

        // SfaServer.exe [prefix] [recordings folder] [DTMF sensitivity]
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/SFA/";
            string folder = args.Length > 1 ? args[1] : "recordings";
            int level = args.Length > 2 ? Convert.ToInt32(args[2]) : 3;
            SfaStandIn server = new SfaStandIn(prefix, folder, level);
            server.Start();
            Console.WriteLine("SFA stand-in listening on " + prefix + ", recordings in " + server.recordFolder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
