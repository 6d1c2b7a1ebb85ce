/*
 * Keeps one Windows installer for a given version in an Installers folder under the persistent
 * data path, downloading it from a server if it is missing, and runs it with elevation before
 * quitting the app. DownloadInstaller deletes other files there, sets the shared static path, and
 * either calls back at once or starts a single download. Callbacks that arrive during a download
 * are queued in pending. Install reuses the path and version from the last DownloadInstaller call.
 */
using PELVIREX;
using PELVIREX.UI.Dialogs;
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

public partial class Data : MonoBehaviour
{    
    public class InstallerWIN
    {
        /// <summary>
        /// Set only while a download is running and cleared in its completion handler, on success
        /// or failure.
        /// </summary>
        private static bool downloading=false;

        private static string version;

        private static UnityAction pending;

        private static string path;
        public static string InstallerPath
        {
            get
            {
                return path;
            }
        }

        public static void DownloadInstaller(string ver, UnityEngine.Events.UnityAction Callback = null, UnityAction<string> logFun = null)
        {
            if (downloading)
            {
                // The queued callback runs after the running download succeeds; the ver given in
                // this call is not used.
                pending += Callback;
                return;
            }

            version = ver;
            path = Path.Combine(Application.persistentDataPath, "Installers");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            bool include = false;
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo[] files = di.GetFiles();
            for(int i = 0; i < files.Length; i++)
            {
                // For example, with ver "1.2", "1.1.exe" is deleted and "1.2.exe" is kept and
                // marks the installer as present.
                if (Path.GetFileNameWithoutExtension(files[i].Name)!=ver)
                {
                    try
                    {
                        File.Delete(files[i].FullName);
                    }catch(Exception e)
                    {
                        UnityEngine.Debug.Log(e);
                    }
                }
                else
                {
                    include = true;
                }
            }
            // path now names the target file rather than the folder.
            path = Path.Combine(path, string.Format("{0}.exe", ver));
            if (include)
            {
                Callback?.Invoke();
                return;
            }
            downloading = true;
            // Replaces any earlier callbacks, since none can be queued while downloading is false.
            pending = Callback;
            string url = "http://downloads.example/getins";
            if (TimDemo.IsDemo()){
                url += "?demo";
            }
            ServerManager.GetBytesFromServer(url, new BoolBytesMethod((bool success, byte[] data) =>
            {
                downloading = false;
                if (success)
                {
                    File.WriteAllBytes(path, data);
                    // Runs the callback list only when the download succeeds.
                    pending?.Invoke();
                }
                else
                {
                    UnityEngine.Debug.Log(string.Format("Downloading version {0} failed!",ver));
                }
            }), new FloatMethod((float p) =>
            {
                // p is a fraction, so 0.42 is shown as "42%".
                string log = string.Format("{0}%", p * 100);
                logFun?.Invoke(log);
                UnityEngine.Debug.Log(log);
            }));
        }

        public static void Install()
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                InstallContinue();
            }
            else
            {
                Information.Create(TextTranslationModule.GetWord("Informacja!"),TextTranslationModule.GetWord("Pobieranie"), null, Information.InfoType.Info);
                // Passing InstallContinue makes the installer run once the download finishes.
                DownloadInstaller(version, InstallContinue);
            }
        }

        static void InstallContinue()
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(path);
                info.UseShellExecute = true;
                // Asking for "runas" needs UseShellExecute and makes Windows request elevation.
                info.Verb = "runas";
                Process.Start(info);

                // Reached only if Process.Start did not throw, so a failed launch leaves the app
                // running.
                Application.Quit();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
            }
        }
    }
}
