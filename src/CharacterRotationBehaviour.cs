/*
 * Spins three character models along curve-driven paths, each loaded at random from static
 * character data and cut down to display-only skinned meshes with a shared material. Update waits
 * out a start timer and then calls Initialize. Each frame after that, it gives every model a phase
 * offset by a third of the period and passes that 0–1 phase to UpdateObject, which places, turns,
 * scales and blends the model. When m_SpinsUntilReveal is set, a fourth model is built with its
 * original materials saved in mRevealMaterials. After that many spins it glides to mid-path, ramps
 * its reveal shader value, and then gets those materials back.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public partial class CharacterRotationBehaviour : MonoBehaviour
{
	private void Initialize()
	{
		// Destroys models from an earlier Initialize; entries can be null because SetUpCharacter
		// returns null when no asset loads.
		foreach (Transform trans in mObjects)
		{
			if (trans != null)
			{
				Destroy(trans.gameObject);
			}
		}

		List<GSCharacter> characterList = GSStaticData<GSCharacter>.data.Values.ToList();

		// Sorting by a random key shuffles the list, and the random start index is where
		// SetUpCharacter begins walking forward through it.
		characterList = characterList.OrderBy(x => UnityEngine.Random.value).ToList();
		int i = 0;
		int index = UnityEngine.Random.Range(0, characterList.Count);

		mObjects = new Transform[3];
		for (i = 0; i < mObjects.Length; ++i)
		{
			mObjects[i] = SetUpCharacter(characterList, ref index);
		}

		if (m_SpinsUntilReveal > 0)
		{
			// The reveal model takes the next character after the three spinning ones, and its
			// original materials are appended to mRevealMaterials.
			mRevealObject = SetUpCharacter(characterList, ref index, mRevealMaterials);
		}
	}

    private Transform SetUpCharacter(List<GSCharacter> classList, ref int classIndex, List<Material> oldMats = null)
	{
		// Tries each entry at most once, starting at classIndex and wrapping with the modulo; with
		// 5 entries and classIndex 4, it tries 4, 0, 1, 2, 3. Entries whose asset fails to load
		// are skipped.
		for (int i = 0; i < classList.Count; ++i)
		{
			GSCharacter data = classList[(classIndex + i) % classList.Count];

			GameObject go = DMBundleUtil.LoadAsset<GameObject>(data.resourceName);
			if (go == null)
			{
				continue;
			}
			++classIndex;
			Transform trans = Instantiate(go).transform;

			trans.parent = transform;
			trans.localPosition = Vector3.zero;

			// Removes every script so the copy only displays.
			MonoBehaviour[] monos = trans.GetComponentsInChildren<MonoBehaviour>();
			foreach (MonoBehaviour mono in monos)
			{
				Destroy(mono);
			}

			Renderer[] renderers = trans.GetComponentsInChildren<Renderer>();
			List<Material> tmpMats = new List<Material>(renderers.Length);
			foreach (Renderer rend in renderers)
			{
				// Keeps only SkinnedMeshRenderers; every other renderer is destroyed.
				if (rend.GetType() != typeof(SkinnedMeshRenderer))
				{
					Destroy(rend);
				}
				else
				{
					// The original materials are read before every slot is replaced with
					// m_Material, so their textures and values can be copied onto the new
					// per-renderer instances below.
					Material[] aMats = rend.materials;
					Material[] newMats = new Material[rend.materials.Length];
					for (int x = 0; x < newMats.Length; x++)
					{
						newMats[x] = m_Material;
					}
					rend.materials = newMats;

					for (int x = 0; x < rend.materials.Length; ++x)
					{
						// Picks the texture in order mainTexture, then "_MainTexture", then
						// "_MainTex"; the last property present wins.
						Texture tex = aMats[x].mainTexture;
						if (aMats[x].HasProperty("_MainTexture"))
						{
							tex = aMats[x].GetTexture("_MainTexture");
						}
						if (aMats[x].HasProperty("_MainTex"))
						{
							tex = aMats[x].GetTexture("_MainTex");
						}
						rend.materials[x].SetTexture("_MainTex", tex);
						rend.materials[x].color = aMats[x].color;
						rend.materials[x].SetFloat("_Smoothness", aMats[x].GetFloat("_Smoothness"));
						rend.materials[x].SetFloat("_Metallicity", aMats[x].GetFloat("_Metallicity"));
						rend.materials[x].SetFloat("_Wrap", aMats[x].GetFloat("_Wrap"));
					}

					// Originals are collected in renderer order, which is the order the reveal
					// step in Update hands them back.
					tmpMats.AddRange(aMats);
				}
			}

			if (oldMats != null)
			{
				oldMats.AddRange(tmpMats);
			}

			return trans;
		}

		return null;
    }

    private void UpdateObject(Transform obj, float delta)
    {
        obj.localPosition = new Vector3(m_XCurveScale * m_XCurve.Evaluate(delta), m_YCurveScale * m_YCurve.Evaluate(delta), m_ZCurveScale * m_ZCurve.Evaluate(delta));
        obj.localRotation = Quaternion.Lerp(Quaternion.Euler(15.0f * Vector3.up), Quaternion.Euler(-90.0f * Vector3.up), delta);
        // Finds the highest renderer top above the pivot, divided by the current scale to get the
        // unscaled height.
        float maxTall = 0f;
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderers)
        {
            float tallness = rend.bounds.max.y - obj.position.y;
            tallness /= obj.localScale.y;
            if (tallness > maxTall)
            {
                maxTall = tallness;
            }
        }

        float maxScale = m_MaxScale;
        const float MAX_HEIGHT = 40f;
        // Caps the size so the height stays within 40; with m_MaxScale 10 and height 5, 50 exceeds
        // 40, so maxScale becomes 8.
        if ((maxScale * maxTall) > MAX_HEIGHT)
        {
            maxScale = MAX_HEIGHT / maxTall;
        }
        // The 0.1 floor keeps localScale.y nonzero, because the next call divides by it.
        obj.localScale = Mathf.Max(maxScale * m_ObjectScale.Evaluate(delta), 0.1f) * Vector3.one;

        Material[] matArray = Core.Util.GetMaterials(obj.gameObject, true, true);
        foreach (Material mat in matArray)
        {
            if (mat.HasProperty("_Delta"))
            {
                mat.SetFloat("_Delta", m_BlendInCurve.Evaluate(delta));
            }
        }
    }

    private void Update()
	{
        // Counts down first; Initialize runs on the frame the timer reaches zero or below.
        if (m_StartTimer > 0.0f)
        {
            m_StartTimer -= Time.deltaTime;
            if (m_StartTimer > 0.0f)
            {
                return;
            }
            Initialize();
        }

        float oldTimer = mTimer;
		mTimer += Time.deltaTime;

		float segment = 1.0f / mObjects.Length;
		for (int i = 0; i < mObjects.Length; ++i)
		{
			// With three models, the offsets are -2/3, -1/3 and 0. At mTimer 0, model 0 has rot
			// -0.667, which clamps to delta 0, so each model starts moving only after its offset
			// elapses.
			float rot = mTimer / m_Period + (segment * (i + 1)) - 1.0f;
			float delta = Mathf.Repeat(Mathf.Max(rot, 0.0f), 1.0f);
			// Once past the spin count, each model is parked at phase 0.
			if(m_SpinsUntilReveal > 0 && rot > m_SpinsUntilReveal)
			{
				delta = 0f;
			}

			UpdateObject(mObjects[i], delta);


			Animator anim = mObjects[i].GetComponentInChildren<Animator>();
			if (anim != null)
			{
				float oldRot = oldTimer / m_Period + (segment * (i + 1)) - 1.0f;
				float oldDelta = Mathf.Repeat(Mathf.Max(oldRot, 0.0f), 1.0f);

				// A drop from above 0.9 to below 0.1 means the phase wrapped, so the model just
				// finished a loop.
				if (oldDelta > 0.9f && delta < 0.1f)
				{
					anim.SetBool("select", true);
				}
			}
		}

		// Because segment times Length is 1, finalRot is simply mTimer / m_Period.
		float finalRot = mTimer / m_Period + (segment * mObjects.Length) - 1.0f;
		float finalDelta = Mathf.Repeat(Mathf.Max(finalRot, 0.0f), 1.0f);
		if (m_SpinsUntilReveal > 0 && finalRot > m_SpinsUntilReveal)
		{
			// During the first spin after the reveal, the model moves from phase 0 to 0.5, and
			// after that it holds at 0.5.
			if(finalRot > m_SpinsUntilReveal + 1)
			{
				UpdateObject(mRevealObject, 0.5f);
			}
			else
			{
				UpdateObject(mRevealObject, 0.5f * finalDelta);
			}
			// mRevealTimer is still zero only on the first reveal frame, so the trigger is set
			// once.
			if(Core.Util.Approximately(mRevealTimer, 0.0f))
			{
				Animator anim = mRevealObject.GetComponentInChildren<Animator>();
				if (anim != null)
				{
					anim.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
				}
			}
			mRevealTimer += Time.deltaTime;
			if(mRevealTimer < m_RevealTime)
			{
                Material[] matArray = Core.Util.GetMaterials(mRevealObject.gameObject, true, true);
                foreach (Material mat in matArray)
                {
                    if(mat.HasProperty("_RevealDelta"))
                    {
                        mat.SetFloat("_RevealDelta", Mathf.Clamp01(mRevealTimer / m_RevealTime));
                    }
                }
                
			}
			else if(mRevealMaterials.Count > 0)
			{
				SkinnedMeshRenderer[] rends = mRevealObject.GetComponentsInChildren<SkinnedMeshRenderer>();
				foreach (SkinnedMeshRenderer rend in rends)
				{
                    // Each renderer takes as many saved materials as it has slots, from the front
                    // of the list. Removing them empties the list, so the Count check stops this
                    // after one pass.
                    rend.materials = mRevealMaterials.GetRange(0, rend.materials.Length).ToArray();
                    mRevealMaterials.RemoveRange(0, rend.materials.Length);
				}
			}
		}
	}
}
