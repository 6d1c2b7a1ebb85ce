/*
 * Models a pictogram as a node in a graph, with an ID, an image name and lists of parent and child
 * IDs, so a pictogram can sit under several parents. Its names are kept in the shared
 * Data.pLanguage tables per language rather than on the object, and image, child and link lookups
 * go through Data.pictograms. New children get IDs of at least 1000000. Removal cascades to
 * children left without a parent, and deleted IDs that are not custom are recorded in
 * Data.customData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

public class Pictogram
{
    private const int firstCustomID = 1000000;

    public int id;
    public string image;
    public List<int> Parents;
    public List<int> Children;
    public Dictionary<int, int> Suggestions = new Dictionary<int, int>();
    public int AltImagePic = -1;
    public bool visible = true;

    public Pictogram(JSONObject json) : this((int)json["id"].n, json)
    {
    }

    private Pictogram(int id, JSONObject json)
    {
        this.id = id;
        // Keeps only the file name without its extension, so "img/cat.png" becomes "cat".
        if (json["image"] != null)
            image = Path.GetFileNameWithoutExtension(json["image"].str);
        Parents = Ids(json["parents"]);
        Children = Ids(json["children"]);
        // Names go into the shared per-language tables, so constructing a pictogram changes
        // Data.pLanguage.
        if (json["names"] != null)
            foreach (KeyValuePair<int, string> name in JsonSerializer.Deserialize<Dictionary<int, string>>(json["names"].ToString()))
                SetName(name.Key, name.Value);
    }

    private static List<int> Ids(JSONObject json)
    {
        // A missing key or a non-array value gives an empty list, and numbers are truncated to
        // int.
        return json == null || json.list == null ? new List<int>() : json.list.Select(item => (int)item.n).ToList();
    }

    public void AddParent(int parentID)
    {
        Parents.Add(parentID);
    }

    /// <summary>
    /// Falls back to the image of the AltImagePic pictogram, recursively. The default -1, or any ID
    /// not in Data.pictograms, gives null.
    /// </summary>
    public string GetImage()
    {
        if (!string.IsNullOrEmpty(image))
            return image;
        if (Data.pictograms.ContainsKey(AltImagePic))
            return Data.pictograms[AltImagePic].GetImage();
        return null;
    }

    public string GetName()
    {
        string name = null;
        // Stays null when the current language has no table or no name for this ID.
        if (Data.pLanguage.ContainsKey(Data.CurrentLang))
            Data.pLanguage[Data.CurrentLang].Names.TryGetValue(id, out name);
        return name;
    }

    public void SetName(string name)
    {
        SetName(Data.CurrentLang, name);
    }

    private void SetName(int languageID, string name)
    {
        if (!Data.pLanguage.ContainsKey(languageID))
            Data.pLanguage.Add(languageID, new PicLanguage());
        Data.pLanguage[languageID].Names[id] = name;
    }

    public bool IsCustom()
    {
        return Data.IsCustom(id);
    }

    public JSONObject GetJson(bool withNames, bool withLinks)
    {
        Dictionary<string, object> json = new Dictionary<string, object>();
        json.Add("id", id);
        json.Add("image", image);
        if (withNames)
            json.Add("names", Data.pLanguage.Where(language => language.Value.Names.ContainsKey(id)).ToDictionary(language => language.Key, language => language.Value.Names[id]));
        if (withLinks)
        {
            json.Add("parents", Parents);
            json.Add("children", Children);
        }
        return new JSONObject(JsonSerializer.Serialize(json));
    }

    public int AddNewChild()
    {
        return AddNewChild(new JSONObject("{}"), null, true);
    }

    public int AddNewChild(JSONObject json, object unused, bool save)
    {
        // One above the highest existing ID, but never below firstCustomID: a highest ID of 1200
        // gives 1000000, and 1000005 gives 1000006. Keys.Max throws if Data.pictograms is empty.
        Pictogram child = new Pictogram(Math.Max(Data.pictograms.Keys.Max() + 1, firstCustomID), json);
        // These links replace any parents or children read from json, so the child has exactly
        // this one parent.
        child.Parents = new List<int> { id };
        child.Children = new List<int>();
        Data.ConnectPictogram(child);
        if (save)
            Data.Save();
        return child.id;
    }

    public void RemovePictogram()
    {
        Data.pictograms.Remove(id);
        // A custom pictogram is simply dropped from the custom set. Any other ID is remembered, so
        // CombineWithChanges can remove it again.
        if (!Data.customData.customPictograms.Remove(id))
            Data.customData.removedPictograms.Add(id);
        foreach (int parentID in Parents.Where(Data.pictograms.ContainsKey))
            Data.pictograms[parentID].Children.Remove(id);
        // ToList is needed because the recursion changes Data.pictograms. A child with other
        // parents survives, while one whose only parent was this pictogram is removed too, which
        // can cascade down the tree.
        foreach (int childID in Children.Where(Data.pictograms.ContainsKey).ToList())
        {
            Pictogram child = Data.pictograms[childID];
            child.Parents.Remove(id);
            if (child.Parents.Count == 0)
                child.RemovePictogram();
        }
    }

    public List<object> GetChildrenInits(bool withHidden)
    {
        // Skips child IDs that are not in Data.pictograms and, unless withHidden is set, children
        // whose visible flag is false.
        return Children.Where(Data.pictograms.ContainsKey).Select(childID => Data.pictograms[childID]).Where(child => withHidden || child.visible).Cast<object>().ToList();
    }
}
