// Stand-in for the vendor's registration server (create and marketing opt-in requests) and its
// metrics server, on HttpListener at 127.0.0.1. It keeps its state in memory and prints one line
// per request. It reads the user data blob as plain text lines "email=..." and "name=...";
// real blobs are encrypted for the vendor.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace EvritraServer
{
    public class VendorServer : IDisposable
    {
        private static readonly string[] EventFields = { "event", "pageName", "reportSuite", "version" };
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// E-mails of the accounts made, and the ids of the starter accounts.
        /// </summary>
        public HashSet<string> Accounts { get; } = new HashSet<string>();

        public int CreateRequests { get; private set; }

        /// <summary>
        /// The marketing opt-ins received, in order: e-mail and consent.
        /// </summary>
        public List<KeyValuePair<string, string>> OptIns { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The metric events received, in order: name and data.
        /// </summary>
        public List<KeyValuePair<string, Dictionary<string, string>>> Events { get; } = new List<KeyValuePair<string, Dictionary<string, string>>>();

        public VendorServer(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8610;
            new VendorServer(port).Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                NameValueCollection fields = HttpUtility.ParseQueryString(body);
                JObject answer;
                lock (this)
                {
                    answer = fields["event"] != null ? RecordEvent(fields)
                        : fields["userdata"] != null ? Create(fields) : OptIn(fields);
                }

                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Makes an account for a new well-formed e-mail, whose id is that e-mail; a blob without
        /// an e-mail makes a starter account with a new id.
        /// </summary>
        private JObject Create(NameValueCollection fields)
        {
            CreateRequests++;
            string blob = Encoding.UTF8.GetString(Convert.FromBase64String(fields["userdata"]));
            string email = Regex.Match(blob, @"(?m)^email=(.*?)\r?$").Groups[1].Value.Trim();
            string name = Regex.Match(blob, @"(?m)^name=(.*?)\r?$").Groups[1].Value.Trim();
            var answer = new JObject
            {
                ["fullnameitem"] = name,
                ["textbox"] = new JObject { ["emailstatus"] = "valid", ["fullnamestatus"] = name.Length == 0 ? "empty" : "valid" }
            };

            if (email.Length == 0)
            {
                string id = "starter-" + Guid.NewGuid().ToString("N");
                Accounts.Add(id);
                answer["result"] = "starter";
                answer["textbox"]["emailstatus"] = "empty";
                answer["createlidaccount"] = new JObject { ["status"] = "auto-enabled", ["id"] = id };
            }
            else if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                answer["result"] = "invalidemail";
                answer["textbox"]["emailstatus"] = "invalid";
            }
            else if (!Accounts.Add(email))
            {
                answer["result"] = "already exists";
            }
            else
            {
                answer["result"] = "success";
                answer["createlidaccount"] = new JObject { ["status"] = "enabled", ["id"] = email };
            }

            Console.WriteLine("create: e-mail '" + email + "', name '" + name + "', model '" + fields["model"] + "', serial '"
                + fields["serial"] + "' -> " + answer["result"] + " " + answer.SelectToken("createlidaccount.id"));
            return answer;
        }

        /// <summary>
        /// Records the opt-in; the status follows the consent.
        /// </summary>
        private JObject OptIn(NameValueCollection fields)
        {
            string email = fields["email"];
            string consent = fields["consent"];
            OptIns.Add(new KeyValuePair<string, string>(email, consent));
            string status = string.Equals(consent, "true", StringComparison.OrdinalIgnoreCase) ? "enabled" : "disabled";
            Console.WriteLine("marketing opt-in: e-mail '" + email + "', consent '" + consent + "' -> " + status);
            return new JObject { ["email"] = email, ["status"] = status };
        }

        private JObject RecordEvent(NameValueCollection fields)
        {
            Dictionary<string, string> data = fields.AllKeys.Where(key => !EventFields.Contains(key)).ToDictionary(key => key, key => fields[key]);
            Events.Add(new KeyValuePair<string, Dictionary<string, string>>(fields["event"], data));
            Console.WriteLine("metric: " + fields["event"] + " " + string.Join(", ", data.Select(item => item.Key + "=" + item.Value)));
            return new JObject { ["result"] = "ok" };
        }
    }
}
