/*
 * Stores itself in the static Instance on Awake and holds newVersionButton.
 */
using UnityEngine;

public class View_LeftMenu : MonoBehaviour
{
    public static View_LeftMenu Instance;

    public GameObject newVersionButton;

    private void Awake()
    {
        Instance = this;
    }
}
