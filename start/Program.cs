// The host's part, which Unity plays in the program: points persistentDataPath at a folder, creates the scene's
// components, sets the data server's address as Unity's inspector does, starts Data and prints what it loaded.
// Usage: dotnet run --project TIM.csproj -- SERVER_URL DATA_FOLDER
using System;
using System.Linq;
using PELVIREX;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Data data = Start(args[0], args[1], (bool success) => Console.WriteLine("Data loaded: " + success));
        Console.WriteLine("Pictograms: " + Data.pictograms.Count + ", languages: " + Data.pLanguage.Count);
        Console.WriteLine("Root catalog: " + string.Join(", ", Data.ChangeCatalog(data.rootID).Select(pictogram => ((Pictogram)pictogram).GetName())));
    }

    public static Data Start(string serverURL, string folder, BoolMethod callback)
    {
        Application.persistentDataPath = folder;
        GameObject scene = new GameObject();
        scene.AddComponent<View_LeftMenu>().newVersionButton = new GameObject();
        scene.AddComponent<View_Communicate>();
        Data data = scene.AddComponent<Data>();
        data.serverURL = serverURL;
        data.apiPath = "/api/data";
        data.imagesPath = "/images/";
        Data.AppStart(callback);
        return data;
    }
}
