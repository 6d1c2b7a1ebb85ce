// Stand-ins for PELVIREX.UI.Dialogs, the maker's dialogs: each prints its text and keeps its buttons' actions for the host to press.
using UnityEngine;

namespace PELVIREX.UI.Dialogs
{
    public static class Information
    {
        public enum InfoType
        {
            Info
        }

        public static VoidMethod ok;

        public static void Create(string title, string text, VoidMethod ok, InfoType type)
        {
            Debug.Log(title + ": " + text);
            Information.ok = ok;
        }
    }

    public static class PopUpYesNo
    {
        public static VoidMethod no;
        public static VoidMethod yes;

        public static void Create(string text, VoidMethod no, VoidMethod yes)
        {
            Debug.Log(text);
            PopUpYesNo.no = no;
            PopUpYesNo.yes = yes;
        }
    }

    public static class FastInfo
    {
        public static VoidMethod onClick;

        public static void Create(string text, Color color, float seconds, VoidMethod onClick)
        {
            Debug.Log(text);
            FastInfo.onClick = onClick;
        }
    }

    public static class LoadBar
    {
        private static bool active;

        public static void Run(string text)
        {
            Debug.Log(text);
            active = true;
        }

        public static void Stop()
        {
            active = false;
        }

        public static bool IsActive()
        {
            return active;
        }
    }

    public static class SynchLoaderCtrl
    {
        public static void Log(string text, int count, int all)
        {
            Debug.Log(text);
        }

        public static void Stop()
        {
        }
    }
}
