/*
 * Scales its canvas to the main camera's viewport every time it is enabled, including in edit
 * mode.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class submenu_PvpLeagueChange : MonoBehaviour
{
    public void Setup()
    {
        Camera cam = Camera.main;
        Core.Util.ScaleWorldCanvasToViewport(this.gameObject.GetComponent<Canvas>(), cam, false, false);
    }

    private void OnEnable()
    {
        Setup();
    }
}
