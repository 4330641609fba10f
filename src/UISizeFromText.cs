using UnityEngine;
using UnityEngine.UI;

// Sizes its rect's width to the text it holds, measured the way DialoguePanel measures its line: the
// Text's preferred width, from screen pixels back to canvas units.
public class UISizeFromText : MonoBehaviour
{
    public void SetSizeFromText()
    {
        RectTransform rectTransform = transform as RectTransform;
        Text text = GetComponentInChildren<Text>();
        if (text == null)
        {
            return;
        }

        float canvasScale = Core.Util.GetCanvasScale(text.rectTransform);
        TextGenerationSettings settings = text.GetGenerationSettings(text.rectTransform.sizeDelta * canvasScale);
        float width = new TextGenerator().GetPreferredWidth(text.text, settings) / canvasScale;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }
}
