/*
 * Tints UI Graphics, Shadows and Outlines by multiplying each one's recorded base color by a tint.
 * Alpha is kept separate on a CanvasGroup. Base colors are stored by instance ID in m_BaseColors,
 * so applying a tint again never compounds. Nested tintables merge each other's base colors before
 * tinting. Update moves cross-fades and alpha fades along in unscaled time, and reapplies the tint
 * whenever m_Tint no longer matches m_CurrentTint.
 */
using UnityEngine;
using DG.Tweening;

public partial class UITintable : MonoBehaviour
{
	public static void SetBaseColor(UnityEngine.UI.Graphic graphic, Color color)
    {
        Color pertinentTintColor = Color.white;

        // Every UITintable on the graphic or its parents, inactive ones included, records the new
        // base color, so later tints start from it.
        UITintable[] tintables = graphic.GetComponentsInParent<UITintable>(true);
        foreach (UITintable tintable in tintables)
        {
            if (!tintable.m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                tintable.m_BaseColors.Add(graphic.GetInstanceID(), color);
            }
            else
            {
                tintable.m_BaseColors[graphic.GetInstanceID()] = color;
            }

            if (tintable.IsCrossFading())
            {
                // When a tintable is cross-fading, a factor is taken from the graphic's current
                // color and the stored base, so the tint in progress is kept. The last
                // cross-fading parent sets it.
                pertinentTintColor = Core.Util.DivideColors(graphic.color, tintable.m_BaseColors[graphic.GetInstanceID()]);
            }
        }

        graphic.color = color * pertinentTintColor;
    }

    public static void SetTint( GameObject gameObject, Color color )
    {
		// Stops with a warning on inactive objects and adds a UITintable when the object has none.
		if (!gameObject.activeInHierarchy)
		{
			Debug.LogWarning(Core.Str.Build(gameObject.name,".UITintable.SetTint: This method does not work on inactive gameobjects."));
			return;
		}

        UITintable tintable = gameObject.GetComponent<UITintable>( );
        if (tintable == null)
        {
            tintable = gameObject.AddComponent<UITintable>( );
        }

        tintable.SetTint( color );
    }

    public CanvasGroup CanvasGroup
    {
        get
        {
            // Gets the CanvasGroup lazily, adding one when the object has none.
            if (m_CanvasGroup == null)
            {
                m_CanvasGroup = gameObject.GetComponent<CanvasGroup>();
            }
            if (m_CanvasGroup == null)
            {
                m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            return m_CanvasGroup;
        }
    }

    public void Reset( )
    {
        // Restores stored base colors on active child Graphics only; Shadows and Outlines keep
        // their tinted colors.
        var graphics = GetComponentsInChildren<UnityEngine.UI.Graphic>();
        foreach (var graphic in graphics)
        {
            if (m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                graphic.color = m_BaseColors[graphic.GetInstanceID()];
            }
        }
    }

    public void AddABitOfRandomColor()
    {
        // Each channel moves by up to 0.1 either way. Update notices that m_Tint changed and
        // applies it next frame.
        m_Tint.r += UnityEngine.Random.Range(-0.1f, 0.1f);
        m_Tint.g += UnityEngine.Random.Range(-0.1f, 0.1f);
        m_Tint.b += UnityEngine.Random.Range(-0.1f, 0.1f);
    }

    public void SetAlpha( float alpha )
    {
        CanvasGroup.alpha = alpha;
    }

    public float GetAlpha()
    {
        return CanvasGroup.alpha;
    }

    public void SetTint(Color tintColor)
    {
        m_Fading = false;
        // Tints with alpha forced to 1 and sends the alpha to the CanvasGroup. For example, (1,
        // 0.5, 0.5, 0.3) multiplies colors by (1, 0.5, 0.5, 1) and sets the group alpha to 0.3. It
        // also cancels any running alpha fade.
        ApplyTint(new Color(tintColor.r, tintColor.g, tintColor.b, 1f));
        SetAlpha(tintColor.a);
    }

    public void StartCrossFade(Color color, float duration, UnityEngine.Events.UnityAction completeAction = null)
    {
        // Applying m_Tint first makes m_CurrentTint equal to it, so the cross-fade starts from the
        // tint currently shown.
        ApplyTint(m_Tint);

        m_CrossFading = true;
        m_OriginTint = m_CurrentTint;
        m_DestinationTint = color;
        m_CrossFadeDuration = duration;
        m_CrossFadeTimer = 0;
        m_CrossFadeCompleteAction = completeAction;
    }

    public void StartFade( float alpha, float duration, UnityEngine.Events.UnityAction completeAction = null )
    {
        m_Fading = true;

        // The fade starts from the CanvasGroup's present alpha.
        m_OriginAlpha = GetAlpha();
        m_DestinationAlpha = alpha;
        m_FadeDuration = duration;
        m_FadeTimer = 0;
        m_FadeCompleteAction = completeAction;
    }

    public void StartFadeOut( float duration, UnityEngine.Events.UnityAction completeAction = null )
    {
        StartFade( 0, duration, completeAction );
    }

    public void StartFadeIn( float duration, UnityEngine.Events.UnityAction completeAction = null )
    {
        StartFade( 1, duration, completeAction );
    }

    public bool IsCrossFading( )
    {
        return m_CrossFading;
    }

    public bool IsFading()
    {
        return m_Fading;
    }

    public void ImmediatelyFinishFade()
    {
        if (m_Fading)
        {
            // The flag is cleared before the callback runs, so the callback can start another
            // fade.
            m_Fading = false;
            SetAlpha(m_DestinationAlpha);

            if (m_FadeCompleteAction != null)
            {
                m_FadeCompleteAction();
                m_FadeCompleteAction = null;
            }
        }
    }

    void ApplyTint(Color tintColor)
    {
        // Both fields are set together, so Update's change check stays quiet after this call.
        m_Tint = tintColor;
        m_CurrentTint = tintColor;

        AddOriginColors();

        UnityEngine.UI.Graphic[] graphics;
        UnityEngine.UI.Shadow[] shadows;
        UnityEngine.UI.Outline[] outlines;
        if (m_ApplyTintToChildren)
        {
            graphics = GetComponentsInChildren<UnityEngine.UI.Graphic>(true);
            shadows = GetComponentsInChildren<UnityEngine.UI.Shadow>(true);
            outlines = GetComponentsInChildren<UnityEngine.UI.Outline>(true);
        }
        else
        {
            graphics = GetComponents<UnityEngine.UI.Graphic>();
            shadows = GetComponents<UnityEngine.UI.Shadow>();
            outlines = GetComponents<UnityEngine.UI.Outline>();
        }

        foreach (var graphic in graphics)
        {
            if (!m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                // The first time a component is seen, its current color becomes its base. With
                // base white and tint (0.5, 0.5, 0.5, 1), the result is half gray, and applying
                // again stays half gray instead of quarter gray.
                m_BaseColors.Add(graphic.GetInstanceID(), graphic.color);
            }
            graphic.color = m_BaseColors[graphic.GetInstanceID()] * tintColor;
        }

        foreach (var shadow in shadows)
        {
            if (!m_BaseColors.ContainsKey(shadow.GetInstanceID()))
            {
                m_BaseColors.Add(shadow.GetInstanceID(), shadow.effectColor);
            }
            shadow.effectColor = m_BaseColors[shadow.GetInstanceID()] * tintColor;
        }

        foreach (var outline in outlines)
        {
            if (!m_BaseColors.ContainsKey(outline.GetInstanceID()))
            {
                m_BaseColors.Add(outline.GetInstanceID(), outline.effectColor);
            }
            outline.effectColor = m_BaseColors[outline.GetInstanceID()] * tintColor;
        }
    }

    void AddOriginColors()
    {
        // Copies only keys missing here, so this tintable's own base colors win over those of
        // children and parents.
        UITintable[] tintablesInChildren = GetComponentsInChildren<UITintable>(true);
        foreach (UITintable tintable in tintablesInChildren)
        {
            foreach (int colorKey in tintable.m_BaseColors.Keys)
            {
                if (!m_BaseColors.ContainsKey(colorKey))
                {
                    m_BaseColors.Add(colorKey, tintable.m_BaseColors[colorKey]);
                }
            }
        }

        UITintable[] tintablesInParents = GetComponentsInParent<UITintable>(true);
        foreach (UITintable tintable in tintablesInParents)
        {
            foreach (int colorKey in tintable.m_BaseColors.Keys)
            {
                if (!m_BaseColors.ContainsKey(colorKey))
                {
                    m_BaseColors.Add(colorKey, tintable.m_BaseColors[colorKey]);
                }
            }
        }
    }

    void Update( )
    {
        if (m_CrossFading)
        {
            // Unscaled time keeps fades running while the time scale is 0. Lerp clamps, so once
            // the timer passes the duration the destination color is applied.
            m_CrossFadeTimer += Time.unscaledDeltaTime;

            Color newColor = Color.Lerp(m_OriginTint, m_DestinationTint, m_CrossFadeTimer / m_CrossFadeDuration);
            ApplyTint(newColor);

            // The callback is cleared after it runs, so it fires once per cross-fade.
            if (m_CrossFadeTimer > m_CrossFadeDuration)
            {
                if (m_CrossFadeCompleteAction != null)
                {
                    m_CrossFadeCompleteAction();
                    m_CrossFadeCompleteAction = null;
                }

                m_CrossFading = false;
            }
        }

        if (m_Fading)
        {
            m_FadeTimer += Time.unscaledDeltaTime;
            float newAlpha = Mathf.Lerp(m_OriginAlpha, m_DestinationAlpha, m_FadeTimer / m_FadeDuration);
            SetAlpha(newAlpha);

            if (m_FadeTimer > m_FadeDuration)
            {
                ImmediatelyFinishFade();
            }
        }

        if (m_Tint != m_CurrentTint)
        {
            ApplyTint(m_Tint);
        }

    }
}
