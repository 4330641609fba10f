/*
 * Shows a hero piece's sprite and quantity and plays a short drop-in animation. Setup fills it
 * either from a static character or from a token item, and the token item path can also show a
 * looted reset timer in greyscale. Animate only sets flags, which Update advances each frame until
 * it snaps to the final pose and enables the hit and affinity effects. A click opens hero info for
 * the character cached by Setup.
 */
using UnityEngine;
using System;
using Core;

public partial class listItem_HeroPiece : MonoBehaviour
{
    public static readonly float ANIMATION_WAIT_TIME;
    private static readonly float TOTAL_ANIMATION_DURATION;
    private static readonly float ALPHA_ANIMATION_DURATION;

    static listItem_HeroPiece()
    {
        ANIMATION_WAIT_TIME = 0.35f;
        TOTAL_ANIMATION_DURATION = 0.4f;
        ALPHA_ANIMATION_DURATION = 0.05f;
    }

    public static listItem_HeroPiece Instantiate(GSCharacter c, int quantity, bool showQ = true, bool useAlternateBG = false)
    {
        var heroItem = Instantiate(DMBundleUtil.LoadAsset<GameObject>("listItem_HeroPiece"));
        var result = heroItem.GetComponent<listItem_HeroPiece>();
        result.Setup(c, quantity, showQ, useAlternateBG);
        return result;
    }

    public void Setup(GSCharacter c, int quantity, bool showQ = true, bool useAlternateBG = false)
    {
        gameObject.SetActive(true);
        if(c != null)
        {
            m_CachedCharacter = c;
            string image = c.image;
            m_Hero.SetSprite(image);
        }
        
        if (showQ)
        {
            m_Quantity.text = "x" + quantity;
        }
        else
        {
            m_Quantity.text = string.Empty;
        }

        // -1 marks a missing character. Update then logs an error instead of enabling an idle
        // effect.
        m_AffinityIndex = c == null ? -1 : GSCharacter.affinities.IndexOf(c.affinity);
        if(m_AlternateBackground != null)
        {
            if(useAlternateBG)
            {
                m_AlternateBackground.enabled = true;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }
    }
    
    public void Setup(GSItem c, string quantity, bool looted, float timer, bool showQ = true, bool useAlternateBG = false)
    {
        gameObject.SetActive(true);
        if(c != null)
        {
            // The item ID is treated as a hero token ID, and that character supplies the image
            // and, further down, the affinity.
            m_CachedCharacter = GSCharacter.ByTokenID(c.ID);
            string image = m_CachedCharacter.image;
            m_Hero.SetSprite(image);
        }
        
        if (showQ)
        {
            m_Quantity.text = quantity;
        }
        else
        {
            m_Quantity.text = string.Empty;
        }

        m_AffinityIndex = c == null ? -1 : GSCharacter.affinities.IndexOf(GSCharacter.ByTokenID(c.ID).affinity);
        if(looted)
        {
            m_LootResetPanel.SetActive(true);
            m_ResetTime = timer;
            m_ResetTimer.text = timer.ToString();
            m_Desaturater.SetGreyscaled(true);
        }
        if(m_AlternateBackground != null)
        {
            if(useAlternateBG)
            {
                m_AlternateBackground.enabled = true;
            }
            else
            {
                m_AlternateBackground.enabled = false;
            }
        }
    }

    public void SetHeroImageVisable(bool b)
    {
        if(m_Hero != null)
        {
            m_Hero.gameObject.SetActive(b);
            m_Quantity.gameObject.SetActive(b);
        }
    }

    public static void Animate(Transform transform, AnimationCurve animationCurve)
    {
        listItem_HeroPiece heroPiece = transform.GetComponent<listItem_HeroPiece>();
        if(heroPiece == null)
        {
            return;
        }
        
        if(transform.GetComponent<UIButtonBloop>() != null)
        {
            transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5f;
        }

        // Resetting the timer lets a repeated call restart the tween.
        heroPiece.m_Animating = true;
        heroPiece.m_Timer = 0;
        heroPiece.m_AnimationCurve = animationCurve;
    }
    
    private void Update()
    {
        if(!m_Animating)
        {
            return;
        }
        m_Timer += Time.deltaTime;
		
        // The curve gets elapsed time divided by 0.4 s, so after 0.2 s it is evaluated at 0.5.
        // Scale runs from 6x to 1x with LerpUnclamped, so curve values past 1 overshoot, while
        // rotation from 120 degrees on z uses the clamped Lerp.
        float t = m_AnimationCurve.Evaluate(m_Timer / TOTAL_ANIMATION_DURATION);
		
        transform.localScale = Vector3.LerpUnclamped(Vector3.one * 6.0f, Vector3.one, t);
        transform.localEulerAngles = Vector3.Lerp(Vector3.forward * 120, Vector3.zero, t);
		
        // The fade-in is much shorter than the tween: alpha is 0.5 at 0.025 s and full from 0.05
        // s.
        m_Tint.SetAlpha(Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION));

        // Once past the total duration, scale, rotation and alpha are set exactly, because the
        // last curve sample need not land on them.
        if(m_Timer > TOTAL_ANIMATION_DURATION)
        {
            m_AnimationHitFX.SetActive(true);
            // The range check also catches an affinity that has no entry in m_IdleFX.
            if(m_AffinityIndex >= 0 && m_AffinityIndex < m_IdleFX.Length)
            {
                m_IdleFX[m_AffinityIndex].SetActive(true);
            }
            else
            {
                Debug.LogError("listItem_HeroPiece.Setup: No vfx for affinity " + m_AffinityIndex + ".");
            }

            transform.localScale = Vector3.one;
            transform.localEulerAngles = Vector3.zero;
            m_Tint.SetAlpha(1);
			
            m_Animating = false;
        }
    }
    
    public void OnClicked()
    {
        // m_CachedCharacter is only assigned when Setup gets a non-null source. Otherwise the
        // previous value, or null, is passed.
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) =>
        {
            menu.SetupFromStatic(m_CachedCharacter, true);
        });
    }
}
