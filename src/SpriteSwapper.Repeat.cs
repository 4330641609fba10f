/*
 * Shows a named sprite on the Image attached to this object, or a sprite taken from a SpriteAtlas
 * when subAsset is set, and holds the load back until the shared s_SpritesLoaded flag is raised
 * through SetSpritesLoaded. The public setters record the asset name and the size choice. When
 * loading is not yet allowed they clear spriteSwapped, and OnEnable and Update then perform the
 * load once the flag turns true. Both internal loaders set spriteSwapped before any early return,
 * so each request is attempted once rather than every frame.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

public partial class SpriteSwapper : MonoBehaviour
{
    /// <summary>
    /// Remembers whether the last name-based request asked for size checks, so a deferred load from
    /// OnEnable or Update follows the same rule as the original call; SetSprite(string) resets it
    /// and SetSizeRestrictedSprite sets it.
    /// </summary>
    private bool sizeRestrictedPending;

	// ------------------------------------------------------------------------
    public static void SetSpritesLoaded(bool loaded)
	{
        Debug.Log(Str.Build("SpriteSwapper.SetSpritesLoaded() ", loaded.ToString()));
		// Static, so one call switches every instance, and instances waiting with spriteSwapped
		// false pick up the load on their next Update. Setting it back to false leaves sprites
		// already applied in place.
		s_SpritesLoaded = loaded;
	}

    // ------------------------------------------------------------------------
    void Awake()
    {
        // Starts from loadOnStart, so the first OnEnable or Update can load it without any setter
        // being called.
        currentSprite = loadOnStart;
        myImg = GetComponent<Image>();
    }

    // ------------------------------------------------------------------------
    void OnEnable()
    {
        // A swap marked done while the Image holds no sprite is treated as not done, so the load
        // below can run again.
        if ( spriteSwapped && myImg.sprite == null )
        {
            spriteSwapped = false;
        }

        if ( s_SpritesLoaded && !spriteSwapped && !Str.IsEmpty(currentSprite) )
        {
            if ( null == subAsset || Str.IsEmpty(subAsset) )
            {
                SetSpriteInternal(currentSprite, sizeRestrictedPending);
            }
            else
            {
                SetSpriteMultipleInternal(currentSprite, subAsset, sizeRestrictedPending);
            }
        }
        else if ( !Str.IsEmpty(currentSprite) && !Str.IsEmpty(subAsset) )
        {
            // Reached when loading is not yet allowed, or the swap is already done, with both a
            // name and an atlas entry set. The atlas sprite is applied anyway, and while loading
            // is still not allowed spriteSwapped is cleared again so Update retries after
            // SetSpritesLoaded(true).
            SetSpriteMultipleInternal(currentSprite, subAsset, sizeRestrictedPending);
            if ( !s_SpritesLoaded )
            {
                spriteSwapped = false;
            }
        }
    }

    // ------------------------------------------------------------------------
    void Update()
    {
        // Polls for a pending request: SetSprite("x") while loading is blocked leaves
        // spriteSwapped false, and after SetSpritesLoaded(true) the next Update calls
        // SetSpriteInternal("x", false) once, which sets spriteSwapped and ends the polling.
        if ( s_SpritesLoaded && !spriteSwapped && !Str.IsEmpty(currentSprite) )
        {
            if ( null == subAsset || Str.IsEmpty(subAsset) )
            {
                SetSpriteInternal(currentSprite, sizeRestrictedPending);
            }
            else 
            {
                SetSpriteMultipleInternal(currentSprite, subAsset, sizeRestrictedPending);
            }
        }
    }

    // ------------------------------------------------------------------------
    public void SetSprite( string s, bool setNativeSize = false )
    {
        currentSprite       = s;
        nativeSize          = setNativeSize;
        // A plain request cancels any size check left from an earlier SetSizeRestrictedSprite,
        // because deferred loads read this flag.
        sizeRestrictedPending = false;

        if ( s_SpritesLoaded )
        {
            if ( null == subAsset || Str.IsEmpty(subAsset) )
            {
                SetSpriteInternal(currentSprite);
            }
            else
            {
                SetSpriteMultipleInternal(currentSprite, subAsset);
            }
        }
        else
        {
            // Marks the request as pending so OnEnable or Update performs it once loading is
            // allowed.
            spriteSwapped = false;
        }
    }

    // ------------------------------------------------------------------------
    public void SetSizeRestrictedSprite(string s, bool setNativeSize = false)
    {
        currentSprite = s;
        nativeSize = setNativeSize;
        sizeRestrictedPending = true;

        if (s_SpritesLoaded)
        {
            if (subAsset == null || Str.IsEmpty(subAsset))
            {
                SetSpriteInternal(currentSprite, true);
            }
            else
            {
                SetSpriteMultipleInternal(currentSprite, subAsset, true);
            }
        }
        else
        {
            spriteSwapped = false;
        }
    }

    // ------------------------------------------------------------------------
    void SetSpriteInternal( string s, bool enforceSizeRestrictions = false )
    {
        // Set first so that every exit below, a failed bundle lookup included, counts as handled
        // and Update does not retry the same name each frame.
        spriteSwapped = true;

        if ( null == myImg )
        {
            myImg = GetComponent<Image>();
        }

        if ( null == myImg )
        {
            Debug.LogError(DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSpriteInternal: no Image component found ", this);
            return;
        }

        if ( string.IsNullOrEmpty(s) )
        {
            myImg.sprite = null;
            return;
        }

        Sprite newSprite = DMBundleUtil.LoadAsset<Sprite>(s);
        if ( null == newSprite )
        {
            Debug.LogError( Str.Build(DebugUtil.GetScenePath(gameObject),
                                      ".SpriteSwapper.SetSprite: Failed loading ", s, 
                                      " bundle ", DMBundleUtil.GetBundleNameForAsset(s), " is not loaded"), 
                            this );
            return;
        }

        // On a failed check nothing is shown: UnloadSprite clears currentSprite and the Image, so
        // the previous sprite does not stay visible either.
        if (enforceSizeRestrictions && !MemoryWarningManager.MeetsSizeRestrictions(newSprite.texture))
        {
            Debug.LogError(Str.Build("SpriteSwapper.SetSpriteInternal: The sprite with name \"", newSprite.name, "\" failed to meet size resrictions."));
            UnloadSprite();
            return;
        }

        myImg.sprite    = newSprite;

        // Resizes the Image to the sprite's own pixel size only when the last setter asked for it.
        if ( nativeSize )
        {
            myImg.SetNativeSize();
        }
    }

    // ------------------------------------------------------------------------
    void SetSpriteMultipleInternal( string s, string sub, bool enforceSizeRestrictions = false )
    {
        // Same once-per-request rule as SetSpriteInternal; s names the SpriteAtlas asset and sub
        // names the sprite inside it.
        spriteSwapped = true;

        if ( null == myImg )
        {
            myImg = GetComponent<Image>();
        }

        if ( null == myImg )
        {
            Debug.LogError(DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSpriteInternal: no Image component found ", this);
            return;
        }

        if ( string.IsNullOrEmpty(s) )
        {
            myImg.sprite = null;
            return;
        }

        SpriteAtlas atlas = DMBundleUtil.LoadAsset<SpriteAtlas>(s);
        if ( null == atlas )
        {
            Debug.LogError( Str.Build(DebugUtil.GetScenePath(gameObject),
                                      ".SpriteSwapper.SetSpriteMultipleInternal: Failed loading SpriteAtlas ", s, 
                                      " bundle ", DMBundleUtil.GetBundleNameForAsset(s), " is not loaded"), 
                            this );
            return;
        }

        // An atlas that loads but lacks the named sprite is reported apart from a missing atlas,
        // and both leave the current sprite in place.
        Sprite newSprite    = atlas.GetSprite(sub);
        if ( null == newSprite )
        { 
            Debug.LogError( Str.Build(DebugUtil.GetScenePath(gameObject), 
                                      ".SpriteSwapper.SetSpriteMultipleInternal: Failed loading Sprite ", sub, 
                                      " from SpriteAtlas ", s, 
                                      " bundle ", DMBundleUtil.GetBundleNameForAsset(s), " is not loaded"),
                            this );
            return;
        }

        if (enforceSizeRestrictions && !MemoryWarningManager.MeetsSizeRestrictions(newSprite.texture))
        {
            Debug.LogError(Str.Build("SpriteSwapper.SetSpriteInternal: The sprite with name \"", newSprite.name, "\" failed to meet size resrictions."));
            UnloadSprite();
            return;
        }

        myImg.sprite        = newSprite;

        if ( nativeSize )
        {
            myImg.SetNativeSize();
        }
    }

    // ------------------------------------------------------------------------
    public void UnloadSprite()
    {
		// Cleared first, so the name is dropped even when no Image is found below.
		currentSprite = null;

        if ( null == myImg )
        {
            myImg = GetComponent<Image>();
        }

        if ( null == myImg )
        {
            Debug.LogError(DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSprite: no Image component found ", this);
            return;
        }

        if ( null == myImg.sprite )
        {
            return;
        }

        myImg.sprite = null;        
    }

    // ------------------------------------------------------------------------
    public void SetSprite( Sprite aSprite, bool setNativeSize = false )
    {
		// The sprite comes straight from the caller, so the remembered bundle name is dropped;
		// spriteSwapped is left as it was.
		currentSprite = null;
        nativeSize = setNativeSize;

        if ( null == myImg )
        {
            myImg = GetComponent<Image>();
        }

        if ( null == myImg )
        {
            Debug.LogError(DebugUtil.GetScenePath(gameObject) + ".SpriteSwapper.SetSprite: no Image component found ", this);
            return;
        }
        myImg.sprite = aSprite;

        if ( nativeSize )
        {
            myImg.SetNativeSize();
        }
    }

    // ------------------------------------------------------------------------
    void OnDestroy()
    {
        // Releases the Image's hold on the sprite and the cached component when this object is
        // destroyed.
        if ( null != myImg )
        {
            myImg.sprite = null;
            myImg = null;
        }
    }
}
