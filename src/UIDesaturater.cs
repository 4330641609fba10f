/*
 * Switches a GameObject's UI graphics, and optionally its children's, between their own materials
 * and one shared greyscale material loaded from Resources. While greyscaled, it also lowers Text
 * alpha to 0.65. SetDesaturated adds the component when it is missing. The first SetGreyscaled
 * call collects the graphics, and their original materials are remembered by index into that
 * array.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UIDesaturater : MonoBehaviour
{
	MaskableGraphic[] elements;
	/// <summary>
	/// Keyed by position in elements, so it depends on the array Init collects once.
	/// </summary>
	Dictionary<int, Material> originalMaterials = new Dictionary<int, Material>();
	/// <summary>
	/// Static, so every desaturater shares one greyscale material instance.
	/// </summary>
	static Material greyScaledMaterial = null;

	[SerializeField] bool includeChildren = true;
	[SerializeField] List<MaskableGraphic> childrenToIgnore = new List<MaskableGraphic>();

	public static void SetDesaturated(GameObject gameObject, bool desaturated)
	{
		UIDesaturater desaturater = gameObject.GetComponent<UIDesaturater>();

		if (desaturater == null)
		{
			desaturater = gameObject.AddComponent<UIDesaturater>();
		}

		desaturater.SetGreyscaled(desaturated);
	}

	void Init() {
		if (greyScaledMaterial == null) {
			greyScaledMaterial = Instantiate(Resources.Load("UI/Materials/Mat_Greyscale") as Material);
		}

		if (includeChildren) {
			// The true argument includes inactive children, so graphics that are hidden now are
			// handled too.
			elements = GetComponentsInChildren<MaskableGraphic> (true);
		} else {
			elements = GetComponents<MaskableGraphic>();
		}
	}

	public void SetGreyscaled(bool greyscale) {
		if (elements == null) {
			Init ();
		}

		for (int i = 0; i < elements.Length; i++) {
			if (childrenToIgnore.Contains (elements [i])) {
				continue;
			}

			// Only the first material seen at an index is stored, so later calls don't record the
			// greyscale material as the original.
			if (elements [i].material != null) {
				if (!originalMaterials.ContainsKey (i)) {
					originalMaterials.Add (i, elements [i].material);
				}
			}

			if (!greyscale && originalMaterials.ContainsKey (i)) {
				if (elements [i] != null && elements [i].material != null && originalMaterials [i] != null) {
					elements [i].material = originalMaterials [i];
				}
			} else {
				if (elements [i] != null && elements [i].material != null) {
					// A graphic with no stored material is set to null, which reverts it to the
					// Graphic's default material.
					elements [i].material = greyscale ? greyScaledMaterial : null;
				}
			}

			// Compensate for the desaturated silhouettes look by reducing the opacity of all texts
			if (elements [i].GetType () == typeof(Text))
				((elements [i] as Text)).color = greyscale ? new Color (elements [i].color.r, elements [i].color.g, elements [i].color.b, 0.65f) : new Color (elements [i].color.r, elements [i].color.g, elements [i].color.b, 1f);
		}
	}
}
