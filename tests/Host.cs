/*
 * Runs the test data server once and starts the program on it. The static constructor copies the
 * shipped data.json to a temporary file, then launches server.py under python3 on a free port with
 * that file and serverVersion. It also sends HttpClient's default traffic through the server and
 * waits for the port to accept connections. All tests share this one server, its data file and
 * Data's static state, which is why they run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The data server stand-in on a free loopback port (its downloads.example reached as the run's HTTP proxy),
// and starts of the program on it.
public static class Host
{
    public const string serverVersion = "2.0";
    public static string dataFile = Path.Combine(Directory.CreateTempSubdirectory("tim-server").FullName, "data.json");
    public static string url;

    static Host()
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "server", "data.json"), dataFile);
        // Port 0 lets the system choose a free port; the listener is stopped again so that the
        // server can bind that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        url = "http://127.0.0.1:" + port;
        Process server = Process.Start("python3", new string[] { Path.Combine(AppContext.BaseDirectory, "server", "server.py"), port.ToString(), dataFile, serverVersion });
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Kill();
        // bypassOnLocal is true, so requests to the loopback server itself go direct, and only
        // requests to other hosts are sent to it as a proxy.
        HttpClient.DefaultProxy = new WebProxy(url, true);
        // Tries to connect up to 100 times, 100 ms apart, about 10 seconds; if the server never
        // answers, the loop just ends.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Dispose();
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Gives null when the callback has not run by the time Program.Start returns, as when a failed
    /// first start waits on a dialog.
    /// </summary>
    public static bool? Start(string folder, string serverURL = null)
    {
        bool? loaded = null;
        Program.Start(serverURL ?? url, folder, (bool success) => loaded = success);
        return loaded;
    }

    public static string NewFolder()
    {
        return Directory.CreateTempSubdirectory("tim").FullName;
    }

    public static int OwnPictogramWithImage(byte[] image)
    {
        int id = Data.AddPictogram(0);
        Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        texture.LoadImage(image);
        ImageEditor.SetImage(Data.pictograms[id], texture, () => { }, null);
        return id;
    }

    /// <summary>
    /// Reads whichever file GetBestImagePath picks for the 1000 size; the size it reports back is
    /// not used.
    /// </summary>
    public static byte[] ImageOf(Pictogram pictogram)
    {
        ImageUtility.ImageSize size;
        return File.ReadAllBytes(ImageUtility.GetBestImagePath(pictogram.image, ImageUtility.ImageSize._1000, out size));
    }
}
