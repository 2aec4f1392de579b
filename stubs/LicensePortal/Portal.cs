/*
 * Stand-in for the licence, trial, update and ad portal that LLib's LICENSE calls. An HttpListener
 * on 127.0.0.1: "LicensePortal.exe <port> <updates folder>", or new Portal(port, folder) in-process.
 * Licence check and reset, trial check and trial settings always refuse (error 1 and a message).
 * get_update?edition=N answers the version and files of <folder>/N/ (version.txt and the files
 * beside it), served under /update_manager/uploads/. The config call answers a banner it serves
 * and a url.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace LicensePortal
{
    public class Portal : IDisposable
    {
        public static readonly Dictionary<string, string> Refusals = new Dictionary<string, string>
        {
            { "/license/api/check_license", "ライセンスキーが無効です" },
            { "/license/api/reset_license", "ライセンスキーをリセットできません" },
            { "/analytics/api/check_trial", "試用期間は終了しました" },
            { "/trial_settings", "試用設定を取得できません" },
        };

        const string Uploads = "/update_manager/uploads/";

        // A 1x1 PNG.
        static readonly byte[] Banner = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        readonly HttpListener listener = new HttpListener();
        readonly string folder;

        public string Address { get; }

        public Portal(int port, string folder)
        {
            this.folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            Address = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Address);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: LicensePortal.exe <port> <updates folder>");
                Environment.Exit(2);
                return;
            }
            using (var portal = new Portal(port, args[1]))
            {
                Console.WriteLine($"Licence portal stand-in at {portal.Address}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var response = context.Response;
            if (Refusals.TryGetValue(path, out var message))
            {
                Json(response, new JObject { { "error", 1 }, { "message", message } });
            }
            else if (path == "/update_manager/api/get_update")
            {
                Json(response, Update(context.Request.QueryString["edition"]));
            }
            else if (path == "/analytics/api/update")
            {
                Json(response, new JObject { { "error", 0 }, { "banner", Address + "banner.png" }, { "url", Address } });
            }
            else if (path == "/banner.png")
            {
                Send(response, "image/png", Banner);
            }
            else if (path == "/")
            {
                Send(response, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Licence portal stand-in"));
            }
            else if (path.StartsWith(Uploads) && File.Exists(UploadPath(path)))
            {
                Send(response, "application/octet-stream", File.ReadAllBytes(UploadPath(path)));
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        JObject Update(string edition)
        {
            var dir = int.TryParse(edition, out var n) ? Path.Combine(folder, n.ToString()) : null;
            var versionFile = dir == null ? null : Path.Combine(dir, "version.txt");
            if (versionFile == null || !File.Exists(versionFile))
                return new JObject { { "error", 1 }, { "message", "このエディションの更新はありません" } };
            var files = new JArray();
            foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (file == versionFile)
                    continue;
                var inside = file.Substring(dir.Length + 1).Replace('\\', '/');
                var name = n + "/" + string.Join("/", inside.Split('/').Select(Uri.EscapeDataString));
                files.Add(new JObject { { "file_name", name }, { "dest_folder", inside } });
            }
            return new JObject { { "version", File.ReadAllText(versionFile).Trim() }, { "files", files } };
        }

        // The file under the updates folder; null when the path leads outside it.
        string UploadPath(string urlPath)
        {
            var full = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(urlPath.Substring(Uploads.Length))));
            return full.StartsWith(folder + Path.DirectorySeparatorChar) ? full : null;
        }

        static void Json(HttpListenerResponse response, JObject body)
        {
            Send(response, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToString()));
        }

        static void Send(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
