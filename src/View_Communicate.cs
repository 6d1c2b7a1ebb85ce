/*
 * A scene component that stores itself in the static Instance on Awake and collects the
 * CommandViews passed to AddView.
 */
using System.Collections.Generic;
using UnityEngine;

public class View_Communicate : MonoBehaviour
{
    public static View_Communicate Instance;

    public List<CommandView> commandViews = new List<CommandView>();

    private void Awake()
    {
        Instance = this;
    }

    public void AddView(CommandView view)
    {
        commandViews.Add(view);
    }
}
