/*
 * A list item that stores an ID and turns on its highlight image when clicked; subclasses may
 * override each step.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildSelectItem : MonoBehaviour
{
	public int ID;
	public Image highlight;

	public virtual void Initialize(int id)
	{
		ID = id;
	}

	public virtual void Click()
	{
		SetHighlight(true);
	}

	public virtual void SetHighlight(bool enable)
	{
		highlight.enabled = enable;
	}
}
