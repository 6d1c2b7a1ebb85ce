/*
 * Keeps the pictogram catalogue and per-language word tables in static dictionaries, fills them
 * from a JSON file cached on disk, and keeps that file and the downloaded images in step with a
 * server. Awake sets Data.self first, because every static entry point works through that
 * instance. AppStart then loads the cached JSON: if there is a cache, image synchronisation
 * starts; if not, the whole structure is requested from the server first. Server replies are
 * parsed through Async and routed by their Code field, while the instance flags record which phase
 * is running. The class also forwards view management to customData and packs or unpacks command
 * views and views, with their custom pictograms, images and recordings, into archives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;
using PELVIREX;
using PELVIREX.UI.Dialogs;
using System.IO;
using System;

public partial class Data : MonoBehaviour
{
    public static bool hideInvisible = false;

    /// <summary>
    /// Language id to that language's names, synonyms, verbs, adjectives and nouns. LoadJson clears
    /// and rebuilds it, adding an entry for every language id it meets, even one missing from the
    /// Languages list.
    /// </summary>
    public static Dictionary<int, PicLanguage> pLanguage = new Dictionary<int, PicLanguage>();
    /// <summary>
    /// Falls back to 1 when the selected id has no entry in pLanguage, e.g. before LoadJson has run
    /// or after a language list without that id.
    /// </summary>
    public static int CurrentLang
    {
        get
        {
            if (pLanguage.ContainsKey(currentLang))
                return currentLang;
            else
                return 1;
        }
    }

    /// <summary>
    /// Every known pictogram by id; LoadJson clears and refills it, and ConnectPictogram adds
    /// custom ones at run time.
    /// </summary>
    public static Dictionary<int, Pictogram> pictograms = new Dictionary<int, Pictogram>();

    /// <summary>
    /// Relative image paths (size folder plus file name) that Synchronize asks ServerManager to
    /// fetch; AddMedia fills it, and LoadJson or ReadMultimedia clear it first.
    /// </summary>
    public static HashSet<string> multimedia = new HashSet<string>();

    public string serverURL;
    public string apiPath;
    public string imagesPath;
    public string wwwURL = "www.data.example";
    public int rootID;

    public string checkVersionApi = "/api/get?method=CheckVersion";
    private string newVersionNumber = "";
    private string downloadLink = "";

    /// <summary>
    /// Only a file name until Awake; from then on it holds the full path under persistentDataPath.
    /// </summary>
    public string appStructPath = "AppStruct";

    private static int currentLang;
    /// <summary>
    /// Phase flags shared by the request, parse and synchronisation callbacks.
    /// actualizationInProgress blocks a second Actualization; newDataSynchronizing marks a download
    /// of new server data that is not yet loaded into the dictionaries; newDataWaiting says such
    /// data is on disk and needs a reload; inconsistentData records that the last synchronisation
    /// failed.
    /// </summary>
    private bool actualizationInProgress=false;
    private bool newDataSynchronizing=false;
    private bool newDataWaiting=false;
    private bool generatingJson=false;
    private bool forceLoadDataOnFirstAppStart = false;
    private bool inconsistentData = false;

    /// <summary>
    /// One-shot result callback: set by AppStart or Actualization and cleared by CallbackCall right
    /// after it runs.
    /// </summary>
    private BoolMethod Callback = null;

    /// <summary>
    /// Listeners run after local loading and whenever the app regains focus; AppStartContinue
    /// registers Actualization and CheckVersion here.
    /// </summary>
    private UnityEvent SynchEvent = new UnityEvent();
    public static Data self;

    public static CustomData customData;

    private void Awake()
    {
        Data.self = this;
        // Must come before the next line: the custom data file name is built from the bare
        // appStructPath, before that field becomes a full path.
        Data.customData = new CustomData("Custom" + appStructPath);
        appStructPath = Path.Combine(Application.persistentDataPath, appStructPath);
    }

    public static void AddSynchAction(UnityEngine.Events.UnityAction action)
    {
        Data.self.SynchEvent.AddListener(action);
    }

    public static void AppStart(BoolMethod Callback=null)
    {
        Data.self.Callback = Callback;

        // Only on the first start where the "rebuildedData" key is missing: every file directly in
        // the server image folder loses its extension, e.g. "12.png" becomes "12". The key is
        // written afterwards, so this runs once.
        if (!PlayerPrefs.HasKey("rebuildedData"))
        {
            DirectoryInfo di = new DirectoryInfo(ImageUtility.ServerImagesPath);
            FileInfo[] files = di.GetFiles("*", SearchOption.TopDirectoryOnly);
            foreach (FileInfo file in files)
            {
                File.Move(file.FullName, Path.Combine(file.DirectoryName,Path.GetFileNameWithoutExtension(file.Name)));
            }

            AppStartContinue();
            PlayerPrefs.SetInt("rebuildedData", 1);
        }
        else
            AppStartContinue();
    }
    private static void AppStartContinue()
    {
        // Listeners must be registered before loading starts, because the load callbacks invoke
        // SynchEvent. LangChange runs straight away too, but if the parse is still pending,
        // pLanguage may be empty and it only logs.
        PELVIREX.Lang.AddListener(Data.self.LangChange);
        AddSynchAction(() => { Actualization(); });
        AddSynchAction(Data.self.CheckVersion);

        self.LoadLocalData(self.LoadingLocalDataIsDone, self.LoadingLocalDataIsUndone);

        Data.self.LangChange();
    }

    /// <summary>
    /// Cached JSON was parsed and loaded. Synchronize sets actualizationInProgress, so the
    /// Actualization listener that SynchEvent then runs does nothing, and only CheckVersion sends a
    /// request.
    /// </summary>
    private void LoadingLocalDataIsDone()
    {
        afterLoad = true;
        Synchronize();
        SynchEvent.Invoke();
    }
    /// <summary>
    /// No cached structure. The stored hash is dropped so the server sends full data, and
    /// forceLoadDataOnFirstAppStart makes InterpretJsonFromServer load that reply straight into the
    /// dictionaries. The AppStart callback is passed on so it fires when the download ends.
    /// </summary>
    private void LoadingLocalDataIsUndone()
    {
        afterLoad = true;
        if (PlayerPrefs.HasKey("hash"))
            PlayerPrefs.DeleteKey("hash");

        forceLoadDataOnFirstAppStart = true;
        LoadBar.Run(Lang.Get("loading") + ": " + Lang.Get("gettingData", Lang.CaseType.lowercase));
        Actualization(Callback);
        SynchEvent.Invoke();
    }

    /// <summary>
    /// The pictogram language comes from the UI language table's "_DataLangID" entry. Without a
    /// numeric value there, the first key in pLanguage's enumeration order is used; with no
    /// languages at all, currentLang is left as it was.
    /// </summary>
    private void LangChange()
    {
        int id;
        if (int.TryParse(Lang.GetFromOldDictionary("_DataLangID"),out id))
        {
            currentLang = id;
        }
        else if(pLanguage.Count > 0)
        {
            currentLang = pLanguage.Keys.ToArray()[0];
        }
        else
        {
            Debug.LogError("No languages information about pictograms");
        }
    }

    /// <summary>
    /// Does nothing while another request or synchronisation is running, so a caller's callback is
    /// not stored in that case and is never called.
    /// </summary>
    public static void Actualization(BoolMethod Callback = null)
    {
        if (!Data.self.actualizationInProgress)
        {
            Data.self.Callback = Callback;
            Data.self.actualizationInProgress = true;
            SendRequestToServer();
        }
    }
    //Pobranie danych prosto z serwera
    private static void SendRequestToServer()
    {
        // The last stored hash is sent, or an empty string when none is stored; that empty hash is
        // what the first-start path relies on after deleting the key.
        string serverData = "";
        if (PlayerPrefs.HasKey("hash"))
        {
            serverData = PlayerPrefs.GetString("hash");
        }

        WWWForm form = new WWWForm();
        form.AddField("hash", serverData);
        form.AddField("version", "");
        form.AddField("userID", UserConfig.USER_ID);
        form.AddField("deviceID", SystemInfo.deviceUniqueIdentifier);

        PELVIREX.ServerManager.SendForm(form, Data.self.serverURL + Data.self.apiPath, false, Data.self.PrepareDataFromServer);
    }

    /// <summary>
    /// Schedules the scene reload on the instance, since ReloadDataCo is a coroutine.
    /// </summary>
    public static void ReloadData()
    {
        Data.self.StartCoroutine(Data.self.ReloadDataCo());
    }
    /// <summary>
    /// Checks once per frame and keeps LoadBar visible until synchronisation has finished and new
    /// data is waiting; then it flushes ServerManager's files and reloads the scene, which rebuilds
    /// everything from the saved structure.
    /// </summary>
    private IEnumerator ReloadDataCo()
    {
        while (true)
        {
            if (!newDataSynchronizing && newDataWaiting)
            {
                PELVIREX.ServerManager.FlushFiles();
                Config_TIM.ReloadScene();
                break;
            }
            else
            {
                if (!LoadBar.IsActive())
                {
                    LoadBar.Run(Lang.Get("processing"));
                }

                yield return null;
            }
        }
    }
    public void ClearCustomFiles()
    {
        customData.ClearCustoms();
    }

    //Ładowanie zapisanych danych z dysku
    private void LoadLocalData(VoidMethod Done, VoidMethod Undone)
    {
        // The JSON string and the Done delegate travel together in one object array; the async
        // step replaces element 0 with the parsed JSONObject, so CatchLocalJson receives both. An
        // empty or missing file takes the Undone path.
        string jstring = IO.ReadFromFile(appStructPath);
        if (!string.IsNullOrEmpty(jstring))
        {
            LoadBar.Run(Lang.Get("loading") + ": " + Lang.Get("data", Lang.CaseType.lowercase));
            generatingJson = true;
            Async.OperationToDo(new Async.MethodToDo((o) =>
            {
                object[] ret = o as object[];
                ret[0] = new JSONObject(ret[0].ToString());
                return ret;
            }), new object[] { jstring, Done }, new ObjectMethod(CatchLocalJson));
        }
        else if (Undone != null)
            Undone();
    }
    /// <summary>
    /// Loads the parsed JSON, then runs Done (which starts synchronisation), and only then reports
    /// success to the stored callback.
    /// </summary>
    private void CatchLocalJson(object o)
    {
        LoadBar.Stop();
        generatingJson = false;
        object[] par = o as object[];
        JSONObject json = par[0] as JSONObject;
        LoadJson(json);

        if (par[1] != null)
            ((VoidMethod)par[1])();

        CallbackCall(true);
    }
    /// <summary>
    /// Rebuilds pictograms, multimedia and pLanguage from a structure of the form
    /// Data.Data.{Pictograms, Languages, Names, Synonyms, Conjugations, Adjectives, Nouns,
    /// Suggestions}. After that it fills in parent images and applies the user's custom data on
    /// top. IDs arrive as strings and go through int.Parse, except the Languages ids, which are
    /// numbers.
    /// </summary>
    private void LoadJson(JSONObject json)
    {
        pictograms.Clear();
        multimedia.Clear();
        pLanguage.Clear();
        Queue al = new Queue();

        // customData is loaded before the standard tables are filled; the merge and ordering steps
        // at the end then combine the two.
        customData.Load();

        json = json["Data"]["Data"];

        JSONObject js;
        Pictogram pic;

        js = json["Pictograms"];//dodawanie piktogramow do slownikow oraz zbierania urli do obrazkow
        foreach (JSONObject j in js.list)
        {
            pic = new Pictogram(j);
            // Dictionary.Add throws on a duplicate pictogram id, which stops the whole load.
            pictograms.Add(pic.id, pic);
            // Only pictograms whose image adds new entries to multimedia are queued; they seed the
            // parent image propagation below.
            if (AddMedia(pic.image))
                al.Enqueue(pic.id);
        }

        js = json["Languages"];
        foreach (JSONObject j in js.list)
            if (!pLanguage.ContainsKey((int)j["id"].f))
                pLanguage.Add((int)j["id"].f, new PicLanguage());

        js = json["Names"];//dodawanie nazw do slownika
        int pctrgmID;
        int langID;
        foreach (JSONObject j in js.list)
        {
            // The sections after Languages create a missing language entry on demand, so names for
            // a language absent from Languages still load.
            pctrgmID = int.Parse(j["pictogramID"].str);
            langID = int.Parse(j["languageID"].str);
            if (!pLanguage.ContainsKey(langID))
                pLanguage.Add(langID, new PicLanguage());

            // Names.Add throws if the same pictogram gets two names in one language.
            pLanguage[langID].Names.Add(pctrgmID, j["name"].str);
        }

        js = json["Synonyms"];
        foreach (JSONObject j in js.list)
        {
            pctrgmID = int.Parse(j["pictogramID"].str);
            langID = int.Parse(j["languageID"].str);
            if (!pLanguage.ContainsKey(langID))
                pLanguage.Add(langID, new PicLanguage());

            if (!pLanguage[langID].Synonyms.ContainsKey(pctrgmID))
                pLanguage[langID].Synonyms.Add(pctrgmID, new List<string>());

            pLanguage[langID].Synonyms[pctrgmID].Add(j["name"].str);
        }
        js = json["Conjugations"];
        foreach (JSONObject j in js.list)
        {
            // Only this section catches errors, so one malformed conjugation row is logged and
            // skipped while the rest still load.
            try
            {
                pctrgmID = int.Parse(j["pictogramID"].str);
                langID = int.Parse(j["languageID"].str);
                int conjID = int.Parse(j["conjugation_index"].str);
                string val = j["name"].str;
                if (!pLanguage.ContainsKey(langID))
                    pLanguage.Add(langID, new PicLanguage());
                if (!pLanguage[langID].Verbs.ContainsKey(pctrgmID))
                    pLanguage[langID].Verbs.Add(pctrgmID, new Verb());

                pLanguage[langID].Verbs[pctrgmID].Conjugations[conjID] = val;
            }
            catch(Exception e)
            {
                Debug.Log("Wrong conjugations structure! " + e);
            }
        }
        js = json["Adjectives"];
        // Adjectives, Nouns and Suggestions may be absent from the JSON; each is skipped when its
        // list is null.
        if (js != null && js.list != null)
        {
            foreach (JSONObject j in js.list)
            {
                pctrgmID = int.Parse(j["pictogramID"].str);
                langID = int.Parse(j["languageID"].str);
                if (!pLanguage.ContainsKey(langID))
                    pLanguage.Add(langID, new PicLanguage());
                if (!pLanguage[langID].Adjectives.ContainsKey(pctrgmID))
                    pLanguage[langID].Adjectives.Add(pctrgmID, new Adjective());

                pLanguage[langID].Adjectives[pctrgmID].Values[int.Parse(j["adjective_index"].str)] = j["name"].str;
            }
        }

        js = json["Nouns"];
        if (js != null && js.list != null)
        {
            foreach (JSONObject j in js.list)
            {
                pctrgmID = int.Parse(j["pictogramID"].str);

                // A noun row without languageID is filed under language 1, the same default
                // CurrentLang uses.
                langID = 1;
                if (j.HasField("languageID"))
                    langID = int.Parse(j["languageID"].str);

                if (!pLanguage.ContainsKey(langID))
                    pLanguage.Add(langID, new PicLanguage());
                // The first row for a pictogram and language wins; later rows for the same pair
                // are ignored.
                if (!pLanguage[langID].Nouns.ContainsKey(pctrgmID))
                    pLanguage[langID].Nouns[pctrgmID] = new Noun(int.Parse(j["pictogramIndex"].str));
            }
        }

        js = json["Suggestions"];
        if (js != null && js.list != null)
        {
            foreach (var j in js.list)
            {
                pctrgmID = int.Parse(j["pictogramID"].str);
                // Suggestions for unknown pictograms are dropped; each stored suggestion starts
                // with value 1.
                if (pictograms.ContainsKey(pctrgmID))
                {
                    int suggestID = int.Parse(j["suggestion"].str);
                    pictograms[pctrgmID].Suggestions.Add(suggestID, 1);
                }
            }
        }


        // Breadth-first walk up the tree: a parent without an image borrows the id of the child
        // whose image it shows and is queued in turn. E.g. image on 7, parent 3 and grandparent 1
        // both without images: 3 gets AltImagePic 7 and is queued, then 1 gets AltImagePic 3.
        while (al.Count > 0)
        {
            int x = (int)al.Dequeue();
            foreach (int pIds in pictograms[x].Parents)
            {
                if (pictograms[pIds].GetImage() == null)
                {
                    pictograms[pIds].AltImagePic = x;
                    al.Enqueue(pIds);
                }
            }
        }

        // Custom data is applied only after the standard tables are complete, followed by the
        // user's suggestions and visibility settings and the removal of missing items from views.
        customData.MergeCustomData();
        customData.CombineWithChanges();
        customData.SetCustomOrder();
        customData.PrepareStandard();
        UserConfig.LoadSuggestions();

        UserConfig.LoadVisibles();

        customData.ClearMissingsInViews();
    }
    private void PrepareDataFromServer(bool success, object jsonstring)
    {
        // On failure during first start, a dialog offers SendRequestToServer again and
        // actualizationInProgress stays true. Otherwise the request ends and the callback receives
        // false.
        SynchLoaderCtrl.Stop();

        if (success)
        {
            Debug.Log("Data from server - success");

            generatingJson = true;
            Async.OperationToDo(new Async.MethodToDo((o) =>
            {
                return new JSONObject(o.ToString());
            }), jsonstring, new ObjectMethod(CatchJsonFromServer));
        }
        else
        {
            if (forceLoadDataOnFirstAppStart)
            {
                Information.Create(MyExtensions.LangGet("attention"), MyExtensions.LangGet("synchProblem"), SendRequestToServer,PELVIREX.UI.Dialogs.Information.InfoType.Info);
            }
            else
            {
                Data.self.actualizationInProgress = false;
                CallbackCall(false);
            }
        }
    }
    private void CatchJsonFromServer(object o)
    {
        generatingJson = false;
        InterpretJsonFromServer(o as JSONObject);
    }
    /// <summary>
    /// Code 100 stores and saves nothing; it only retries synchronisation when the previous one
    /// failed. Code 200 stores the new hash, saves the full reply as the cached structure and
    /// synchronises images. Any other code, or a null reply, ends the request with false.
    /// </summary>
    private void InterpretJsonFromServer(JSONObject json)
    {
        if (json != null && json["Code"].n == 100)
        {
            if (inconsistentData)
            {
                Synchronize();
            }
            else
            {
                Data.self.actualizationInProgress = false;
                CallbackCall(true);
            }
        }
        else if (json != null && json["Code"].n == 200)
        {
            PlayerPrefs.SetString("hash", json["Data"]["Hash"].str);
            IO.SaveToFile(appStructPath, json.ToString());

            // On first start the reply is loaded at once, so AddMedia fills multimedia. Later,
            // ReadMultimedia rebuilds only the download list and leaves the dictionaries as they
            // are until the scene is reloaded.
            if (forceLoadDataOnFirstAppStart)
            {
                forceLoadDataOnFirstAppStart = false;
                LoadBar.Stop();
                LoadJson(json);
            }
            else
            {
                newDataSynchronizing = true;
                ReadMultimedia(json);
            }

            Synchronize();
        }
        else
        {
            Debug.Log(json?["Message"]);
            Data.self.actualizationInProgress = false;
            CallbackCall(false);
        }
    }

    /// <summary>
    /// afterLoad keeps focus events that come before local loading has finished from starting
    /// requests.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus&&afterLoad)
        {
            SynchEvent.Invoke();
        }
    }

    public void CheckVersion()
    {
        WWWForm form = new WWWForm();

        form.AddField("user_id", UserConfig.USER_ID);
        form.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
        form.AddField("apk_version", UnityEngine.Application.version);
        // The Windows version is picked out of the OS string by a space-delimited token; " 8.1 "
        // does not match " 8 ", so checking 8 first does not hide 8.1. Without a match, no
        // os_version field is sent.
        if (SystemInfo.operatingSystem.Contains(" 10 "))
            form.AddField("os_version", "10");
        else if(SystemInfo.operatingSystem.Contains(" 8 "))
            form.AddField("os_version", "8");
        else if (SystemInfo.operatingSystem.Contains(" 8.1 "))
            form.AddField("os_version", "8.1");
        else if(SystemInfo.operatingSystem.Contains(" 7 "))
            form.AddField("os_version", "7");
        else if(SystemInfo.operatingSystem.Contains(" XP "))
            form.AddField("os_version", "6");
        form.AddField("os", "WIN");

        ServerManager.SendForm(form, serverURL + checkVersionApi, false, (success, obj) => {
            if (success&&obj!=null)
            {
                JSONObject json = new JSONObject(obj.ToString());
                if(json!=null&&json["Code"].n==100&&json.HasField("Data")&&json["Data"].list!=null&&
                    json["Data"].list.Count>0)
                {
                    newVersionNumber = json["Data"].list[0]["version"].str;
                    // Any version string unlike the running one counts as an update; there is no
                    // ordering comparison. The installer is downloaded first, and only then does
                    // the menu button appear.
                    if (newVersionNumber != Application.version)
                    {//trzeba zaktualizowac
                     downloadLink = json["Data"].list[0]["link"].str;
                        Data.InstallerWIN.DownloadInstaller(newVersionNumber, delegate {
                            View_LeftMenu.Instance.newVersionButton.SetActive(true);
                        });
                    }
                }
            }
        });
    }

    /// <summary>
    /// Installs only after the user confirms; the first delegate slot is null, so declining just
    /// closes the popup.
    /// </summary>
    public void DownloadActualization()
    {
        PopUpYesNo.Create(TextTranslationModule.GetWord("Zakończono pobieranie aktualizacji. Czy zainstalować?"), 
                            null, delegate {
                                    Data.InstallerWIN.Install();
                            });
    }

    /// <summary>
    /// Clearing after the call makes each stored callback fire at most once, even when both loading
    /// and synchronisation report later.
    /// </summary>
    private void CallbackCall(bool ret)
    {
        if (Callback != null)
            Callback(ret);

        Callback = null;
    }

    /// <summary>
    /// Unlike LoadJson, this path strips the file extension from each image name before adding it.
    /// </summary>
    private void ReadMultimedia(JSONObject json)
    {
        multimedia.Clear();

        json = json["Data"]["Data"]["Pictograms"];
        foreach (JSONObject j in json.list)
            AddMedia(Path.GetFileNameWithoutExtension(j["image"].str));
    }
    /// <summary>
    /// Marks work in progress, then hands the multimedia set to ServerManager. Two flags passed
    /// here depend on whether this is a new-data download or a retry after a failure, and
    /// SynchronizationProgress uses the same test for its progress log.
    /// </summary>
    private void Synchronize()
    {
        Data.self.actualizationInProgress = true;
        ServerManager.Synchronize(multimedia, SynchronizationFinished, serverURL + imagesPath, ImageUtility.ServerImagesPath, !newDataSynchronizing && !inconsistentData, SynchronizationProgress, !newDataSynchronizing, null, ".png");
    }
    private void SynchronizationProgress(float prog, int count, int all)
    {
        if (!newDataSynchronizing && !inconsistentData)
        {
            SynchLoaderCtrl.Log(string.Format(TextTranslationModule.GetWord("Pobrano {0}/{1} plików."), count, all), count, all);
        }
    }
    /// <summary>
    /// A failed run sets inconsistentData, so the next Code 100 reply starts another
    /// synchronisation. After a new-data download, newDataWaiting is set and a notice offers
    /// ReloadData.
    /// </summary>
    private void SynchronizationFinished(bool success)
    {
        inconsistentData = !success;

        SynchLoaderCtrl.Stop();

        if (newDataSynchronizing)
        {
            newDataWaiting = true;
            newDataSynchronizing = false;
            FastInfo.Create("Dodano nowe piktogramy. Kliknij, aby przeładować strukturę.", Color.white, 0, ()=>{ ReloadData(); });
        }

        Data.self.actualizationInProgress = false;
        CallbackCall(success);
    }

    /// <summary>
    /// Returns true only when it added entries; null or empty names, names of 4 characters or fewer
    /// (e.g. "a.png" passes, "1234" does not), and names already in the set return false. Each
    /// accepted name adds one path per size folder, but only the first two folders in demo mode.
    /// </summary>
    public static bool AddMedia(string name)
    {
        if (!string.IsNullOrEmpty(name) && !multimedia.Contains(name) && name.Length>4)
        {
            if (TimDemo.IsDemo())
            {
                for(int i = 0; i < 2; i++)
                    multimedia.Add(Path.Combine(ImageUtility.ImageSizesPaths[i], name));
            }
            else
            {
                for(int i = 0; i < ImageUtility.ImageSizesPaths.Length; i++)
                    multimedia.Add(Path.Combine(ImageUtility.ImageSizesPaths[i],name));
            }
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// The indexer throws for an unknown id; the flag picks whether the children list takes
    /// visibility into account.
    /// </summary>
    public static List<object> ChangeCatalog(int id)
    {
        return pictograms[id].GetChildrenInits(false);
    }
    public static List<object> ChangeCatalogWithVisibles(int id)
    {
        return pictograms[id].GetChildrenInits(true);
    }

    /// <summary>
    /// Registers a pictogram in both pictograms and customPictograms and links it both ways to its
    /// parents and children. Each related id is looked up in pictograms, then in customPictograms,
    /// and the Dictionary indexer throws if it is in neither. It returns false and changes nothing
    /// when the id already exists.
    /// </summary>
    public static bool ConnectPictogram(Pictogram pictogram)
    {
        if (!Data.pictograms.ContainsKey(pictogram.id))
        {
            Data.pictograms.Add(pictogram.id, pictogram);
            if (!Data.customData.customPictograms.ContainsKey(pictogram.id))
                Data.customData.customPictograms.Add(pictogram.id, pictogram);

            foreach (int pid in pictogram.Parents)
            {
                Pictogram parent;
                if (Data.pictograms.ContainsKey(pid))
                    parent = Data.pictograms[pid];
                else
                    parent = Data.customData.customPictograms[pid];

                if (!parent.Children.Contains(pictogram.id))
                    parent.Children.Add(pictogram.id);
            }

            foreach (int cid in pictogram.Children)
            {
                Pictogram child;
                if (Data.pictograms.ContainsKey(cid))
                    child = Data.pictograms[cid];
                else
                    child = Data.customData.customPictograms[cid];

                if (!child.Parents.Contains(pictogram.id))
                    child.AddParent(pictogram.id);
            }
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// int.MaxValue marks a missing parent; otherwise the new child's id is returned.
    /// </summary>
    public static int AddPictogram(int parentID)
    {
        if (pictograms.ContainsKey(parentID))
        {
            return pictograms[parentID].AddNewChild();
        }
        return int.MaxValue;
    }
    public static void RemovePictogram(int id)
    {
        if (pictograms.ContainsKey(id))
        {
            pictograms[id].RemovePictogram();
        }
    }

    public static void AddNewView(JSONObject json, string structName, string categoryName)
    {
        customData.AddNewView(json, structName, categoryName, true);
    }

    public static bool IsCustom(int id)
    {
        return customData.customPictograms.ContainsKey(id);
    }
    public static void PrepareImages()
    {
    }
    /// <summary>
    /// Unknown ids give a fixed placeholder text instead of throwing.
    /// </summary>
    public static string GetPictogramName(int ID)
    {
        if (Data.pictograms.ContainsKey(ID))
            return Data.pictograms[ID].GetName();
        else
            return "unknown pictogram";
    }

    private bool saving=false;
    /// <summary>
    /// Set by either local-load outcome; Save and OnApplicationFocus do nothing until then.
    /// </summary>
    private bool afterLoad = false;
    private bool downloadingActualization = false;
    /// <summary>
    /// Repeated calls before SaveAction runs collapse into one scheduled save, because saving stays
    /// true until customData.SaveNow has finished.
    /// </summary>
    public static void Save()
    {//zapisuje customPictogramy do pliku w PersistentData
        if (!self.saving&&self.afterLoad)
        {
            CommonManager.Coroutine(self.SaveAction,1);
            self.saving = true;
        }
    }

    private void SaveAction()
    {
        customData.SaveNow();
        saving = false;
    }

    /// <summary>
    /// The view methods below forward to customData; GetView is the only one that checks the id
    /// itself, and it returns null for an unknown view.
    /// </summary>
    public static DataReferenceTree AddView(string viewName, string categoryName = "Widoki")
    {
        return customData.AddView(viewName, categoryName);
    }
    public static bool RemoveView(string viewID)
    {
        return customData.RemoveView(viewID);
    }
    public static List<string> GetViewsIDs()
    {
        return customData.GetViewsIDs();
    }
    public static List<string> GetViewsCategories()
    {
        return customData.GetViewsCategories();
    }
    public static DataReferenceTree GetView(string viewID)
    {
        if (customData.views.ContainsKey(viewID))
            return customData.views[viewID];
        else
            return null;
    }
    public static DataReferenceTree SetView(string viewID)
    {
        return customData.SetView(viewID);
    }
    public static DataReferenceTree GetCurrentView()
    {
        return customData.GetCurrentView();
    }
    public static bool ContainsView(string viewID)
    {
        return customData.ContainsView(viewID);
    }
    public static bool ContainsViewCategory(string categoryName)
    {
        return customData.ContainsViewCategory(categoryName);
    }
    public static string CurrentView
    {
        get
        {
            return customData.CurrentView;
        }
    }
    public static void AddViewCategory(string categoryName)
    {
        customData.AddViewCategory(categoryName);
    }
    public static void RemoveViewCategory(string categoryName)
    {
        customData.RemoveViewCategory(categoryName);
    }
    public static void MoveViewToCategory(string viewID, string categoryName)
    {
        customData.MoveViewToCategory(viewID, categoryName);
    }

    ///Eksport i import (pakowanie i rozpakowywanie) struktur komend i pojedynczych panelow

    public static void ExportCmdPackage(CommandView cmdView, string exportPath, ObjectMethod Callback, StringMethod progress = null, bool alwaysOverwrite = true)
    {
        if (File.Exists(exportPath))
        {
            if (alwaysOverwrite)
            {
                File.Delete(exportPath);
                self.ExportCmdPackageSelf(cmdView, exportPath, Callback, progress);
            }
            else
            {
                PopUpYesNo.Create(string.Format("Plik {0} już istnieje. Nadpisać?", IO.GetFileName(exportPath)), null, delegate
                {
                    self.ExportCmdPackageSelf(cmdView, exportPath, Callback, progress);
                });
            }
        }
        else
        {
            self.ExportCmdPackageSelf(cmdView, exportPath, Callback, progress);
        }
    }
    /// <summary>
    /// Stores the view's JSON and name, plus JSON for each distinct custom pictogram used by its
    /// commands. imgs gets one entry per entry in pics, in the same order (an empty string when
    /// there is no image), which is how the importer pairs them by index. Recordings are listed
    /// once per command that has one.
    /// </summary>
    void ExportCmdPackageSelf(CommandView cmdView, string exportPath, ObjectMethod Callback, StringMethod progress)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("cmdViewName", cmdView.name);

        parameters.Add("cmdView", cmdView.GetJson().ToString());

        JSONObject auds = new JSONObject();
        JSONObject imgs = new JSONObject();
        JSONObject pics = new JSONObject();

        HashSet<int> addedPictograms = new HashSet<int>();
        foreach (CommandPictogram c in cmdView.commands)
        {
            if (pictograms.ContainsKey(c.pictogramID))
            {
                Pictogram pic = pictograms[c.pictogramID];
                if (!addedPictograms.Contains(pic.id))
                {
                    addedPictograms.Add(pic.id);
                    if (pic.IsCustom())
                    {
                        pics.Add(pic.GetJson(true, true));

                        string imgPath = pic.GetImage();
                        if (!string.IsNullOrEmpty(imgPath))
                        {
                            ImageUtility.ImageSize size;
                            // The largest stored size up to _1000 is chosen, and the path is made
                            // relative to persistentDataPath through the "CustomImages" folder.
                            ImageUtility.GetBestImagePath(imgPath, ImageUtility.ImageSize._1000, out size);
                            imgPath = ImageUtility.GetLocalCustomImagePath(imgPath, size);
                            imgs.Add(Path.Combine("CustomImages", imgPath));
                        }
                        else
                            imgs.Add("");
                    }
                }
            }
            if (!string.IsNullOrEmpty(c.audioPath))
            {
                string name = IO.GetFileName(c.audioPath);
                auds.Add(Path.Combine("Audios", name));
            }
        }

        parameters.Add("imgs", imgs.ToString());
        parameters.Add("auds", auds.ToString());
        parameters.Add("pics", pics.ToString());

        // File list is all image entries followed by all audio entries, e.g. 2 images and 1
        // recording give indexes 0 and 1 for images and 2 for the recording.
        int cnt = 0;
        if (imgs.list != null)
        {
            cnt += imgs.list.Count;
        }
        if (auds.list != null)
        {
            cnt += auds.list.Count;
        }
        string[] files = new string[cnt];
        int fInd = 0;
        if (imgs.list != null)
        {
            for (; fInd < imgs.list.Count; fInd++)
            {
                files[fInd] = imgs.list[fInd].str;
            }
        }
        if (auds.list != null)
        {
            int ind = 0;
            while (ind < auds.list.Count)
            {
                files[fInd] = auds.list[ind].str;
                ind++;
                fInd++;
            }
        }
        Archivizer.PackArchive(parameters, Application.persistentDataPath, files, exportPath, progress, Callback);
    }

    public static void ImportCmdPackage(string packagePath, ObjectMethod Callback, StringMethod progress = null, bool deletePckgWhenDone = true)
    {        
        string importPath = Path.Combine(Application.persistentDataPath, "IMPORT");
        // The callback receives the archive header, or null when unpacking gave none; in both
        // cases the temporary IMPORT folder, and the package if requested, are removed before
        // Callback.
        Archivizer.UnpackArchive(packagePath, importPath, progress, (o) =>
        {
            List<string> todelete = new List<string>() { importPath };

            if (deletePckgWhenDone)
            {
                todelete.Add(packagePath);
            }

            bool imgsCreated = false;
            bool viewCreated = false;
            if (o != null)
            {
                ArchiveHeader header = o as ArchiveHeader;
                Dictionary<string, object> parameters = header.parameters;
                Debug.Log("ORYGINAL: " + parameters["imgs"] as string);
                JSONObject imgs = new JSONObject(Extensions.RepairSeparators(parameters["imgs"] as string));
                Debug.Log("REPAIRED: " + Extensions.RepairSeparators(parameters["imgs"] as string));
                string cmdViewName = parameters["cmdViewName"] as string;

                // Maps pictogram ids stored in the package to the ids created here, so commands
                // can be pointed at the copies; ids not in the map (standard pictograms) stay as
                // they are.
                Dictionary<int,int> mapNew = new Dictionary<int, int>();//stare ID - nowe ID

                JSONObject jsonPics = new JSONObject(parameters["pics"] as string);
                if (jsonPics != null && jsonPics.list != null && jsonPics.list.Count > 0)
                {
                    int imgsImported = 0;
                    // Counts one step per entry in pics, whether it loads an image, has none or is
                    // a duplicate. Callback fires once: from here if the view is already created,
                    // otherwise at the end of view creation. E.g. 3 pictograms with two pending
                    // images reach 3 only when the last image is set.
                    VoidMethod ImageImported = () =>
                    {
                        imgsImported++;
                        if (imgsImported >= jsonPics.list.Count)
                        {
                            imgsCreated = true;
                            if (viewCreated)
                            {
                                IO.Remove(todelete);
                                Callback(o);
                            }
                        }
                    };

                    // Imported custom pictograms go under a new child of pictogram 0 named after
                    // the command view.
                    int parentID = Data.AddPictogram(0);
                    Data.pictograms[parentID].SetName(cmdViewName);
                    for (int i = 0; i < jsonPics.list.Count; i++)
                    {
                        Debug.Log("IMPORTED IMAGE PATH: " + imgs.list[i].str);
                        int orgID = (int)jsonPics.list[i]["id"].n;
                        if (!mapNew.ContainsKey(orgID))
                        {
                            // The pictogram JSON and its image path share index i, because the
                            // exporter added to imgs and pics together.
                            int newID = Data.pictograms[parentID].AddNewChild(jsonPics.list[i], null, false);
                            Pictogram created = Data.pictograms[newID];
                            mapNew.Add(orgID, newID);

                            if (!string.IsNullOrEmpty(imgs.list[i].str))
                            {
                                string imgPath = Path.Combine(importPath, imgs.list[i].str);
                                IO.AddRequest(imgPath, new BytesObjMethod((bytes, ob) =>
                                {
                                    Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                                    texture.LoadImage(bytes);
                                    ImageEditor.SetImage(created, texture, ImageImported, imgPath);
                                }), null, false);
                            }
                            else
                                ImageImported();
                        }
                        else
                            ImageImported();
                    }

                    // An import that created no children does not leave an empty folder pictogram
                    // behind.
                    if (Data.pictograms[parentID].Children.Count == 0)
                        Data.RemovePictogram(parentID);
                }
                else
                    imgsCreated = true;

                Dictionary<string, string> auds = new Dictionary<string, string>();
                JSONObject filesnames = new JSONObject(Extensions.RepairSeparators(parameters["auds"] as string));
                if (filesnames != null && filesnames.list != null && filesnames.list.Count > 0)
                {
                    string audiosPath = Path.Combine(Application.persistentDataPath, "Audios");
                    if (!Directory.Exists(audiosPath))
                    {
                        Directory.CreateDirectory(audiosPath);
                    }

                    for (int i = 0; i < filesnames.list.Count; i++)
                    {
                        // Each recording file name is handled once. The resolved path must lie
                        // inside the IMPORT folder; e.g. an entry whose ".." segments lead out of
                        // it is skipped.
                        if (!string.IsNullOrEmpty(filesnames.list[i].str) && !auds.ContainsKey(IO.GetFileName(filesnames.list[i].str)))
                        {
                            string importedFile = Path.GetFullPath(Path.Combine(importPath, filesnames.list[i].str));
                            if (!importedFile.StartsWith(Path.GetFullPath(importPath) + Path.DirectorySeparatorChar))
                                continue;

                            // Recordings get a fresh unique .wav name so they cannot replace
                            // existing ones; auds maps the original file name to the new full
                            // path.
                            string nName = CommonManager.GetUniqueString() + ".wav";
                            string nPath = Path.Combine(audiosPath, nName);

                            if (!File.Exists(nPath))
                                File.Move(importedFile, nPath);

                            auds.Add(IO.GetFileName(filesnames.list[i].str), nPath);
                        }
                    }
                }

                CommandView newCmd = new CommandView(new JSONObject(parameters["cmdView"] as string));
                foreach(CommandPictogram command in newCmd.commands)
                {
                    //podmiana ID piktograma na nowe
                    int orgId = command.pictogramID;
                    if (mapNew.ContainsKey(orgId))
                    {
                        command.pictogramID = mapNew[orgId];
                    }


                    //podmiana sciezki dla nagrania
                    if (!string.IsNullOrEmpty(command.audioPath))
                    {
                        string audioName = IO.GetFileName(command.audioPath);
                        if (auds.ContainsKey(audioName))
                        {
                            command.audioPath = auds[audioName];
                        }
                    }
                }

                View_Communicate.Instance.AddView(newCmd);
                Data.Save();

                viewCreated = true;
                if (imgsCreated)
                {
                    IO.Remove(todelete);
                    Callback(o);
                }
            }
            else
            {
                IO.Remove(todelete);
                Callback(o);
            }
        });
    }

    ///Eksport i import (pakowanie i rozpakowywanie) pojedynczych widokow (DRT)

    public static void ExportDrtPackage(string drtID, string exportPath, ObjectMethod Callback, StringMethod progress = null, bool alwaysOverwrite = true)
    {
        if (File.Exists(exportPath))
        {
            if (alwaysOverwrite)
            {
                File.Delete(exportPath);
                self.ExportDrtPackageSelf(drtID,exportPath, Callback, progress);
            }
            else
            {
                PopUpYesNo.Create(string.Format("Plik {0} już istnieje. Nadpisać?", IO.GetFileName(exportPath)), null, delegate
                {
                    self.ExportDrtPackageSelf(drtID,exportPath,Callback,progress);
                });
            }
        }
        else
        {
            self.ExportDrtPackageSelf(drtID,exportPath, Callback, progress);
        }
    }
    /// <summary>
    /// Does nothing, and never calls Callback, when drtID is not a saved view. Unlike the command
    /// export, image paths are relative to the custom image folder, which becomes the archive root.
    /// </summary>
    void ExportDrtPackageSelf(string drtID, string exportPath, ObjectMethod Callback, StringMethod progress)
    {
        if (customData.views.ContainsKey(drtID))
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            DataReferenceTree drt = customData.views[drtID];

            drt.ClearMissings();

            parameters.Add("drtName", drt.Name);
            parameters.Add("drtCategory", drt.Category);
            parameters.Add("drt", drt.GetJson(false).ToString());

            JSONObject imgs = new JSONObject();
            JSONObject pics = new JSONObject();

            HashSet<int> addedPictograms = new HashSet<int>();
            // Every reference is expected to resolve to a pictogram; ClearMissings runs first,
            // before the pictograms are collected.
            foreach (KeyValuePair<int, PictogramReference> reference in drt.references)
            {
                Pictogram pic = reference.Value.GetPictogram();
                if (!addedPictograms.Contains(pic.id))
                {
                    addedPictograms.Add(pic.id);
                    if (pic.IsCustom())
                    {
                        pics.Add(pic.GetJson(true, true));

                        string imgPath = pic.GetImage();
                        if (!string.IsNullOrEmpty(imgPath))
                        {
                            ImageUtility.ImageSize size;
                            ImageUtility.GetBestImagePath(imgPath, ImageUtility.ImageSize._1000, out size);
                            imgPath = ImageUtility.GetLocalCustomImagePath(imgPath, size);
                            imgs.Add(imgPath);
                        }
                        else
                            imgs.Add("");
                    }
                }
            }

            parameters.Add("imgs", imgs.ToString());
            parameters.Add("pics", pics.ToString());

            Archivizer.PackArchive(parameters, ImageUtility.CustomImagesPath, imgs.list != null ? imgs.list.Select(p => p.str).ToArray() : new string[0], exportPath, progress, Callback);
        }
    }

    public static void ImportDrtPackage(string packagePath, ObjectMethod Callback, StringMethod progress = null, bool deletePckgWhenDone = true)
    {
        string importPath = Path.Combine(Application.persistentDataPath, "IMPORT");
        Archivizer.UnpackArchive(packagePath, importPath, progress, (o) =>
        {
            List<string> todelete = new List<string>() { importPath };

            if (deletePckgWhenDone)
            {
                todelete.Add(packagePath);
            }

            bool imgsCreated = false;
            bool drtCreated = false;
            if (o != null)
            {
                ArchiveHeader header = o as ArchiveHeader;
                Dictionary<string, object> parameters = header.parameters;
                JSONObject imgs = new JSONObject(Extensions.RepairSeparators(parameters["imgs"] as string));
                string name = parameters["drtName"] as string;

                Dictionary<int, int> mapNew = new Dictionary<int, int>();//stare ID - nowe ID

                JSONObject jsonPics = new JSONObject(parameters["pics"] as string);
                if (jsonPics != null && jsonPics.list != null && jsonPics.list.Count > 0)
                {
                    int imgsImported = 0;
                    VoidMethod ImageImported = () =>
                    {
                        imgsImported++;
                        if (imgsImported >= jsonPics.list.Count)
                        {
                            imgsCreated = true;
                            if (drtCreated)
                            {
                                IO.Remove(todelete);
                                Callback(o);
                            }
                        }
                    };

                    int parentID = Data.AddPictogram(0);
                    Data.pictograms[parentID].SetName(name);
                    for (int i = 0; i < jsonPics.list.Count; i++)
                    {
                        int orgID = (int)jsonPics.list[i]["id"].n;
                        if (!mapNew.ContainsKey(orgID))
                        {
                            int newID = Data.pictograms[parentID].AddNewChild(jsonPics.list[i], null, false);
                            Pictogram created = Data.pictograms[newID];
                            // The image reference copied from the package is cleared, so the
                            // pictogram only gets an image when ImageEditor.SetImage installs the
                            // unpacked file.
                            created.image = null;
                            mapNew.Add(orgID, newID);

                            if (!string.IsNullOrEmpty(imgs.list[i].str))
                            {
                                string imgPath = Path.Combine(importPath, imgs.list[i].str);
                                IO.AddRequest(imgPath, new BytesObjMethod((bytes, ob) =>
                                {
                                    Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                                    texture.LoadImage(bytes);
                                    ImageEditor.SetImage(created, texture, ImageImported, imgPath);
                                }), null, false);
                            }
                            else
                                ImageImported();
                        }
                        else
                            ImageImported();
                    }

                    if (Data.pictograms[parentID].Children.Count == 0)
                        Data.RemovePictogram(parentID);
                }
                else
                    imgsCreated = true;

                // The view is created from the package's tree before ids are remapped, and is
                // saved after the remap.
                DataReferenceTree drt = customData.AddNewView(new JSONObject(parameters["drt"] as string), name, parameters["drtCategory"] as string, false);

                // Only a field of each reference object changes, not the dictionary itself, so
                // assigning during the enumeration is allowed.
                foreach (KeyValuePair<int, PictogramReference> reference in drt.references)
                {
                    int id = drt.references[reference.Key].pictogramID;
                    if (mapNew.ContainsKey(id))
                    {
                        drt.references[reference.Key].pictogramID = mapNew[id];
                    }
                }
                drt.Save();
                Data.Save();
                drtCreated = true;
                if (imgsCreated)
                {
                    IO.Remove(todelete);
                    Callback(o);
                }
            }
            else
            {
                IO.Remove(todelete);
                Callback(o);
            }
        });
    }
}
