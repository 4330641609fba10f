/*
 * Slides a debug panel along its local x axis with half-second tweens. init registers this
 * instance in D.dcm, keeps it across scene loads and starts the panel shifted out by its own
 * width; dButtonPressed toggles it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DebugCanvasManager : MonoBehaviour, IDebugCanvas
{
    public Text versionText;
    public InputField inputField;

    bool hidden;
    public Transform panel;

    public DebugCanvasManager()
    {
    }

    public void init()
    {
        D.dcm = this;
        versionText.text = BlitzHelper.internalVersion;
        DontDestroyOnLoad(gameObject);
        // Moves to local x equal to the rect width (e.g. 300), matching hidden = true.
        panel.DOLocalMoveX(panel.GetComponent<RectTransform>().rect.width, 0.5f);
        hidden = true;
    }

    public void dButtonPressed()
    {
        if (hidden)
        {
            panel.DOLocalMoveX(0, 0.5f);
        }
        else
        {
            panel.DOLocalMoveX(panel.GetComponent<RectTransform>().rect.width, 0.5f);
        }
        hidden = !hidden;
    }

    public void addText(string text)
    {
        // Prepends, so the newest message appears first.
        inputField.text = text + "\n" + inputField.text;
    }

}
