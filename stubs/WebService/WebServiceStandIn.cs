// Stand-in for the company's web service (see Program.cs): answers the calls that
// WebServiceConnector makes, from data kept in memory, and writes the reminder mail it would send
// to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace WebService
{
    public class WebServiceStandIn : IDisposable
    {
        private class Company
        {
            public string ApiKey;
            public JsonNode Details;
            public Dictionary<string, JsonNode> Equipment = new Dictionary<string, JsonNode>();
            public List<JsonNode> Feedback = new List<JsonNode>();
        }

        private HttpListener _listener = new HttpListener();
        private string _basePath;
        private Dictionary<string, Company> _companies = new Dictionary<string, Company>();
        private Task _listening;

        /// <summary>
        /// url is where it listens, such as http://localhost:5080/
        /// </summary>
        public WebServiceStandIn(string url)
        {
            url = url.EndsWith("/") ? url : url + "/";
            this._listener.Prefixes.Add(url);
            this._basePath = new Uri(url).AbsolutePath;
        }

        public void Start()
        {
            this._listener.Start();
            this._listening = Task.Run(this.Listen);
        }

        public void Dispose()
        {
            this._listener.Close();
            if (this._listening != null)
            {
                this._listening.Wait();
            }
        }

        /// <summary>
        /// Answers one request at a time until the listener is closed.
        /// </summary>
        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await this._listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed
                    return;
                }

                try
                {
                    string responseBody = null;
                    try
                    {
                        context.Response.StatusCode = this.Answer(context.Request, out responseBody);
                    }
                    catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException)
                    {
                        // A body that isn't the JSON expected
                        context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                    }
                    Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Response.StatusCode);

                    if (responseBody != null)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(responseBody);
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception ex)
                {
                    // Such as a request that the listener has answered itself; the next one is
                    // still served
                    Console.WriteLine("{0} {1} -> failed: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, ex.Message);
                    context.Response.Abort();
                }
            }
        }

        private int Answer(HttpListenerRequest request, out string responseBody)
        {
            responseBody = null;
            string[] path = request.Url.AbsolutePath.Substring(this._basePath.Length).Trim('/').Split('/');
            string method = request.HttpMethod;

            if (path[0] != "company")
            {
                return (int)HttpStatusCode.NotFound;
            }

            if (path.Length == 1 && method == "POST")
            {
                // Registration: the company is kept under its guid and gets a new API key
                JsonNode details = ReadBody(request);
                string guid = (string)details["CompanyGuid"];
                if (string.IsNullOrEmpty(guid))
                {
                    return (int)HttpStatusCode.BadRequest;
                }

                Company registered;
                if (!this._companies.TryGetValue(guid, out registered))
                {
                    registered = new Company();
                    this._companies[guid] = registered;
                }
                registered.Details = details;
                registered.ApiKey = Guid.NewGuid().ToString("N");

                responseBody = new JsonObject { ["ApiKey"] = registered.ApiKey }.ToJsonString();
                return (int)HttpStatusCode.OK;
            }

            Company company;
            if (path.Length < 2 || !this._companies.TryGetValue(path[1], out company))
            {
                return (int)HttpStatusCode.NotFound;
            }

            // The key comes as the Base64 of its UTF-8 bytes, with no scheme
            if (request.Headers["Authorization"] != Convert.ToBase64String(Encoding.UTF8.GetBytes(company.ApiKey)))
            {
                return (int)HttpStatusCode.Unauthorized;
            }

            string rest = string.Join("/", path, 2, path.Length - 2);
            string id = path.Length > 3 ? path[3] : null;

            if (method == "PUT" && rest == string.Empty)
            {
                company.Details = ReadBody(request);
            }
            else if (method == "POST" && rest == "feedback")
            {
                company.Feedback.Add(ReadBody(request));
            }
            else if (method == "POST" && rest == "equipment")
            {
                JsonNode item = ReadBody(request);
                id = (string)item["Id"];
                if (string.IsNullOrEmpty(id))
                {
                    return (int)HttpStatusCode.BadRequest;
                }
                if (company.Equipment.ContainsKey(id))
                {
                    return (int)HttpStatusCode.Conflict;
                }
                company.Equipment[id] = item;
            }
            else if (method == "PUT" && rest == "equipment/" + id)
            {
                if (!company.Equipment.ContainsKey(id))
                {
                    return (int)HttpStatusCode.NotFound;
                }
                company.Equipment[id] = ReadBody(request);
            }
            else if (method == "POST" && rest == "equipment/" + id + "/notify")
            {
                JsonNode item;
                if (!company.Equipment.TryGetValue(id, out item))
                {
                    return (int)HttpStatusCode.NotFound;
                }
                WriteReminderMail(item);
            }
            else
            {
                return (int)HttpStatusCode.NotFound;
            }

            return (int)HttpStatusCode.OK;
        }

        private static JsonNode ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JsonNode.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Writes the reminder mail that the service would send to the item's reminder addresses.
        /// </summary>
        private static void WriteReminderMail(JsonNode item)
        {
            var mail = new StringBuilder();
            mail.AppendLine("---- reminder mail (not sent) ----");
            for (int i = 1; i <= 2; i++)
            {
                string address = (string)item["EmailReminderAddress" + i];
                if (!string.IsNullOrEmpty(address))
                {
                    mail.AppendLine(string.Format("To: {0} <{1}>", (string)item["EmailReminderName" + i], address));
                }
            }
            mail.AppendLine(string.Format("Item: {0} {1} {2}, serial {3} ({4})", (string)item["Type"], (string)item["Make"], (string)item["Model"], (string)item["SerialNumber"], (string)item["Id"]));
            mail.AppendLine(string.Format("Certificate expires: {0}", (string)item["ExpiryDate"]));
            mail.AppendLine(string.Format("Notes: {0}", (string)item["ReminderNotes"]));
            Console.Write(mail.ToString());
        }
    }
}
