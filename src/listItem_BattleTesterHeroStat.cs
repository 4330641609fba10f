/*
 * Holds a stat row's label, value and input; text reads and writes the value label.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_BattleTesterHeroStat : MonoBehaviour
{
    public Text label;
    public Text value;
    public InputField input;

    public string text { get { return value.text; } set { this.value.text = value; } }
}
