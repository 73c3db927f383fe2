// Stand-in for the LanleTro web service (the real service can't be had).
// A small console program: HttpListener on 127.0.0.1, port and data folder from its arguments:
//     LanleTroServer.exe <port> <data folder>
// It answers the routes of rensaRen.Web.ApiClient from the files of its data folder:
//     components.json, functions.json, news.json, emailsettings.json (sent as they are),
//     extgeneralfiles\ (the files shared by the components), userfiles\ (what users upload).
// The licence answer (user info) always refuses; the last-purchase answer says nothing was bought.
// Errors are answered with an ErrorModel body: {"Error":{"Message":"..."},"StatusCode":n}.
// It stops when its standard input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace LanleTroServer
{
    internal static class Program
    {
        private static string _dataFolder;

        private static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: LanleTroServer.exe <port> <data folder>");
                return 1;
            }

            _dataFolder = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }

                listener.Stop();
            }) { IsBackground = true }.Start();
            Console.WriteLine($"LanleTroServer listening on http://127.0.0.1:{port}/");

            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }

                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception exception)
                {
                    WriteError(context.Response, exception is ArgumentException ? 400 : 500, exception.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }

            return 0;
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var route = request.Url.AbsolutePath.Trim('/');
            var method = request.HttpMethod;
            var query = request.QueryString;

            if (method == "GET" && route == "api/components")
                WriteDataFile(response, "components.json");
            else if (method == "GET" && route == "api/functions")
                WriteDataFile(response, "functions.json");
            else if (method == "GET" && route == "api/news")
                WriteDataFile(response, "news.json");
            else if (method == "GET" && route == "api/emailsettings")
                WriteDataFile(response, "emailsettings.json");
            else if (method == "GET" && route == "api/serverdate")
                WriteJson(response, DateTime.Now);
            else if (method == "GET" && route == "api/purchases/last")
                WriteJson(response, DateTime.MinValue); // nothing was bought
            else if (method == "POST" && route == "api/userinfo")
                WriteError(response, 403, "The licence request was refused.");
            else if (method == "GET" && route == "api/extgeneralfiles")
                WriteJson(response, GetFileInfos(Path.Combine(_dataFolder, "extgeneralfiles")));
            else if (method == "GET" && route.StartsWith("api/extgeneralfiles/"))
                WriteFile(response, GetFilePath(new[] { "extgeneralfiles" }, Uri.UnescapeDataString(route.Substring("api/extgeneralfiles/".Length))));
            else if (method == "GET" && route == "api/userfiles")
                WriteJson(response, GetFileInfos(GetUserFolder(query["path"])));
            else if (method == "DELETE" && route == "api/userfiles")
                ClearUserFolder(response, GetUserFolder(query["path"]));
            else if (method == "GET" && route == "api/userfiles/file")
                WriteFile(response, GetFilePath(GetUserPathTree(query["path"]), query["name"]));
            else if (method == "PUT" && route == "api/userfiles/file")
                StoreUserFile(request, response, GetFilePath(GetUserPathTree(query["path"]), query["name"]), query["overwrite"] == "True");
            else
                WriteError(response, 404, $"No route {method} /{route}");
        }

        private static string[] GetUserPathTree(string path)
        {
            return new[] { "userfiles" }.Concat((path ?? string.Empty).Split('/')).ToArray();
        }

        private static string GetUserFolder(string path)
        {
            var pathTree = GetUserPathTree(path);
            CheckNames(pathTree);
            return Path.Combine(_dataFolder, Path.Combine(pathTree));
        }

        private static string GetFilePath(string[] pathTree, string fileName)
        {
            var names = pathTree.Concat(new[] { fileName }).ToArray();
            CheckNames(names);
            return Path.Combine(_dataFolder, Path.Combine(names));
        }

        /// <summary>
        /// Only plain folder and file names are accepted, so nothing is read or written outside the data folder
        /// </summary>
        private static void CheckNames(IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                if (string.IsNullOrWhiteSpace(name) || name == "." || name == ".." ||
                    name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(new[] { '/', '\\', ':' }) >= 0)
                    throw new ArgumentException($"Invalid name: '{name}'");
            }
        }

        private static List<object> GetFileInfos(string folder)
        {
            if (!Directory.Exists(folder))
                return new List<object>();
            return Directory.GetFiles(folder)
                .Select(file => (object)new
                {
                    FileName = Path.GetFileName(file),
                    Created = File.GetLastWriteTime(file),
                    Extension = Path.GetExtension(file),
                    NameWithoutExtension = Path.GetFileNameWithoutExtension(file)
                })
                .ToList();
        }

        private static void ClearUserFolder(HttpListenerResponse response, string folder)
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            response.StatusCode = 204;
        }

        private static void StoreUserFile(HttpListenerRequest request, HttpListenerResponse response, string file, bool overwrite)
        {
            if (File.Exists(file) && !overwrite)
            {
                WriteError(response, 409, $"The file {Path.GetFileName(file)} exists.");
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var fileStream = new FileStream(file, FileMode.Create))
                request.InputStream.CopyTo(fileStream);
            response.StatusCode = 204;
        }

        private static void WriteDataFile(HttpListenerResponse response, string fileName)
        {
            var file = Path.Combine(_dataFolder, fileName);
            if (!File.Exists(file))
            {
                WriteError(response, 404, $"No data: {fileName}");
                return;
            }

            WriteBytes(response, 200, "application/json", File.ReadAllBytes(file));
        }

        private static void WriteFile(HttpListenerResponse response, string file)
        {
            if (!File.Exists(file))
            {
                WriteError(response, 404, $"No file: {Path.GetFileName(file)}");
                return;
            }

            WriteBytes(response, 200, "application/octet-stream", File.ReadAllBytes(file));
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            WriteBytes(response, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        }

        private static void WriteError(HttpListenerResponse response, int statusCode, string message)
        {
            var errorModel = new { Error = new { Message = message }, StatusCode = statusCode };
            WriteBytes(response, statusCode, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(errorModel)));
        }

        private static void WriteBytes(HttpListenerResponse response, int statusCode, string contentType, byte[] bytes)
        {
            response.StatusCode = statusCode;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
