/*
 * A named, categorised view that maps integer keys to pictogram references and saves itself as
 * JSON to its own path. Each reference is stored only as its pictogram ID under "references", with
 * name and category as a header. ClearMissings drops entries whose pictogram is no longer in
 * Data.pictograms.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using PELVIREX;

public class DataReferenceTree
{
    public string Name;
    public string Category;
    public Dictionary<int, PictogramReference> references = new Dictionary<int, PictogramReference>();
    private string filePath;

    public DataReferenceTree(string filePath, string name, string category, JSONObject json)
    {
        this.filePath = filePath;
        Name = name;
        Category = category;
        // A null json, or one without "references", gives an empty view, as AddView creates.
        if (json != null && json["references"] != null)
            foreach (KeyValuePair<int, int> reference in JsonSerializer.Deserialize<Dictionary<int, int>>(json["references"].ToString()))
                references.Add(reference.Key, new PictogramReference(reference.Value));
    }

    public JSONObject GetJson(bool withHeader)
    {
        Dictionary<string, object> json = new Dictionary<string, object>();
        if (withHeader)
        {
            json.Add("name", Name);
            json.Add("category", Category);
        }
        json.Add("references", references.ToDictionary(reference => reference.Key, reference => reference.Value.pictogramID));
        return new JSONObject(JsonSerializer.Serialize(json));
    }

    public void ClearMissings()
    {
        // Keys are collected into a list before removal because a dictionary cannot change while
        // it is being enumerated.
        foreach (int key in references.Where(reference => reference.Value.GetPictogram() == null).Select(reference => reference.Key).ToList())
            references.Remove(key);
    }

    public void Save()
    {
        IO.SaveToFile(filePath, GetJson(true).ToString());
    }
}
