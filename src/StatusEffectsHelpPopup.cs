/*
 * Closes its popup from the close button by fading the CanvasGroup to zero over 0.2 s and then
 * deactivating the object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class StatusEffectsHelpPopup : MonoBehaviour
{
    void Awake()
    {
        closeButton.onClick.AddListener(delegate ()
        {
            Hide();
        });
    }

    public void Hide()
    {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        // SetUpdate(true) runs the tween on unscaled time, so it still completes when
        // Time.timeScale is 0.
        cg.DOFade(0f, 0.2f).SetUpdate(true).OnComplete(delegate()
        {
            gameObject.SetActive(false);
        });
    }
}
