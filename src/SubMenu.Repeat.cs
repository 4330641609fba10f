/*
 * Base behaviour for a village sub-menu: it joins VillageManager's menu stack while enabled and
 * leaves it when disabled.
 */
using UnityEngine;

public partial class SubMenu : MonoBehaviour, IGameMenu
{
	#region Unity Functions

	virtual protected void OnEnable()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.RegisterMenuToStack(this);
		}
	}

	virtual protected void OnDisable()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.DeregisterMenuToStack(this);
		}
	}


	#endregion

	#region Public Functions

	public virtual void ChangeTopConfig()
	{
	}

	public virtual void CloseMenu()
	{
		// With the zoop option, OnMenuClose runs as the animation's callback; without it, the hook
		// runs first and then the object is deactivated.
		if (m_ZoopClosed)
		{
			ZoopAnimation.StartZoop(gameObject, false, OnMenuClose);
		}
		else
		{
			OnMenuClose();
			
			gameObject.SetActive(false);
		}		
	}

	public virtual void OnMenuClose()
	{
		// custom logic can go here.
	}

	#endregion
}
