/*
 * Shows one tutorial prefab inside a parent area, with a caption bar. Setup clears whatever was
 * shown before, instantiates the named asset, moves it onto the introTutorial layer, scales it to
 * the parent's width and shows the first caption. When the prefab holds a Spine skeleton, its
 * animation events step through the remaining captions via SpineTextEvent. SetText shows or hides
 * the caption background to match the text.
 */
using System;
using System.Collections.Generic;
using Core;
using Spine;
using Spine.Unity;
using UnityEngine;

public partial class TutorialPrefabScreen : MonoBehaviour
{
    public void Setup(string prefabName, float scale, List<string> text, float prefabTimescale)
    {
        m_TextIndex = 0;
        m_TextList = null;

        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(prefabName);

        // The caption bar is stretched across the bottom of its parent with a bottom-centre pivot,
        // and its image is set to half transparency.
        RectTransform textBackgroundRT = m_TextBackground.GetComponent<RectTransform>();
        textBackgroundRT.anchorMin = new Vector2(0.0f, 0.0f);
        textBackgroundRT.anchorMax = new Vector2(1.0f, 0.0f);
        textBackgroundRT.pivot = new Vector2(0.5f, 0.0f);
        Color color = m_TextBackground.GetComponent<UnityEngine.UI.Image>().color;
        color.a = 0.5f;
        m_TextBackground.GetComponent<UnityEngine.UI.Image>().color = color;

        // Old material instances and children are removed before the null check, so a failed load
        // still leaves the area empty.
        UnloadTextures();
        foreach (Transform child in m_PrefabParent.transform)
        {
            Destroy(child.gameObject);
        }
        Resources.UnloadUnusedAssets();

        if (prefab == null)
        {
            Debug.LogError("TutorialPrefabScreen.Setup: Failed to instantiate prefab " + prefabName + ".");
            return;
        }

        GameObject goInstance = UnityEngine.Object.Instantiate(prefab);
        goInstance.transform.ApplyRecursively((Transform t) =>
        {
            t.gameObject.layer = LayerMask.NameToLayer("introTutorial");
        });
        // Passing false keeps the prefab's local position, rotation and scale, so it sits relative
        // to the new parent.
        goInstance.transform.SetParent(m_PrefabParent.transform, false);

        // The scale factor is a width ratio in screen pixels: an 800-pixel parent and a 400-pixel
        // sprite double the scale. Only the first SpriteRenderer found is measured, and
        // ScreenBoundingBox is used only when there is none.
        Rect parentRect = Core.Util.ScreenRectForRectTransform(m_PrefabParent, null);
        if (goInstance.GetComponentInChildren<SpriteRenderer>() != null)
        {
            Rect rect = ScreenRectForBounds(goInstance.GetComponentInChildren<SpriteRenderer>().bounds, m_PrefabParent.GetComponentInParent<Canvas>());
            goInstance.transform.localScale *= (parentRect.width / rect.width);
        }
        else if (goInstance.GetComponentInChildren<ScreenBoundingBox>() != null)
        {
            Rect rect = ScreenRectForBounds(goInstance.GetComponentInChildren<ScreenBoundingBox>().CalculateBounds(), m_PrefabParent.GetComponentInParent<Canvas>());
            goInstance.transform.localScale *= (parentRect.width / rect.width);
        }

        if (goInstance.GetComponentInChildren<ZoopAnimation>() != null)
        {
            // The object is shrunk and hidden first, and the lookup with true is needed to find it
            // again after deactivation so StartZoop can run on it.
            goInstance.GetComponentInChildren<ZoopAnimation>().gameObject.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            goInstance.GetComponentInChildren<ZoopAnimation>().gameObject.SetActive(false);
            ZoopAnimation.StartZoop(goInstance.GetComponentsInChildren<ZoopAnimation>(true)[0].gameObject, true);
        }

        if (text.Count > 0)
        {
            SetText(text[0]);
        }
        else
        {
            SetText(string.Empty);
        }

        SkeletonAnimation skeletonAnimation = goInstance.GetComponentInChildren<SkeletonAnimation>();
        if (skeletonAnimation != null)
        {
            // The list is kept only for Spine prefabs; otherwise the first caption stays. The
            // index starts at 0, so for captions [a, b] Setup shows a, the first event shows a
            // again, the second shows b, and later events change nothing.
            m_TextList = text;
            skeletonAnimation.state.Event += this.SpineTextEvent;
            skeletonAnimation.timeScale = prefabTimescale;
        }
    }

    public void UnloadTextures()
    {
        var renderers = m_PrefabParent.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            // Reading Renderer.materials yields the renderer's own material instances, which are
            // destroyed immediately here.
            Material[] materials = renderer.materials;

            foreach (Material material in materials)
            {
                UnityEngine.Object.DestroyImmediate(material);
            }
        }
    }

    public void SpineTextEvent(Spine.AnimationState state, int trackIndex, Spine.Event e)
    {
        if (m_TextList != null)
        {
            if (m_TextIndex < m_TextList.Count)
            {
                SetText(m_TextList[m_TextIndex]);
                m_TextIndex += 1;
            }
        }
    }

    public void SetText(string text)
    {
        if(!Str.IsEmpty(text))
        {
            LocUtil.LocalizeAndAssignText(m_Text, text);
        }

        // The background is hidden only for the exact empty string.
        m_TextBackground.SetActive(text != string.Empty);
    }

    private Rect ScreenRectForBounds(Bounds bounds, Canvas canvas)
    {
        // Projects the bounds' max and min corners to screen points; Setup reads only the width,
        // max.x minus min.x.
        Vector2 maxPoint = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, bounds.max);
        Vector2 minPoint = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, bounds.min);
        return new Rect((maxPoint+minPoint)/2.0f, maxPoint-minPoint);
    }
}
