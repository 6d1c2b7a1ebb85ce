/*
 * Applies per-user settings stored in PlayerPrefs to pictograms already present in
 * Data.pictograms, skipping any other IDs. LoadVisibles only switches pictograms off and never
 * back on.
 */
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class UserConfig
{
    public static int USER_ID = 0;

    public static void LoadSuggestions()
    {
        // "suggestions" maps a pictogram ID to pairs that overwrite or extend that pictogram's
        // Suggestions, and entries not in the pairs stay in place.
        if (PlayerPrefs.HasKey("suggestions"))
            foreach (KeyValuePair<int, Dictionary<int, int>> suggestions in JsonSerializer.Deserialize<Dictionary<int, Dictionary<int, int>>>(PlayerPrefs.GetString("suggestions")))
                if (Data.pictograms.ContainsKey(suggestions.Key))
                    foreach (KeyValuePair<int, int> suggestion in suggestions.Value)
                        Data.pictograms[suggestions.Key].Suggestions[suggestion.Key] = suggestion.Value;
    }

    public static void LoadVisibles()
    {
        if (PlayerPrefs.HasKey("hidden"))
            foreach (int id in JsonSerializer.Deserialize<List<int>>(PlayerPrefs.GetString("hidden")))
                if (Data.pictograms.ContainsKey(id))
                    Data.pictograms[id].visible = false;
    }
}
