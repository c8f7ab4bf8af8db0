// Stand-in for the engine's web requests: file:// URIs and plain paths are read at once; audio is decoded into an AudioClip.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking;

public partial class UnityWebRequest : IDisposable
{
    public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

    public UnityWebRequest(string url, string method = "GET") { this.url = url; this.method = method; }
    public string url { get; set; }
    public string method { get; set; }
    public DownloadHandler downloadHandler { get; set; }
    public Result result { get; private set; }
    public string error { get; private set; }
    public bool isDone { get; private set; }

    public UnityWebRequestAsyncOperation SendWebRequest()
    {
        // The request completes inside this call, so the returned operation is already done; in
        // Unity the request runs over later frames.
        if (!isDone) Perform();
        var op = new UnityWebRequestAsyncOperation { webRequest = this };
        op.Finish();
        return op;
    }

    void Perform()
    {
        isDone = true;
        byte[] bytes;
        try
        {
            // Only local files are read in this stub: an absolute http or https URL gives no path
            // and fails with ConnectionError, whereas Unity fetches it over the network.
            string path = Uri.TryCreate(url, UriKind.Absolute, out var u) ? u.IsFile ? u.LocalPath : null : url;
            bytes = File.ReadAllBytes(path ?? throw new IOException());
        }
        catch (Exception) { Fail(Result.ConnectionError, "Cannot connect to destination host"); return; }
        try { downloadHandler?.Receive(bytes, url); result = Result.Success; }
        catch (Exception e) { Fail(Result.DataProcessingError, e.Message); }
    }
    void Fail(Result r, string message) { result = r; error = message; }

    public void Abort() { if (!isDone) { isDone = true; Fail(Result.ConnectionError, "Request aborted"); } }
    public void Dispose() => downloadHandler = null;
}

public partial class UnityWebRequestAsyncOperation : AsyncOperation
{
    public UnityWebRequest webRequest { get; internal set; }
}

public partial class DownloadHandler
{
    public byte[] data { get; private set; }
    public string text => data == null ? null : Encoding.UTF8.GetString(data);
    internal virtual void Receive(byte[] bytes, string url) => data = bytes;
}

public partial class DownloadHandlerAudioClip : DownloadHandler
{
    readonly AudioType type;
    public DownloadHandlerAudioClip(string url, AudioType audioType) { type = audioType; }
    public AudioClip audioClip { get; private set; }
    public bool streamAudio { get; set; }
    public bool compressed { get; set; }

    internal override void Receive(byte[] bytes, string url)
    {
        base.Receive(bytes, url);
        audioClip = AudioDecoding.Decode(bytes, type, Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(url)));
        audioClip.loadType = streamAudio ? AudioClipLoadType.Streaming : compressed ? AudioClipLoadType.CompressedInMemory : AudioClipLoadType.DecompressOnLoad;
    }
    public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
}

public static partial class UnityWebRequestMultimedia
{
    public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new(uri) { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
}
