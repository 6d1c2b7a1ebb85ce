/// <summary>
/// Built from JSON, taking pictogramID with its number truncated to int, and audioPath.
/// </summary>
public class CommandPictogram
{
    public int pictogramID;
    public string audioPath;

    public CommandPictogram(JSONObject json)
    {
        pictogramID = (int)json["pictogramID"].n;
        audioPath = json["audioPath"].str;
    }
}
