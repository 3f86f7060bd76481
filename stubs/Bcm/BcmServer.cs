// Stand-in for the outside client-management server's REST API ("api/1/...", Basic
// authentication, JSON). The real server commands other machines and can't be had here: this is
// an HttpListener on 127.0.0.1 answering the endpoints the library calls from BcmState.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TrackIt.Stubs.Bcm
{
    /// <summary>
    /// The client-management stand-in. Every answer with status 200 is a JSON object; an error is
    /// the fault envelope <c>{"fault":{"code":N,"uri":"..."}}</c> with status 200, whose text
    /// <c>GET i18n/error/{N}</c> answers. Wrong credentials get 401 and an unknown path 404.
    /// </summary>
    public partial class BcmServer : IDisposable
    {
        private const string ApiPrefix = "/api/1/";

        private HttpListener listener;

        private Thread loop;

        /// <summary>
        /// Initializes a new instance of the <see cref="BcmServer"/> class with one administrator
        /// operator.
        /// </summary>
        /// <param name="adminLogin">The administrator's login.</param>
        /// <param name="adminPassword">The administrator's password.</param>
        public BcmServer(string adminLogin, string adminPassword)
        {
            this.State = new BcmState();
            this.Admin = this.State.AddOperator(adminLogin, adminPassword, true);
        }

        /// <summary>
        /// Gets the state the server answers from.
        /// </summary>
        public BcmState State { get; }

        /// <summary>
        /// Gets the administrator operator given to the constructor.
        /// </summary>
        public BcmOperator Admin { get; }

        /// <summary>
        /// Gets the port the server listens on (0 before Start).
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Gets the host the server listens on.
        /// </summary>
        public string Host
        {
            get { return "127.0.0.1"; }
        }

        /// <summary>
        /// Gets the base address of the API, such as "http://127.0.0.1:50123/api/1/".
        /// </summary>
        public string Url
        {
            get { return string.Format("http://{0}:{1}{2}", this.Host, this.Port, ApiPrefix); }
        }

        /// <summary>
        /// Gets the requests received, in order.
        /// </summary>
        public List<BcmRequest> Requests { get; } = new List<BcmRequest>();

        /// <summary>
        /// Starts listening on 127.0.0.1.
        /// </summary>
        /// <param name="port">The port, or 0 for a free one.</param>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.Port = port;
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(string.Format("http://{0}:{1}/", this.Host, port));
            this.listener.Start();
            this.loop = new Thread(this.Serve) { IsBackground = true, Name = "BcmServer" };
            this.loop.Start();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            if (this.listener != null)
            {
                this.listener.Close();
                this.listener = null;
                this.loop.Join(5000);
            }
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }

        private void Serve()
        {
            var current = this.listener;
            while (current != null && current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    // Closing the listener ends GetContext with an exception.
                    return;
                }
                try
                {
                    this.Answer(context);
                }
                catch (Exception ex)
                {
                    try
                    {
                        this.Write(context.Response, 500, new JObject { ["message"] = ex.Message });
                    }
                    catch (Exception)
                    {
                        // The client went away.
                    }
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string rawUrl = request.RawUrl;
            int queryStart = rawUrl.IndexOf('?');
            string path = queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart);
            string query = queryStart < 0 ? string.Empty : rawUrl.Substring(queryStart + 1);

            var call = new BcmRequest
            {
                Method = request.HttpMethod,
                Path = path.StartsWith(ApiPrefix, StringComparison.Ordinal) ? path.Substring(ApiPrefix.Length) : path,
                RawQuery = query,
                Query = ParseQuery(query),
                Body = body,
                SessionId = FirstHeaderValue(request.Headers["Session-Id"])
            };

            lock (this.State)
            {
                this.Requests.Add(call);
                call.Operator = this.Authenticate(request.Headers["Authorization"]);
                if (call.Operator == null)
                {
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"api\"");
                    this.Write(context.Response, 401, new JObject { ["message"] = "Unauthorized" });
                    return;
                }
                if (!path.StartsWith(ApiPrefix, StringComparison.Ordinal))
                {
                    this.Write(context.Response, 404, new JObject { ["message"] = "Not found" });
                    return;
                }

                JToken answer;
                int status = 200;
                try
                {
                    answer = this.Dispatch(call);
                }
                catch (BcmFaultException fault)
                {
                    answer = new JObject { ["fault"] = new JObject { ["code"] = fault.Code, ["uri"] = path } };
                }
                catch (BcmMissingException)
                {
                    status = 404;
                    answer = new JObject { ["message"] = "Not found" };
                }
                this.Write(context.Response, status, answer);
            }
        }

        private BcmOperator Authenticate(string header)
        {
            if (string.IsNullOrEmpty(header) || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string pair;
            try
            {
                pair = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            int colon = pair.IndexOf(':');
            if (colon < 0)
            {
                return null;
            }
            string login = pair.Substring(0, colon);
            string password = pair.Substring(colon + 1);
            return this.State.Operators.FirstOrDefault(o =>
                string.Equals(o.Login, login, StringComparison.OrdinalIgnoreCase) && o.Password == password);
        }

        private void Write(HttpListenerResponse response, int status, JToken answer)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        private static string FirstHeaderValue(string value)
        {
            // A header added twice on the client comes as "a, b"; the first value counts.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return value.Split(',')[0].Trim();
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                string key = equals < 0 ? part : part.Substring(0, equals);
                string value = equals < 0 ? string.Empty : part.Substring(equals + 1);
                values[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return values;
        }

        /// <summary>
        /// Writes a date the way the API does: UTC text "yyyy-MM-dd HH:mm:ss"; "never" is the
        /// epoch, "1970-01-01 00:00:00".
        /// </summary>
        internal static string FormatDate(DateTime value)
        {
            if (value == DateTime.MinValue)
            {
                value = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }
            return value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// One request received by the stand-in.
    /// </summary>
    public class BcmRequest
    {
        /// <summary>Gets or sets the HTTP method.</summary>
        public string Method { get; set; }

        /// <summary>Gets or sets the path after "api/1/", such as "device/17".</summary>
        public string Path { get; set; }

        /// <summary>Gets or sets the query as sent, without "?".</summary>
        public string RawQuery { get; set; }

        /// <summary>Gets or sets the decoded query values.</summary>
        public Dictionary<string, string> Query { get; set; }

        /// <summary>Gets or sets the body text.</summary>
        public string Body { get; set; }

        /// <summary>Gets or sets the Session-Id header.</summary>
        public string SessionId { get; set; }

        /// <summary>Gets or sets the authenticated operator.</summary>
        public BcmOperator Operator { get; set; }

        /// <summary>
        /// Gets the body as JSON, or null when it is empty.
        /// </summary>
        public JToken Json
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Body))
                {
                    return null;
                }
                try
                {
                    return JToken.Parse(this.Body);
                }
                catch (JsonReaderException)
                {
                    throw new BcmFaultException(BcmErrors.InvalidRequest);
                }
            }
        }

        /// <summary>
        /// Gets the body as a JSON object; any other body is an invalid request.
        /// </summary>
        public JObject JsonObject
        {
            get
            {
                var json = this.Json as JObject;
                if (json == null)
                {
                    throw new BcmFaultException(BcmErrors.InvalidRequest);
                }
                return json;
            }
        }

        /// <summary>
        /// Gets a query value as a whole number, or the default.
        /// </summary>
        public int QueryInt(string name, int defaultValue)
        {
            return this.Query.TryGetValue(name, out var text) && int.TryParse(text, out var value) ? value : defaultValue;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Method + " " + this.Path + (string.IsNullOrEmpty(this.RawQuery) ? string.Empty : "?" + this.RawQuery);
        }
    }

    /// <summary>
    /// Ends a request with the fault envelope carrying a code.
    /// </summary>
    public class BcmFaultException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BcmFaultException"/> class.
        /// </summary>
        public BcmFaultException(int code) : base("Fault " + code)
        {
            this.Code = code;
        }

        /// <summary>Gets the code.</summary>
        public int Code { get; }
    }

    /// <summary>
    /// Ends a request with status 404.
    /// </summary>
    public class BcmMissingException : Exception
    {
    }
}
