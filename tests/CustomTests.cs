/*
 * Checks that a user's own data outlives a restart. Each test starts the program through Host on a
 * new temporary folder and changes pictograms, views or packages through Data's static members. It
 * then either starts again on the same folder or exports and imports a package, and reads Data
 * back. The assertions after a second Host.Start on the same folder test what that reload brought
 * back from the folder and PlayerPrefs.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

public class CustomTests
{
    /// <summary>
    /// Pictogram 1 starts with children 3 and 4, as the catalog test in StartTests shows, so adding
    /// one under it and removing 4 should leave {3, added} after the restart. Clearing the custom
    /// files and restarting is then expected to drop the added pictogram and bring 4 back, so
    /// removing a server pictogram also counts as custom data.
    /// </summary>
    [Fact]
    public void OwnPictogramsAreKeptAcrossStarts()
    {
        string folder = Host.NewFolder();
        Host.Start(folder);
        int added = Data.AddPictogram(1);
        Data.pictograms[added].SetName("Zupa");
        Data.RemovePictogram(4);
        Data.Save();
        // Gives the saving 1.5 seconds to reach the folder before the restart reads it, and the
        // test relies on that being enough.
        Thread.Sleep(1500);

        Host.Start(folder);
        Assert.True(Data.IsCustom(added));
        Assert.Equal(new[] { 3, added }, Data.pictograms[1].Children);
        Assert.Equal("Zupa", Data.GetPictogramName(added));
        Assert.False(Data.pictograms.ContainsKey(4));

        Data.self.ClearCustomFiles();
        Host.Start(folder);
        Assert.False(Data.pictograms.ContainsKey(added));
        Assert.True(Data.pictograms.ContainsKey(4));
    }

    /// <summary>
    /// Of three views, the second is moved to the new category Szkoła, the first view's category
    /// Dom is removed and the third view is deleted. After the restart two views should remain in
    /// creation order, with the first in the default category Widoki. Of the first view's two
    /// references only key 0 should survive, since key 1 pointed to the own pictogram that was
    /// removed.
    /// </summary>
    [Fact]
    public void ViewsAndCategoriesAreKeptAcrossStarts()
    {
        string folder = Host.NewFolder();
        Host.Start(folder);
        int own = Data.AddPictogram(0);
        DataReferenceTree morning = Data.AddView("Poranek", "Dom");
        morning.references.Add(0, new PictogramReference(2));
        morning.references.Add(1, new PictogramReference(own));
        Data.AddView("Wieczór");
        Data.AddView("Noc");
        // Taken before any removal, so ids keeps all three view ids in creation order.
        string[] ids = Data.GetViewsIDs().ToArray();
        Data.MoveViewToCategory(ids[1], "Szkoła");
        Data.RemoveViewCategory("Dom");
        Data.RemoveView(ids[2]);
        Data.SetView(ids[0]);
        Data.RemovePictogram(own);
        Data.Save();
        Thread.Sleep(1500);

        Host.Start(folder);
        Assert.Equal(ids.Take(2), Data.GetViewsIDs());
        Assert.Equal(new[] { "Widoki", "Szkoła" }, Data.GetViewsCategories());
        Assert.Equal(ids[0], Data.CurrentView);
        DataReferenceTree current = Data.GetCurrentView();
        Assert.Equal("Poranek", current.Name);
        Assert.Equal("Widoki", current.Category);
        Assert.Equal(new[] { 0 }, current.references.Keys);
        Assert.Equal("Szkoła", Data.GetView(ids[1]).Category);
    }

    /// <summary>
    /// Exports a command of three entries: two own pictograms sharing one recording, and server
    /// pictogram 2 with no recording. It then imports the command back. The own pictograms should
    /// return under new ids as custom copies with the same name and image bytes, under a parent
    /// named after the command. Pictogram 2 should keep its id, both entries should share one
    /// copied recording, and the temporary IMPORT folder should be gone.
    /// </summary>
    [Fact]
    public void CommandPackageBringsItsPictogramsImagesAndRecordings()
    {
        string folder = Host.NewFolder();
        Host.Start(folder);
        int withImage = Host.OwnPictogramWithImage(new byte[] { 1, 2, 3 });
        Data.pictograms[withImage].SetName("Zupa");
        int plain = Data.AddPictogram(0);
        string recording = Path.Combine(folder, "Audios", "hello.wav");
        Directory.CreateDirectory(Path.GetDirectoryName(recording));
        File.WriteAllText(recording, "voice");
        // JsonSerializer.Serialize quotes the recording path and escapes any backslashes, so the
        // hand-built JSON stays valid whatever the folder's path.
        CommandView command = new CommandView(new JSONObject("{\"name\":\"Obiad\",\"commands\":[{\"pictogramID\":" + withImage + ",\"audioPath\":" + JsonSerializer.Serialize(recording)
            + "},{\"pictogramID\":" + plain + ",\"audioPath\":" + JsonSerializer.Serialize(recording) + "},{\"pictogramID\":2,\"audioPath\":null}]}"));
        string package = Path.Combine(folder, "obiad.tim");
        object imported = null;

        // The assertions that follow rely on export and import having finished when each call
        // returns; the export's callback is not checked.
        Data.ExportCmdPackage(command, package, (object done) => { });
        Data.ImportCmdPackage(package, (object done) => imported = done);
        Assert.NotNull(imported);
        // The imported command is taken to be the last one View_Communicate holds.
        CommandView result = View_Communicate.Instance.commandViews.Last();
        Pictogram copy = Data.pictograms[result.commands[0].pictogramID];
        Assert.NotEqual(withImage, copy.id);
        Assert.True(copy.IsCustom());
        Assert.Equal("Zupa", copy.GetName());
        Assert.Equal("Obiad", Data.GetPictogramName(copy.Parents[0]));
        Assert.Equal(new byte[] { 1, 2, 3 }, Host.ImageOf(copy));
        Assert.Equal("voice", File.ReadAllText(result.commands[0].audioPath));
        Assert.NotEqual(plain, result.commands[1].pictogramID);
        Assert.Equal(result.commands[0].audioPath, result.commands[1].audioPath);
        Assert.Equal(2, result.commands[2].pictogramID);
        Assert.False(Directory.Exists(Path.Combine(folder, "IMPORT")));
    }

    /// <summary>
    /// The package is written to a separate new folder. The imported copy should be the second
    /// view, with the same name and category. Its own pictogram should be replaced by a new custom
    /// copy with the same image bytes, and server pictogram 2 should be left as it was.
    /// </summary>
    [Fact]
    public void ViewPackageComesBackAsANewView()
    {
        Host.Start(Host.NewFolder());
        int own = Host.OwnPictogramWithImage(new byte[] { 4, 5 });
        DataReferenceTree view = Data.AddView("Poranek", "Dom");
        view.references.Add(0, new PictogramReference(own));
        view.references.Add(1, new PictogramReference(2));
        string package = Path.Combine(Host.NewFolder(), "poranek.tim");

        Data.ExportDrtPackage(Data.GetViewsIDs()[0], package, (object done) => { });
        Data.ImportDrtPackage(package, (object done) => { });
        DataReferenceTree copy = Data.GetView(Data.GetViewsIDs()[1]);
        Assert.Equal("Poranek", copy.Name);
        Assert.Equal("Dom", copy.Category);
        Pictogram pictogram = copy.references[0].GetPictogram();
        Assert.NotEqual(own, pictogram.id);
        Assert.True(pictogram.IsCustom());
        Assert.Equal(new byte[] { 4, 5 }, Host.ImageOf(pictogram));
        Assert.Equal(2, copy.references[1].pictogramID);
    }

    /// <summary>
    /// The package is a plain text file, so it can't be unpacked. imported starts as a non-null
    /// value so that the null assertion shows the callback ran with null rather than never ran.
    /// </summary>
    [Fact]
    public void UnreadablePackageGivesNullAndLeavesNoImportFolder()
    {
        string folder = Host.NewFolder();
        Host.Start(folder);
        string package = Path.Combine(folder, "broken.tim");
        File.WriteAllText(package, "not a package");
        object imported = "nothing yet";

        Data.ImportCmdPackage(package, (object done) => imported = done);
        Assert.Null(imported);
        Assert.False(Directory.Exists(Path.Combine(folder, "IMPORT")));
    }
}
