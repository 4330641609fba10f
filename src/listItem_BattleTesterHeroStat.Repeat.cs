/*
 * Exposes the text of the value label as a string property.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class listItem_BattleTesterHeroStat : MonoBehaviour
{    
	public string text
	{
		set
		{
			// Inside the setter, value is the keyword, so this.value names the field.
			this.value.text = value;
		}
		
		get
		{
			return value.text;
		}
	}
}
