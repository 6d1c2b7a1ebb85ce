/*
 * Tests the program's start against the Host server. Each test starts Program on a new folder,
 * sometimes after preparing files, PlayerPrefs or the server's data. It then checks the result
 * passed to the callback, the files in the folder and Data's static members. Where a start waits
 * on a dialog, the test calls the action the dialog stub kept, such as Information.ok,
 * FastInfo.onClick or PopUpYesNo.yes, in place of a user's press.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PELVIREX.UI.Dialogs;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>
    /// The prepared old.png is expected to be found afterwards as old, without its extension. The
    /// first start should load the server's 7 pictograms and store the data's hash both in
    /// PlayerPrefs and in AppStruct. It should also fetch images in the 500 size but not in the
    /// 1000 size.
    /// </summary>
    [Fact]
    public void FirstStartFetchesSavesLoadsAndDownloadsImages()
    {
        string folder = Host.NewFolder();
        Directory.CreateDirectory(Path.Combine(folder, "ServerImages"));
        File.WriteAllText(Path.Combine(folder, "ServerImages", "old.png"), "");

        Assert.True(Host.Start(folder));
        Assert.True(File.Exists(Path.Combine(folder, "ServerImages", "old")));
        Assert.Equal(7, Data.pictograms.Count);
        Assert.Contains(PlayerPrefs.GetString("hash"), File.ReadAllText(Path.Combine(folder, "AppStruct")));
        Assert.True(File.Exists(Path.Combine(folder, "ServerImages", "500", "apple")));
        Assert.False(Directory.Exists(Path.Combine(folder, "ServerImages", "1000")));
    }

    [Fact]
    public void FirstStartWithTheServerDownAsksAndItsOkTriesAgain()
    {
        bool? loaded = null;
        // Nothing listens on loopback port 1, so the fetch fails and the callback is expected not
        // to have run yet. Pointing serverURL at the real server and pressing OK should then
        // finish the start with success.
        Program.Start("http://127.0.0.1:1", Host.NewFolder(), (bool success) => loaded = success);
        Assert.Null(loaded);

        Data.self.serverURL = Host.url;
        Information.ok();
        Assert.True(loaded);
        Assert.Equal(7, Data.pictograms.Count);
    }

    [Fact]
    public void FirstStartWithAReplyThatIsNoJsonFails()
    {
        TcpListener notJson = new TcpListener(IPAddress.Loopback, 0);
        notJson.Start();
        string address = "http://127.0.0.1:" + ((IPEndPoint)notJson.LocalEndpoint).Port;
        // A one-shot server that reads the request's header lines up to the empty one. It answers
        // 200 with an 18-byte HTML body: 6 bytes for the opening tag, 5 for Error and 7 for the
        // closing tag.
        Task.Run(() =>
        {
            TcpClient client = notJson.AcceptTcpClient();
            // Stopped after the first connection, so no later request is served.
            notJson.Stop();
            StreamReader request = new StreamReader(client.GetStream());
            while (!string.IsNullOrEmpty(request.ReadLine()))
            {
            }
            client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: 18\r\n\r\n<html>Error</html>"));
        });

        Assert.False(Host.Start(Host.NewFolder(), address));
    }

    [Fact]
    public void LaterStartLoadsTheLocalDataAndChecksImages()
    {
        // The second start on the same folder should read the saved data and fetch the deleted
        // house image again. Pictogram 5 should end with suggestions 3 and 4, where 4 comes from
        // the PlayerPrefs entry set here.
        string folder = Host.NewFolder();
        Host.Start(folder);
        File.Delete(Path.Combine(folder, "ServerImages", "250", "house"));
        PlayerPrefs.SetString("suggestions", "{\"5\":{\"4\":2}}");

        Assert.True(Host.Start(folder));
        PicLanguage polish = Data.pLanguage[1];
        Assert.Equal("Jabłko", polish.Names[3]);
        Assert.Equal("House", Data.pLanguage[2].Names[2]);
        Assert.Equal(new[] { "Mieszkanie" }, polish.Synonyms[2]);
        Assert.Equal("jesz", polish.Verbs[5].Conjugations[1]);
        Assert.Equal("duża", polish.Adjectives[6].Values[1]);
        Assert.Equal(2, polish.Nouns[3].pictogramIndex);
        Assert.Equal(new[] { 3, 4 }, Data.pictograms[5].Suggestions.Keys.OrderBy(id => id));
        Assert.Equal("apple", Data.pictograms[1].GetImage());
        Assert.True(File.Exists(Path.Combine(folder, "ServerImages", "250", "house")));
    }

    [Fact]
    public void NewDataIsSavedDownloadedAsideAndFlushedOnClick()
    {
        string folder = Host.NewFolder();
        Host.Start(folder);
        // The shared server data is edited so that the second start sees new data naming
        // giant.png; the finally block puts the original back for the other tests.
        string original = File.ReadAllText(Host.dataFile);
        File.WriteAllText(Host.dataFile, original.Replace("large.png", "giant.png"));
        try
        {
            Host.Start(folder);
            string image = Path.Combine(folder, "ServerImages", "250", "giant");
            Assert.Contains("giant.png", File.ReadAllText(Path.Combine(folder, "AppStruct")));
            Assert.False(File.Exists(image));

            FastInfo.onClick();
            // The flush may finish after onClick returns, so the test checks for the image up to
            // 50 times, 100 ms apart, about 5 seconds.
            for (int i = 0; i < 50 && !File.Exists(image); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(image));
        }
        finally
        {
            File.WriteAllText(Host.dataFile, original);
        }
    }

    [Fact]
    public void NewVersionDownloadsTheInstallerAndYesInstalls()
    {
        // With Application.version equal to the server's version, the start should download no
        // installer. After lowering the version to 1.0, CheckVersion should fetch
        // Installers/2.0.exe and show the new-version button. Once that file is deleted,
        // DownloadActualization followed by pressing yes should bring it back.
        string folder = Host.NewFolder();
        string installer = Path.Combine(folder, "Installers", Host.serverVersion + ".exe");
        Application.version = Host.serverVersion;
        Host.Start(folder);
        Assert.False(File.Exists(installer));

        Application.version = "1.0";
        Data.self.CheckVersion();
        Assert.Equal("TIM installer " + Host.serverVersion, File.ReadAllText(installer));
        Assert.True(View_LeftMenu.Instance.newVersionButton.activeSelf);

        File.Delete(installer);
        Data.self.DownloadActualization();
        PopUpYesNo.yes();
        Assert.True(File.Exists(installer));
    }

    [Fact]
    public void LanguageIsTheOneOfTheUserInterface()
    {
        // The pictogram languages are expected to load with language 2 first, while the current
        // language is 1, whose name for pictogram 2 is Dom.
        Host.Start(Host.NewFolder());
        Assert.Equal(2, Data.pLanguage.Keys.First());
        Assert.Equal(1, Data.CurrentLang);
        Assert.Equal("Dom", Data.GetPictogramName(2));
    }

    [Fact]
    public void CatalogLeavesHiddenPictogramsOut()
    {
        string folder = Host.NewFolder();
        Host.Start(folder);
        // The hidden list is set between two starts so that the second start reads it.
        // ChangeCatalog should then leave out the hidden 3 while ChangeCatalogWithVisibles keeps
        // it, and an id no pictogram has should give the text unknown pictogram.
        PlayerPrefs.SetString("hidden", "[3]");
        Host.Start(folder);

        Assert.Equal(new[] { 4 }, Data.ChangeCatalog(1).Select(pictogram => ((Pictogram)pictogram).id));
        Assert.Equal(new[] { 3, 4 }, Data.ChangeCatalogWithVisibles(1).Select(pictogram => ((Pictogram)pictogram).id));
        Assert.Equal("unknown pictogram", Data.GetPictogramName(99));
    }
}
