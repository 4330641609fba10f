/*
 * Assigns a sprite to the attached Image by asset name, loaded through DMBundleUtil. It loads
 * either a single sprite or, when subAsset is set, a named sprite from a SpriteAtlas. Loading is
 * gated by the static s_SpritesLoaded flag: until SetSpritesLoaded(true) is called, requested
 * names are kept in currentSprite with spriteSwapped false, and OnEnable and Update apply them
 * once the flag is set. Size-restricted requests remember that choice in sizeRestrictedPending, so
 * the deferred load still checks the texture against MemoryWarningManager.
 */
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Core;

public class SpriteSwapper : MonoBehaviour
{
	/// <summary>
	/// Shared by every SpriteSwapper, so one SetSpritesLoaded call releases all pending swaps.
	/// </summary>
	private static bool s_SpritesLoaded = false;

	public Image myImg;

	public string loadOnStart = string.Empty;
	private string currentSprite;
	/// <summary>
	/// True once a load was attempted for currentSprite, even a failed one; Update retries only
	/// while it is false.
	/// </summary>
	private bool spriteSwapped = false;
	private bool nativeSize = false;
	private bool sizeRestrictedPending = false;

	public string subAsset = string.Empty;

	public static void SetSpritesLoaded( bool loaded )
	{
		Debug.Log(Str.Build("SpriteSwapper.SetSpritesLoaded() ", loaded.ToString()));
		s_SpritesLoaded = loaded;
	}

	#region MonoBehaviour Functions
	void Awake()
	{
		currentSprite = loadOnStart;
		myImg = GetComponent<Image>();
	}

	void OnEnable()
	{
		// A swap that left the image without a sprite, such as a failed first load, is marked
		// pending again so this enable retries it.
		if (spriteSwapped == true && myImg.sprite == null)
			spriteSwapped = false;
		if (s_SpritesLoaded && spriteSwapped == false && !Str.IsEmpty(currentSprite))
		{
			if (subAsset==null || Str.IsEmpty(subAsset))
				SetSpriteInternal(currentSprite, sizeRestrictedPending);
			else
				SetSpriteMultipleInternal( currentSprite, subAsset, sizeRestrictedPending );
		}
        //prevents flashing sprites off when turning this off and on again after they were already loaded.
        else if (!Str.IsEmpty(currentSprite) && !Str.IsEmpty(subAsset))
        {
            SetSpriteMultipleInternal(currentSprite, subAsset, sizeRestrictedPending);
            // Before sprites are marked loaded the swap is left pending, so Update retries it.
            if (!s_SpritesLoaded)
                spriteSwapped = false;
        }
    }
	#endregion

	#region Non-Static Public Functions
	void Update()
	{
		if (s_SpritesLoaded && spriteSwapped == false && !Str.IsEmpty(currentSprite))
		{
			if (subAsset == null || Str.IsEmpty(subAsset))
				SetSpriteInternal(currentSprite, sizeRestrictedPending);
			else
				SetSpriteMultipleInternal(currentSprite, subAsset, sizeRestrictedPending);
		}
	}
	/// <summary>
	/// While sprites are not loaded nothing is applied now, and the name waits for Update.
	/// </summary>
	public void SetSprite(string s, bool setNativeSize=false)
	{
		currentSprite = s;
		nativeSize = setNativeSize;
		sizeRestrictedPending = false;

		if (s_SpritesLoaded)
		{
			if (subAsset==null || Str.IsEmpty(subAsset))
				SetSpriteInternal(currentSprite);
			else
				SetSpriteMultipleInternal(currentSprite, subAsset);
		}
		else
			spriteSwapped = false;
	}

	public void SetSizeRestrictedSprite(string s, bool setNativeSize = false)
	{
		currentSprite = s;
		nativeSize = setNativeSize;
		sizeRestrictedPending = true;

		if (s_SpritesLoaded)
		{
			if (subAsset == null || Str.IsEmpty(subAsset))
				SetSpriteInternal(currentSprite, true);
			else
				SetSpriteMultipleInternal(currentSprite, subAsset, true);
		}
		else
			spriteSwapped = false;
	}
	
	private void SetSpriteInternal(string s, bool enforceSizeRestrictions = false)
	{
		// Set before any check, so a failed load is not retried every frame by Update.
		spriteSwapped = true;
		if (myImg == null)
			myImg = GetComponent<Image>();

		if (myImg == null)
		{
			Debug.LogError(DebugUtil.GetScenePath(gameObject)+".SpriteSwapper.SetSpriteInternal: no Image component found ", this);
			return;
		}
		
		// An empty name clears the image instead of loading.
		if (string.IsNullOrEmpty(s))
		{
			myImg.sprite = null;
			return;
		}

		Sprite tempSprite = DMBundleUtil.LoadAsset<Sprite>(s);

		if (tempSprite == null)
		{
			Debug.LogError(Str.Build(DebugUtil.GetScenePath(gameObject),".SpriteSwapper.SetSprite: Failed loading ", s, " bundle ", DMBundleUtil.GetBundleNameForAsset( s ), " is not loaded"), this);
			return;
		}

		// A texture outside the limits is not shown; UnloadSprite clears both the stored name and
		// the image.
		if (enforceSizeRestrictions && MemoryWarningManager.MeetsSizeRestrictions(tempSprite.texture) == false)
		{
			Debug.LogError(Str.Build("SpriteSwapper.SetSpriteInternal: The sprite with name \"", tempSprite.name, "\" failed to meet size resrictions."));
			UnloadSprite();
			return;
		}

		myImg.sprite = tempSprite;

		// nativeSize comes from the last SetSprite or SetSizeRestrictedSprite call.
		if (nativeSize) 
			myImg.SetNativeSize();
	}
	
	private void SetSpriteMultipleInternal(string s, string sub, bool enforceSizeRestrictions = false)
	{
		spriteSwapped = true;
		if (myImg == null)
			myImg = GetComponent<Image>();
		
		if (myImg == null)
		{
			Debug.LogError(DebugUtil.GetScenePath(gameObject)+ ".SpriteSwapper.SetSpriteInternal: no Image component found ", this);
			return;
		}
		
		if (string.IsNullOrEmpty(s))
		{
			myImg.sprite = null;
			return;
		}
		
		SpriteAtlas tempSpriteAtlas = DMBundleUtil.LoadAsset<SpriteAtlas>(s);
		
		if (tempSpriteAtlas == null)
		{
			Debug.LogError(Str.Build( DebugUtil.GetScenePath(gameObject),".SpriteSwapper.SetSpriteMultipleInternal: Failed loading SpriteAtlas ", s, " bundle ", DMBundleUtil.GetBundleNameForAsset( s ), " is not loaded"), this);
			return;
		}
		// Atlas loading and the lookup of sub fail separately, each logging and leaving the
		// current image as it is.
		Sprite tempSprite = tempSpriteAtlas.GetSprite(sub);
		if (tempSprite == null)
		{
			Debug.LogError(Str.Build(DebugUtil.GetScenePath(gameObject),".SpriteSwapper.SetSpriteMultipleInternal: Failed loading Sprite ", sub ," from SpriteAtlas ", s, " bundle ", DMBundleUtil.GetBundleNameForAsset( s ), " is not loaded"), this);
			return;
		}

		if (enforceSizeRestrictions && MemoryWarningManager.MeetsSizeRestrictions(tempSprite.texture) == false)
		{
			Debug.LogError(Str.Build("SpriteSwapper.SetSpriteInternal: The sprite with name \"", tempSprite.name, "\" failed to meet size resrictions."));
			UnloadSprite();
			return;
		}
		
		myImg.sprite = tempSprite;
		
		if (nativeSize) 
			myImg.SetNativeSize();
	}

    public void UnloadSprite()
    {
        currentSprite = null;

        if (myImg == null)
            myImg = GetComponent<Image>();

        if (myImg == null)
        {
            Debug.LogError(DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSprite: no Image component found ", this);
            return;
        }
        // Returns early when no sprite is set; the name is cleared either way.
        if (myImg.sprite == null)
            return;
        
        myImg.sprite = null;
    }
    /// <summary>
    /// Sets the sprite directly on this object and clears the current sprite name
    /// </summary>
    public void SetSprite(Sprite aSprite, bool setNativeSize = false)
	{
		currentSprite = null;
		nativeSize = setNativeSize;

		if (myImg == null)
			myImg = GetComponent<Image>();
		
		if (myImg == null)
		{
			Debug.LogError(DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSprite: no Image component found ", this);
			return;
		}
		
		// A directly given sprite bypasses both the s_SpritesLoaded gate and the size check.
		myImg.sprite = aSprite;
		
		if (nativeSize) 
			myImg.SetNativeSize();
	}

	private void OnDestroy()
	{
		if (myImg != null)
		{
			// Drops the sprite reference held by the Image when this component is destroyed.
			myImg.sprite = null;
			myImg = null;
		}
	}
	#endregion
}
