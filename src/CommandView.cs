/*
 * Round-trips a named list of command pictograms through JSON. The constructor parses each entry
 * of "commands" into a CommandPictogram, and GetJson writes the same two fields back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public class CommandView
{
    public string name;
    public List<CommandPictogram> commands;

    public CommandView(JSONObject json)
    {
        name = json["name"].str;
        commands = json["commands"].list.Select(command => new CommandPictogram(command)).ToList();
    }

    public JSONObject GetJson()
    {
        Dictionary<string, object> json = new Dictionary<string, object>();
        json.Add("name", name);
        // The anonymous type takes its property names from the fields, so the keys match those the
        // constructor reads.
        json.Add("commands", commands.Select(command => new { command.pictogramID, command.audioPath }));
        return new JSONObject(JsonSerializer.Serialize(json));
    }
}
