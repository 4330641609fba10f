using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

// The help popup that lists the status effects: its close button, and showing it as Hide hides it
// (a fade on unscaled time, so it runs while the game is paused).
public partial class StatusEffectsHelpPopup
{
    public Button closeButton;

    public void Show()
    {
        gameObject.SetActive(true);
        CanvasGroup cg = GetComponent<CanvasGroup>();
        cg.alpha = 0f;
        cg.DOFade(1f, 0.2f).SetUpdate(true);
    }
}
