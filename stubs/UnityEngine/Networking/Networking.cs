// Stand-in for UnityEngine.Networking: UnityWebRequest reads local file:// paths when sent (textures and audio clips
// become blank assets named after the file); there is no network, so other URLs fail with a connection error.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError }
        public const string kHttpVerbGET = "GET";
        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        /// <summary>
        /// Does nothing; Unity's Dispose releases the native request and, by default, also disposes
        /// its download handler.
        /// </summary>
        public void Dispose() { }

        /// <summary>Local path of a file:// URL ("file:///C:/a", "file:////home/a", "file:///home/a"), or null.</summary>
        internal static string LocalPath(string url)
        {
            if (url == null || !url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return null;
            string p = Uri.UnescapeDataString(url.Substring(5)).TrimStart('/');
            return p.Length > 1 && p[1] == ':' ? p : "/" + p;
        }

        /// <summary>Reads the file at once; the returned operation is already done.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = LocalPath(url);
            if (path == null) Fail(Result.ConnectionError, "Cannot connect to destination host");
            else if (!File.Exists(path)) Fail(Result.ConnectionError, "Cannot connect to destination host: file not found " + path);
            else
            {
                byte[] bytes = File.ReadAllBytes(path);
                responseCode = 200;
                result = Result.Success;
                downloadHandler?.Receive(bytes, Path.GetFileNameWithoutExtension(path));
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        void Fail(Result r, string message) { result = r; error = message; responseCode = 0; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        internal string fileName;
        public bool isDone { get; private set; }
        public byte[] data => m_Data;
        internal virtual void Receive(byte[] bytes, string name) { m_Data = bytes; fileName = name; isDone = true; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public DownloadHandlerTexture() { }
        /// <summary>A blank texture named after the file, sized from the image header when it has one.</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && data != null)
                {
                    m_Texture = new Texture2D(2, 2) { name = fileName };
                    m_Texture.LoadImage(data);
                }
                return m_Texture;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip m_Clip;
        /// <summary>
        /// Both arguments are ignored, so audioType selects no decoder and the clip's shape comes
        /// only from a WAV header, whereas Unity decodes the downloaded data in the given format.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { }
        /// <summary>A blank clip named after the file; a WAV header gives its length.</summary>
        public AudioClip audioClip
        {
            get
            {
                if (m_Clip == null && data != null) m_Clip = Wav(data, fileName) ?? AudioClip.Create(fileName, 0, 2, 44100, false);
                return m_Clip;
            }
        }
        /// <summary>
        /// Reads only the header fields and the data chunk size, and no samples from the file are
        /// put into the clip, whereas Unity loads the actual audio.
        /// </summary>
        static AudioClip Wav(byte[] d, string name)
        {
            if (d.Length < 44 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE") return null;
            int channels = BitConverter.ToInt16(d, 22), rate = BitConverter.ToInt32(d, 24), bits = BitConverter.ToInt16(d, 34);
            for (int i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4))
                if (Encoding.ASCII.GetString(d, i, 4) == "data" && channels > 0 && bits > 0)
                    return AudioClip.Create(name, BitConverter.ToInt32(d, i + 4) / (channels * bits / 8), channels, rate, false);
            return null;
        }
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}
