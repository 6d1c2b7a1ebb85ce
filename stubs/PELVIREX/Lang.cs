// Stand-in for PELVIREX.Lang, the maker's translations: the texts of Lang.json, shipped beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PELVIREX
{
    public static class Lang
    {
        public enum CaseType
        {
            lowercase
        }

        private static Dictionary<string, string> texts = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Lang.json")));
        private static VoidMethod listeners;

        public static string Get(string key)
        {
            string text;
            return texts.TryGetValue(key, out text) ? text : key;
        }

        public static string Get(string key, CaseType caseType)
        {
            return Get(key).ToLower();
        }

        public static string GetFromOldDictionary(string key)
        {
            return Get(key);
        }

        public static void AddListener(VoidMethod listener)
        {
            listeners += listener;
        }
    }
}
