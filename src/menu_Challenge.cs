/*
 * Game menu holding references to world and personal progress bars and texts; its Setup only hides
 * the small loading indicator through LoadingManager.
 */
using UnityEngine;
using UnityEngine.UI;

using ServerObjects;

public class menu_Challenge : GameMenu
{
    public RectTransform worldProgressBar;
    public UnityEngine.UI.Text worldProgress;
    public UnityEngine.UI.Text worldPercent;

    public RectTransform personalProgressBar;
    public UnityEngine.UI.Text personalProgress;
    public UnityEngine.UI.Text personalPercent;
    
    public void Setup()
    {
        Singleton<LoadingManager>.Instance.HideSmallLoad();
    }
}
