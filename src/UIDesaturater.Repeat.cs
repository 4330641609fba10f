/*
 * Switches a set of UI graphics between their own materials and a greyscale material copy, and
 * drops Text alpha to 0.65 while greyscaled. SetDesaturated adds the component on demand. The
 * first SetGreyscaled call runs Init, which loads the material and caches the graphics, either
 * from this object or from all children including inactive ones. Original materials are remembered
 * by array index.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public partial class UIDesaturater : MonoBehaviour
{
	public static void SetDesaturated(GameObject gameObject, bool desaturated)
	{
		UIDesaturater deSaturater = gameObject.GetComponent<UIDesaturater>();
		if (deSaturater == null)
			deSaturater = gameObject.AddComponent<UIDesaturater>();

		deSaturater.SetGreyscaled(desaturated);
	}

	private void Init()
	{
		if (greyScaledMaterial == null)
			greyScaledMaterial = Material.Instantiate(Resources.Load("UI/Materials/Mat_Greyscale") as Material);

		if (includeChildren)
			elements = GetComponentsInChildren<MaskableGraphic>(true);
		else
			elements = GetComponents<MaskableGraphic>();
	}

	public void SetGreyscaled(bool greyscale)
	{
		if (elements == null)
			Init();

		for (int index = 0; index < elements.Length; ++index)
		{
			if (childrenToIgnore.Contains(elements[index]))
				continue;

			// Stored only once per index, so later calls never record the greyscale material as an
			// original.
			if (elements[index].material != null && !originalMaterials.ContainsKey(index))
				originalMaterials.Add(index, elements[index].material);

			if (!greyscale && originalMaterials.ContainsKey(index))
			{
				if (elements[index] != null && elements[index].material != null && originalMaterials[index] != null)
					elements[index].material = originalMaterials[index];
			}
			else
			{
				// Reached when greyscaling, or when restoring an element with no stored original;
				// in that case the material is cleared to null.
				if (elements[index] != null && elements[index].material != null)
					elements[index].material = greyscale ? greyScaledMaterial : null;
			}

			if (elements[index].GetType() == typeof(Text))
			{
				(elements[index] as Text).color = !greyscale ? new Color(elements[index].color.r, elements[index].color.g, elements[index].color.b, 1f) : new Color(elements[index].color.r, elements[index].color.g, elements[index].color.b, 0.65f);
			}
		}
	}
}
