/*
 * Keeps the user's own changes to the pictogram catalogue and their saved views under
 * persistentDataPath. Load reads the main file (custom pictograms, removed IDs, child order,
 * categories, view IDs, current view) and then each view's own file in the Views folder. SaveNow
 * writes all of these back after capturing the live child order from Data.pictograms.
 * MergeCustomData, CombineWithChanges and SetCustomOrder apply the saved changes to the shared
 * static Data tables, and the last two act only on whatever Data.pictograms holds when they are
 * called.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using PELVIREX;
using UnityEngine;

public class CustomData
{
    /// <summary>
    /// RemoveViewCategory moves views to this category, and PrepareStandard keeps it in the
    /// category list.
    /// </summary>
    public const string defaultCategory = "Widoki";

    public Dictionary<int, Pictogram> customPictograms = new Dictionary<int, Pictogram>();
    public Dictionary<string, DataReferenceTree> views = new Dictionary<string, DataReferenceTree>();
    /// <summary>
    /// IDs of deleted pictograms that were not custom; CombineWithChanges removes them again from
    /// Data.
    /// </summary>
    public HashSet<int> removedPictograms = new HashSet<int>();
    /// <summary>
    /// A key into views. It may be null or name a view that is absent, and GetCurrentView treats
    /// both as no view.
    /// </summary>
    public string CurrentView;

    private List<string> categories = new List<string>();
    /// <summary>
    /// Maps a parent ID to its saved child ordering; SaveNow fills it from Data.pictograms and
    /// SetCustomOrder applies it.
    /// </summary>
    private Dictionary<int, List<int>> childrenOrder = new Dictionary<int, List<int>>();
    private string fileName;

    public CustomData(string fileName)
    {
        this.fileName = fileName;
    }

    private string FilePath()
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    private static string ViewsPath()
    {
        return Path.Combine(Application.persistentDataPath, "Views");
    }

    private static string ViewPath(string viewID)
    {
        return Path.Combine(ViewsPath(), viewID);
    }

    private static T Read<T>(JSONObject json)
    {
        return JsonSerializer.Deserialize<T>(json.ToString());
    }

    public void Load()
    {
        string text = IO.ReadFromFile(FilePath());
        // A null or empty read leaves every collection as it was, so a first run keeps the empty
        // defaults.
        if (string.IsNullOrEmpty(text))
            return;
        JSONObject json = new JSONObject(text);
        // ToDictionary throws if two saved pictograms share an id.
        customPictograms = json["pictograms"].list.Select(item => new Pictogram(item)).ToDictionary(pictogram => pictogram.id);
        removedPictograms = Read<HashSet<int>>(json["removed"]);
        childrenOrder = Read<Dictionary<int, List<int>>>(json["order"]);
        categories = Read<List<string>>(json["categories"]);
        // Cleared first because views.Add throws on a key that is already present, so a second
        // Load replaces the views instead of failing.
        views.Clear();
        foreach (string id in Read<List<string>>(json["views"]))
        {
            string path = ViewPath(id);
            // Each view's name and category live in its own file, found by the ID listed in the
            // main file.
            JSONObject view = new JSONObject(IO.ReadFromFile(path));
            views.Add(id, new DataReferenceTree(path, view["name"].str, view["category"].str, view));
        }
        CurrentView = json["current"].str;
    }

    public void SaveNow()
    {
        // Records the current child order of every known parent of a custom pictogram. For
        // example, if custom 1000000 sits under parent 5 whose Children are [3, 1000000, 4],
        // order[5] becomes [3, 1000000, 4]. Parents missing from Data.pictograms are skipped.
        foreach (Pictogram pictogram in customPictograms.Values)
            foreach (int parentID in pictogram.Parents.Where(Data.pictograms.ContainsKey))
                childrenOrder[parentID] = Data.pictograms[parentID].Children.ToList();
        // Views are written to their own files; the main file lists only their IDs.
        foreach (DataReferenceTree view in views.Values)
            view.Save();

        Dictionary<string, object> json = new Dictionary<string, object>();
        // Reparsing each pictogram's JSON text into a JsonNode embeds it as nested JSON in the
        // serialized dictionary.
        json.Add("pictograms", customPictograms.Values.Select(pictogram => JsonNode.Parse(pictogram.GetJson(true, true).ToString())).ToList());
        json.Add("removed", removedPictograms);
        json.Add("order", childrenOrder);
        json.Add("categories", categories);
        json.Add("views", views.Keys.ToList());
        json.Add("current", CurrentView);
        IO.SaveToFile(FilePath(), JsonSerializer.Serialize(json));
    }

    public void ClearCustoms()
    {
        // Deletes the main file, the Views folder and the custom images folder, and leaves the
        // in-memory collections as they are.
        IO.Remove(new List<string> { FilePath(), ViewsPath(), ImageUtility.CustomImagesPath });
    }

    public void MergeCustomData()
    {
        foreach (Pictogram pictogram in customPictograms.Values)
            Data.ConnectPictogram(pictogram);
    }

    public void CombineWithChanges()
    {
        // Iterates over a copy, so removals that add IDs to removedPictograms do not break the
        // loop.
        foreach (int id in removedPictograms.ToList())
            Data.RemovePictogram(id);
    }

    public void SetCustomOrder()
    {
        foreach (KeyValuePair<int, List<int>> order in childrenOrder.Where(order => Data.pictograms.ContainsKey(order.Key)))
        {
            List<int> children = Data.pictograms[order.Key].Children;
            // The saved order comes first, keeping only IDs that are still children, and the
            // remaining children follow in their current order. For example, saved [7, 3, 9] with
            // children [3, 5, 7] gives [7, 3, 5].
            List<int> ordered = order.Value.Where(children.Contains).Union(children).ToList();
            // The list is refilled in place, so the pictogram keeps the same list object.
            children.Clear();
            children.AddRange(ordered);
        }
    }

    public void PrepareStandard()
    {
        AddViewCategory(defaultCategory);
    }

    public void ClearMissingsInViews()
    {
        foreach (DataReferenceTree view in views.Values)
            view.ClearMissings();
    }

    public DataReferenceTree AddView(string viewName, string categoryName)
    {
        return AddNewView(null, viewName, categoryName, false);
    }

    public DataReferenceTree AddNewView(JSONObject json, string name, string category, bool save)
    {
        // One new unique string serves as both the dictionary key and the name of the view's file
        // under Views.
        string id = CommonManager.GetUniqueString();
        DataReferenceTree view = new DataReferenceTree(ViewPath(id), name, category, json);
        views.Add(id, view);
        AddViewCategory(category);
        // AddView passes false and leaves writing to a later save.
        if (save)
            Data.Save();
        return view;
    }

    public bool RemoveView(string viewID)
    {
        if (viewID == CurrentView)
            CurrentView = null;
        // The view's file is deleted even when the ID is not in views; the return value tells
        // whether the view was there.
        IO.Remove(new List<string> { ViewPath(viewID) });
        return views.Remove(viewID);
    }

    public List<string> GetViewsIDs()
    {
        return views.Keys.ToList();
    }

    public List<string> GetViewsCategories()
    {
        // Returns a copy, so callers cannot change the category list directly.
        return categories.ToList();
    }

    public DataReferenceTree SetView(string viewID)
    {
        // An unknown ID leaves the current view unchanged, and that view is returned.
        if (views.ContainsKey(viewID))
            CurrentView = viewID;
        return GetCurrentView();
    }

    public DataReferenceTree GetCurrentView()
    {
        return CurrentView != null && views.ContainsKey(CurrentView) ? views[CurrentView] : null;
    }

    public bool ContainsView(string viewID)
    {
        return views.ContainsKey(viewID);
    }

    public bool ContainsViewCategory(string categoryName)
    {
        return categories.Contains(categoryName);
    }

    public void AddViewCategory(string categoryName)
    {
        if (!categories.Contains(categoryName))
            categories.Add(categoryName);
    }

    public void RemoveViewCategory(string categoryName)
    {
        // Views in the removed category move to defaultCategory, and PrepareStandard re-adds it,
        // so removing defaultCategory itself only moves it to the end of the list.
        categories.Remove(categoryName);
        foreach (DataReferenceTree view in views.Values.Where(view => view.Category == categoryName))
            view.Category = defaultCategory;
        PrepareStandard();
    }

    public void MoveViewToCategory(string viewID, string categoryName)
    {
        // Throws KeyNotFoundException for an unknown viewID, and adds a new category name to the
        // list.
        views[viewID].Category = categoryName;
        AddViewCategory(categoryName);
    }
}
