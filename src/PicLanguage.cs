/*
 * Holds one language's tables. Pictogram.SetName creates a PicLanguage on demand and fills Names,
 * keyed by pictogram ID.
 */
using System.Collections.Generic;

public class PicLanguage
{
    public Dictionary<int, string> Names = new Dictionary<int, string>();
    public Dictionary<int, List<string>> Synonyms = new Dictionary<int, List<string>>();
    public Dictionary<int, Verb> Verbs = new Dictionary<int, Verb>();
    public Dictionary<int, Adjective> Adjectives = new Dictionary<int, Adjective>();
    public Dictionary<int, Noun> Nouns = new Dictionary<int, Noun>();
}
