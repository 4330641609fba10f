/*
 * Shows a picker of guild titans, each drawn as a 3D model seen by its own camera and shown
 * through a RawImage. Setup starts the model loads and sets up the list items, and the canvas
 * becomes visible only once every model has loaded. A click closes the menu and passes the chosen
 * id to the guild hub if it is open. Closing destroys the models, unloads them and turns off their
 * cameras.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_GuildGods : GameMenu, IGameMenu
{
	[Serializable]
	public partial class PositionData
	{
		/// <summary>
		/// Id used both to load the model and as the camera and render texture key.
		/// </summary>
		public int id;

		public Vector3 pos;

		public Vector3 rot;

		public Vector3 scale;
	}

	/// <summary>
	/// titanValues, rawImageRects, rawImages and godListItems are read by the same index, so they
	/// need matching lengths.
	/// </summary>
	public PositionData[] titanValues;

	public RectTransform[] rawImageRects;

	public RawImage[] rawImages;

	public CanvasGroup canvasGroup;

	private List<GameObject> loadedGods = new List<GameObject>();

	public List<GodListItem> godListItems = new List<GodListItem>();

	public void ChooseTitanClick(int id)
	{
		// The menu closes before the hub is asked to load the titan.
		this.CloseMenu();
		if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildHub))
		{
			menu_GuildHub menu_GuildHub = VillageManager.Instance.GetMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub);
			menu_GuildHub.LoadTitan(id);
		}
	}

	private IEnumerator WaitAFrame()
	{
		// Runs once the current frame ends, so each texture is sized from the rect sizes in place
		// at that point.
		yield return new WaitForEndOfFrame();
		for (int i = 0; i < this.titanValues.Length; i++)
		{
			this.rawImages[i].texture = CameraManager.Instance.MakeRenderTexture(this.titanValues[i].id.ToString(), (int)this.rawImageRects[i].rect.width, (int)this.rawImageRects[i].rect.height, 24);
		}
	}

	public void Setup(bool create, int currentSelected)
	{
		base.StartCoroutine(this.WaitAFrame());
		int modelLoadCount = 0;
		for (int i = 0; i < this.titanValues.Length; i++)
		{
			PositionData data = this.titanValues[i];
			if (create)
			{
				this.godListItems[i].Initialize(currentSelected, GodListItem.State.chooseTitan);
			}
			else
			{
				this.godListItems[i].Initialize(currentSelected, GodListItem.State.selectTitan);
			}
			// Declared in the loop, so each callback captures its own data, while modelLoadCount
			// is shared by all of them.
			Action<GameObject> cb = delegate(GameObject go)
			{
				if (go)
				{
					Core.Util.SetLayer(go, LayerMask.NameToLayer("character layer"), true);
					this.loadedGods.Add(go);
					go.transform.localScale = data.scale;
					modelLoadCount++;
					// A load that returns no object is not counted, so in that case the canvas
					// alpha is never set here.
					if (modelLoadCount == this.titanValues.Length)
					{
						this.canvasGroup.alpha = 1f;
						Singleton<LoadingManager>.Instance.HideSmallLoad(null);
					}
				}
			};
			Singleton<LoadingManager>.Instance.HideSmallLoad(null);
			MenuModelLoader.Load3DModel(data.id, null, data.pos, Quaternion.Euler(data.rot), 1f, CameraManager.Instance.GetCamera(data.id.ToString()), base.gameObject, cb, false, -1f);
		}
	}

	public void Close()
	{
		this.CloseMenu();
	}

	public override void OnMenuClose()
	{
		base.OnMenuClose();
		// Only models whose load succeeded were added, so only those are destroyed.
		foreach (GameObject godModel in this.loadedGods)
		{
			UnityEngine.Object.Destroy(godModel);
		}
		this.loadedGods.Clear();
		for (int i = 0; i < this.titanValues.Length; i++)
		{
			MenuModelLoader.Unload3DModel(this.titanValues[i].id);
			if (CameraManager.Instance != null)
			{
				CameraManager.Instance.DeactivateCamera(this.titanValues[i].id.ToString());
			}
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}
}
