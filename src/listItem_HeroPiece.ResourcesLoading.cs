/*
 * Displays one hero piece with its portrait, quantity, a Spine idle effect skinned by the hero's
 * affinity and an optional alternate background. It can be built from a character or from an item
 * that maps to a character through its token ID. Instantiate loads the prefab and calls Setup, and
 * both Setup overloads cache the character for the click that opens a view-only hero info menu.
 * Animate starts an intro in which Update scales the piece down from six times size, rotates it
 * upright and fades in the tint, then enables the effects.
 */
using UnityEngine;
using Spine.Unity;

public partial class listItem_HeroPiece : MonoBehaviour
{
    public static listItem_HeroPiece Instantiate( GSCharacter c, int quantity, bool showQ=true, bool useAlternateBG=false )
    {
        listItem_HeroPiece hero = Object.Instantiate( Resources.Load<listItem_HeroPiece>( ResourcePaths.LISTITEM_HERO_PIECE_RESOURCES_PATH ) );
        hero.Setup( c, quantity, showQ, useAlternateBG );
        return hero;
    }
    
    public void Setup(GSCharacter c, int quantity, bool showQ=true, bool useAlternateBG=false)
    {
        gameObject.SetActive(true);

        string heroImage;
        // A null character keeps the previous sprite and cached character, and later also skips
        // the skin change.
        if(c!=null)
        {
            m_CachedCharacter = c;
			heroImage = c.image;
            m_Hero.SetSprite( heroImage );
        }

        if(showQ){
            // A quantity of 3 shows as "x3".
            m_Quantity.text = "x"+quantity;
        }else{
            m_Quantity.text = string.Empty;
        }

        // The affinity's position in GSCharacter.affinities picks the skin by position in
        // SKIN_NAMES, so the two lists must share their order and length. An affinity that isn't
        // found gives -1, and the skin is left alone.
        int index = (c == null) ? -1 : GSCharacter.affinities.IndexOf( c.affinity );
        if( index >= 0 )
        {
            SkeletonGraphic skeletonGraphic = m_IdleFX.GetComponentInChildren<SkeletonGraphic>();
            skeletonGraphic.initialSkinName = SKIN_NAMES[ index ];
            // Passing true to Initialize rebuilds the skeleton so the new starting skin takes
            // effect.
            skeletonGraphic.Initialize( true );
        }

        if( m_AlternateBackground != null )
        {
            if( useAlternateBG == true )
            {
                m_AlternateBackground.enabled = true;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }


    }

    public void Setup( GSItem c, string quantity, bool looted, float timer, bool showQ = true, bool useAlternateBG = false)
    {
        gameObject.SetActive(true);

        string heroImage;
        if(c!=null)
        {
            // The item's ID is used as a token ID to find its character, which then feeds the
            // portrait, the affinity skin and the click.
            m_CachedCharacter = GSCharacter.ByTokenID( c.ID );   
			heroImage = m_CachedCharacter.image;
            m_Hero.SetSprite( heroImage );
        }

        if(showQ)
        {
            m_Quantity.text = quantity;
        }
        else
        {
            m_Quantity.text = string.Empty;
        }
        int index = (c == null) ? -1 : GSCharacter.affinities.IndexOf( GSCharacter.ByTokenID( c.ID ).affinity );
        if( index >= 0 )
        {
            SkeletonGraphic skeletonGraphic = m_IdleFX.GetComponentInChildren<SkeletonGraphic>();
            skeletonGraphic.initialSkinName = SKIN_NAMES[ index ];
            skeletonGraphic.Initialize( true );
        }

        // Only a looted item touches the reset panel and greyscale. When looted is false, both
        // stay as they were.
        if(looted)
        {
            m_LootResetPanel.SetActive(true);
            m_ResetTime = timer;
            // The timer text is the raw float from ToString, without time formatting.
            m_ResetTimer.text = timer.ToString();
            m_Desaturater.SetGreyscaled( true );
        }

        if( m_AlternateBackground != null )
        {
            if( useAlternateBG == true )
            {
                m_AlternateBackground.enabled = true;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }


    }

    public void SetHeroImageVisable( bool b )
    {
        if( m_Hero != null )
        {
            // The quantity label is toggled only when m_Hero exists.
            m_Hero.gameObject.SetActive( b );
            m_Quantity.gameObject.SetActive( b );
        }
    }

    public static void Animate( Transform transform, AnimationCurve animationCurve )
    {
        listItem_HeroPiece listItem = transform.GetComponent<listItem_HeroPiece>();

        if( listItem == null )
        {
            return;
        }
        
        if( transform.GetComponent<UIButtonBloop>() != null )
        {
            transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5 ;
        }

        // Resetting the timer means calling Animate again restarts the intro from the start.
        listItem.m_Animating = true;
        listItem.m_Timer = 0;
        listItem.m_AnimationCurve = animationCurve;
    }

    private void Update()
    {
        if( m_Animating == false )
        {
            return;
        }

        m_Timer += Time.deltaTime;
        
        // The curve receives elapsed time over 0.4 seconds, so at 0.2 seconds it is sampled at
        // 0.5. Scale uses LerpUnclamped, so curve values outside 0 to 1 overshoot past normal
        // size. Rotation uses the clamped Lerp from 120 degrees about Z down to 0.
        float normalisedT = m_AnimationCurve.Evaluate( m_Timer / TOTAL_ANIMATION_DURATION );
        transform.localScale = Vector3.LerpUnclamped( Vector3.one * 6, Vector3.one, normalisedT );
        transform.localEulerAngles = Vector3.Lerp( Vector3.forward * 120, Vector3.zero, normalisedT );
        // Alpha rises linearly to full in 0.05 seconds. For example, at 0.025 seconds it is 0.5.
        m_Tint.SetAlpha( Mathf.Clamp01( m_Timer / ALPHA_ANIMATION_DURATION ) );

        // On the first frame past the duration, scale, rotation and alpha snap to their final
        // values so the curve's last sample can't leave them off. The hit and idle effects then
        // switch on.
        if( m_Timer > TOTAL_ANIMATION_DURATION )
        {
            m_AnimationHitFX.SetActive( true );
            m_IdleFX.SetActive( true );
            transform.localScale = Vector3.one;
            transform.localEulerAngles = Vector3.zero;
            m_Tint.SetAlpha( 1.0f );
            m_Animating = false;
        }   
    }

    public void OnClicked()
    {
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>( VillageManager.MenuType.Menu_HeroInfo, delegate( Menu_HeroInfo menu )
        {
            // The menu gets whatever character the last non-null Setup cached. It opens view-only.
            menu.SetupFromStatic( m_CachedCharacter, viewOnly: true );
        });
    }

    #region Private Data Members

    private static readonly float ANIMATION_WAIT_TIME               = 0.35f;
    private static readonly float TOTAL_ANIMATION_DURATION          = 0.4f;
    private static readonly float ALPHA_ANIMATION_DURATION          = 0.05f;

    private static readonly string[] SKIN_NAMES = new string[] { "Black", "Yellow", "Purple", "Red", "Green" };

    #endregion // Private Data Members
}
