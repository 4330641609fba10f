/*
 * Registers itself as D.dcm, shows the internal version, keeps itself across scene loads, and
 * slides a debug panel in or out with DOTween. init parks the panel off screen and marks it
 * hidden; dButtonPressed toggles it; addText logs messages.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class DebugCanvasManager : MonoBehaviour, IDebugCanvas
{
    // -------------------------------------------------------------------------------------------------------------- //
    public void init()
    {
        D.dcm = this;
        versionText.text = global::BlitzHelper.internalVersion;
        DontDestroyOnLoad(gameObject);
        // Moving by the panel's own width pushes it fully off screen; snapping keeps positions on
        // whole units.
        panel.DOLocalMoveX(panel.GetComponent<RectTransform>().rect.width, 0.5f, true);
        hidden = true;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void dButtonPressed()
    {
        if (hidden)
        {
            panel.DOLocalMoveX(0.0f, 0.5f, true);
        }
        else
        {
            panel.DOLocalMoveX(panel.GetComponent<RectTransform>().rect.width, 0.5f, true);
        }
        hidden = !hidden;
    }

    // -------------------------------------------------------------------------------------------------------------- //
    public void addText(string text)
    {
        // New text is added at the top, so the latest message shows first.
        inputField.text = text + "\n" + inputField.text;
    }
}
