/*
 * Spawns effect prefabs picked by EffectType from m_effectsList, at a world point or a UI rect's
 * position, and destroys each after lifeTime seconds. Get returns the instance Awake registered
 * and null after OnDestroy.
 */
using System;
using UnityEngine;

public partial class VillageEffects : MonoBehaviour
{
	public static VillageEffects Get()
	{
		return s_Singleton;
	}

	public void InstantiateEffect(EffectType eType, Vector3 worldPos, Vector3 offset = default(Vector3), float lifeTime = 5f)
	{
		GameObject gameObject = null;
		// The enum value is the list index, so each EffectType needs its prefab at that position.
		gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_effectsList[(int)eType]);
		gameObject.transform.position = worldPos + offset;
		UnityEngine.Object.Destroy(gameObject, lifeTime);
		gameObject.gameObject.layer = 5;
		// Only direct children get layer 5; deeper descendants keep theirs.
		for (int i = 0; i < gameObject.gameObject.transform.childCount; i++)
		{
			gameObject.gameObject.transform.GetChild(i).gameObject.layer = 5;
		}
	}

	public void InstantiateUIEffect(EffectType eType, RectTransform targetRect, Vector3 offset = default(Vector3), float lifeTime = 5f)
	{
		GameObject gameObject = null;
		gameObject = UnityEngine.Object.Instantiate<GameObject>(this.m_effectsList[(int)eType]);
		gameObject.name = "UI effect";
		// The effect is not parented to the rect, so it won't follow it.
		gameObject.transform.position = targetRect.transform.position + offset;
		UnityEngine.Object.Destroy(gameObject, lifeTime);
	}

	private void Awake()
	{
		VillageEffects.s_Singleton = this;
	}

	private void OnDestroy()
	{
		VillageEffects.s_Singleton = null;
	}
}
