// Stand-in for PELVIREX.ServerManager, the maker's HTTP helper: forms, downloads and file synchronization over HttpClient.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using UnityEngine;

namespace PELVIREX
{
    public static class ServerManager
    {
        private static HttpClient client = new HttpClient();
        private static Dictionary<string, string> filesAside = new Dictionary<string, string>();

        public static void SendForm(WWWForm form, string url, bool unused, BoolObjectMethod answer)
        {
            byte[] body = Request(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form.fields) });
            answer(body != null, body == null ? null : Encoding.UTF8.GetString(body));
        }

        public static void GetBytesFromServer(string url, BoolBytesMethod answer, FloatMethod progress)
        {
            byte[] body = Request(new HttpRequestMessage(HttpMethod.Get, url));
            if (body != null && progress != null)
                progress(1);
            answer(body != null, body);
        }

        public static void Synchronize(IEnumerable<string> files, BoolMethod finished, string url, string localPath, bool unused, ProgressMethod progress, bool inPlace, object unusedToo, string extension)
        {
            List<string> missing = files.Where(file => !File.Exists(Path.Combine(localPath, file))).ToList();
            int count = 0;
            foreach (string file in missing)
            {
                byte[] body = Request(new HttpRequestMessage(HttpMethod.Get, url + file + extension));
                if (body == null)
                    continue;
                string target = Path.Combine(localPath, file);
                string saved = inPlace ? target : Path.Combine(localPath + "~", file);
                Directory.CreateDirectory(Path.GetDirectoryName(saved));
                File.WriteAllBytes(saved, body);
                if (!inPlace)
                    filesAside[saved] = target;
                count++;
                if (progress != null)
                    progress((float)count / missing.Count, count, missing.Count);
            }
            finished(count == missing.Count);
        }

        public static void FlushFiles()
        {
            foreach (KeyValuePair<string, string> file in filesAside)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.Value));
                File.Move(file.Key, file.Value, true);
            }
            filesAside.Clear();
        }

        private static byte[] Request(HttpRequestMessage request)
        {
            try
            {
                HttpResponseMessage response = client.Send(request);
                if (!response.IsSuccessStatusCode)
                    return null;
                MemoryStream body = new MemoryStream();
                response.Content.ReadAsStream().CopyTo(body);
                return body.ToArray();
            }
            catch (HttpRequestException e)
            {
                Debug.Log(e.Message);
                return null;
            }
        }
    }
}
