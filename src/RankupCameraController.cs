/*
 * Plays a rank-up presentation for a character. Setup clones the hero model under this object,
 * frames it with this controller's camera and flashes the screen white. It then starts a coroutine
 * that waits, plays a buff animation, brings in the stars and slides in the stats panel, ending
 * with a UI shake. While enabled it turns off the village canvas raycaster so clicks don't reach
 * the menu behind; disabling restores the raycaster and hands the model back to the hero
 * collection camera. ButtonClose stops the sequence and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

public partial class RankupCameraController : MonoBehaviour
{
	public void Setup (GameObject aGo, Character c, Camera heroCollectionCamera)
	{
		m_HeroCollectionCamera = heroCollectionCamera;
		MenuModelLoader.SetupCamera(aGo, m_Camera);

		// The original position is saved before any shake so Update can restore it.
		m_UIShakeUIOrigAnchoredPosition = m_UIShakeUIElement.anchoredPosition;

		m_Char = c;

		m_Go = Instantiate (aGo);
		m_Go.transform.parent = this.gameObject.transform;
		m_Go.transform.localPosition = Vector3.zero;
		m_Go.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		m_Go.transform.localEulerAngles = new Vector3 (0.0f, 301.0f, 0.0f);

		SkinnedMeshRenderer[] rs = m_Go.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		for (int i = 0; i < rs.Length; ++i) {
			SkinnedMeshRenderer r = rs [i];
			r.enabled = true;
		}

		StartCoroutine (AnimateStatsIn ());

		StartUIFlash ();

		m_StarParentOrigPos = m_StarParent.transform.localPosition;
		for (int i = 0; i < m_3DStars.Length; ++i) {
			m_3DStars [i].SetActive (false);
		}

		if (GameObject.FindObjectOfType<VillageEffects> () != null) {
			Vector3 pos = m_Go.transform.position;
			VillageEffects.Get().InstantiateEffect(VillageEffects.EffectType.FX_Magic_RankUp, new Vector3 (pos.x, pos.y, pos.z), default(Vector3), 18f);
		}
		m_Stars.SetStars (c.rank + 1, 6, false);
	}

	public void ButtonClose()
	{
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		StopAllCoroutines ();
		Destroy (this.gameObject );
	}

	void StartUIFlash()
	{
		m_WhiteFlash.gameObject.SetActive (true);
		m_WhiteFlash.color = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		
		m_WhiteFlash.DOColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), m_WhiteFlashFadeTime );		
	}

	void StartUIShake()
	{
		AudioManager.Instance.PlaySoundAndForget ("ui_character_rankup_rumble", false);

		// Update counts m_UIShakeVar1 down from 0.5 seconds to end the shake and counts
		// m_UIShakeVar2 up as the elapsed time.
		m_UIShakeVar1 = 0.5f;
		m_UIShakeVar2 = 0.0f;
	}

	IEnumerator AnimateStatsIn()
	{
		float origTime = Time.time;

		var sound = AudioManager.Instance.PlaySound("ui_character_rankup", 0f, false);
		// Waits m_WaitForAnimTime seconds, or until the left mouse button is held, which fades the
		// sound out and skips ahead.
		while (Time.time - origTime < m_WaitForAnimTime)
		{
			if(Input.GetMouseButton(0))
			{
				if(sound.ActingVariation != null)
				{
					sound.ActingVariation.FadeOutNow(2.0f);
				}
				break;
			}
			yield return null;
		}

		Animator anim = m_Go.GetComponentInChildren<Animator>( );
		if (anim != null) {
			anim.SetBool (BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
		}

		m_RankupPopup.Setup (m_Char);

		//Activate stars anim
		m_StarParent.transform.localPosition = m_StarParentAnimPos;
		// The stars take 1.97 seconds to return to their original position, then the stats panel
		// slides in over 0.65 seconds and StatsPopinFinish starts the shake and the stats
		// animation.
		m_StarParent.transform.DOLocalMove (m_StarParentOrigPos, 1.97f).OnComplete (() =>
		{
			m_MenuStats.DOAnchorPos(new Vector2(-97.0f, -80.0f), 0.65f).OnComplete(StatsPopinFinish);
		});
		yield return null;
	}

	void StatsPopinFinish()
	{
		StartUIShake();
		m_RankupPopup.StartStatsAnim ();
	}

	void OnEnable()
	{
		if ( VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>() != null) {
			VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>().GetComponent<GraphicRaycaster>().enabled = false;
		}
	}

	void OnDisable()
	{
		if (VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>() != null) {
			VillageManager.Instance.m_villageMain.GetComponentInParent<Canvas>().GetComponent<GraphicRaycaster>().enabled = true;
		}
		if(VillageManager.TryGetMenu<menu_HeroCollections>() != null)
			VillageManager.TryGetMenu<menu_HeroCollections>().StartWhiteFlash();
		if (m_Go != null && m_HeroCollectionCamera != null) {
			MenuModelLoader.SetupCamera(m_Go, m_HeroCollectionCamera);
		}
	}

	void Update()
	{
		if (m_UIShakeVar1 > 0.0f) {
			m_UIShakeVar2 += Time.deltaTime;
			m_UIShakeVar1 -= Time.deltaTime;

			// For the first 0.15 seconds the random offsets add up frame by frame. After that each
			// frame resets to the origin before jittering, so the element moves at most one offset
			// away.
			if (m_UIShakeVar2 > 0.15f) {
				m_UIShakeUIElement.anchoredPosition = m_UIShakeUIOrigAnchoredPosition;
			}

			// Random.Range with ints excludes the upper bound, so each step is between -10 and 9
			// units.
			m_UIShakeUIElement.anchoredPosition = new Vector2 ( m_UIShakeUIElement.anchoredPosition.x, m_UIShakeUIElement.anchoredPosition.y + Random.Range( -10, 10)  );

			// The final frame snaps back, so the element ends where it started.
			if (m_UIShakeVar1 <= 0.0f) {
				m_UIShakeUIElement.anchoredPosition = m_UIShakeUIOrigAnchoredPosition;
			}
		}
	}
}
