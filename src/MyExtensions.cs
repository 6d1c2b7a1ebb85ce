/*
 * LangGet passes the key straight to Lang.Get and returns its result.
 */
using PELVIREX;

public static class MyExtensions
{
    public static string LangGet(string key)
    {
        return Lang.Get(key);
    }
}
