/*
 * GetWord looks the text up with Lang.Get and returns the result.
 */
using PELVIREX;

public static class TextTranslationModule
{
    public static string GetWord(string text)
    {
        return Lang.Get(text);
    }
}
