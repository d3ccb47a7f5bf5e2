// Stands in for the Dalriria server: DalririaServer.exe PORT DATA_FOLDER serves the API that the
// program uses on localhost, keeps uploads under DATA_FOLDER and signs in the accounts listed in
// DATA_FOLDER/accounts.txt, one "email password FirstName LastName" a line. An update is offered
// when DATA_FOLDER/update holds version.txt and update.zip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace DalririaServer
{
    class Program
    {
        private static readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private static string _baseUrl;
        private static string _dataFolder;

        static void Main(string[] args)
        {
            _baseUrl = "http://localhost:" + args[0] + "/";
            _dataFolder = args[1];
            var listener = new HttpListener();
            listener.Prefixes.Add(_baseUrl);
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string id = path.Substring(path.LastIndexOf('/') + 1);
            bool post = request.HttpMethod == "POST";
            string updateZip = Path.Combine(_dataFolder, "update", "update.zip");
            string updateVersion = Path.Combine(_dataFolder, "update", "version.txt");
            if (path == "/ping")
            {
            }
            else if (path == "/login" && post)
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                string[] account = File.ReadAllLines(Path.Combine(_dataFolder, "accounts.txt")).Select(line => line.Split(' ')).FirstOrDefault(fields => fields.Length == 4 && fields[0] == form["email"] && fields[1] == form["password"]);
                if (account == null)
                {
                    response.StatusCode = 401;
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                lock (_tokens)
                {
                    _tokens[token] = account[0];
                }
                WriteJson(response, new { Token = token, FirstName = account[2], LastName = account[3] });
            }
            else if (path == "/upload" && post)
            {
                lock (_tokens)
                {
                    if (!_tokens.ContainsKey(request.Headers["Authorization"] ?? ""))
                    {
                        response.StatusCode = 401;
                        return;
                    }
                }
                string newId = Guid.NewGuid().ToString("N");
                string url = request.QueryString["url"];
                string folder = Path.Combine(_dataFolder, url != null ? "links" : Path.GetFileName(request.QueryString["folder"]));
                Directory.CreateDirectory(folder);
                if (url != null)
                {
                    File.WriteAllText(Path.Combine(folder, newId + ".url"), url);
                }
                else
                {
                    using (var file = File.Create(Path.Combine(folder, newId + "-" + Path.GetFileName(request.QueryString["name"]))))
                    {
                        request.InputStream.CopyTo(file);
                    }
                }
                WriteJson(response, new { Link = _baseUrl + "f/" + newId, ShortLink = _baseUrl + "s/" + newId });
            }
            else if (path.StartsWith("/f/") && id.Length > 0)
            {
                string file = Directory.GetFiles(_dataFolder, id + "*", SearchOption.AllDirectories).FirstOrDefault();
                if (file == null)
                {
                    response.StatusCode = 404;
                }
                else if (Path.GetFileName(file) == id + ".url")
                {
                    response.Redirect(File.ReadAllText(file));
                }
                else
                {
                    WriteFile(response, file);
                }
            }
            else if (path.StartsWith("/s/"))
            {
                response.Redirect(_baseUrl + "f/" + id);
            }
            else if (path == "/update" && File.Exists(updateZip) && File.Exists(updateVersion))
            {
                WriteJson(response, new { Version = File.ReadAllText(updateVersion).Trim(), Url = _baseUrl + "update/update.zip" });
            }
            else if (path == "/update/update.zip" && File.Exists(updateZip))
            {
                WriteFile(response, updateZip);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            response.ContentType = "application/json";
            var writer = new StreamWriter(response.OutputStream);
            writer.Write(JsonConvert.SerializeObject(value));
            writer.Flush();
        }

        private static void WriteFile(HttpListenerResponse response, string file)
        {
            using (var input = File.OpenRead(file))
            {
                response.ContentLength64 = input.Length;
                input.CopyTo(response.OutputStream);
            }
        }
    }
}
