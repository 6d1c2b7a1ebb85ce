/*
 * ReloadScene writes a log message and has no other effect.
 */
using UnityEngine;

public static class Config_TIM
{
    public static void ReloadScene()
    {
        Debug.Log("Reloading the scene");
    }
}
