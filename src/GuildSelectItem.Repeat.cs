/*
 * A list item that records its ID and highlights itself when clicked; subclasses may override each
 * step.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class GuildSelectItem : MonoBehaviour
{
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
