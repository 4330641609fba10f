/*
 * Floating damage number that turns to face the main camera every frame, plays its animation once
 * and then destroys itself. setText marks critical hits with a localized prefix line, yellow color
 * and a different font size. While testMode is true, the starting pose is restored and the
 * animation replayed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public partial class DamageCanvas : MonoBehaviour
{
	[SerializeField]private Text textMesh;

	private IEnumerator Start()
	{
		// Saved so test mode can reset the transform before each replay.
		origScale = transform.localScale;
		origPosition = transform.position;
		origEulerAngles = transform.eulerAngles;

		yield return StartCoroutine(playAnimation());
		while (testMode)
		{
			transform.localScale = origScale;
			transform.position = origPosition;
			transform.eulerAngles = origEulerAngles;
			// A zero-duration fade sets the text fully opaque at once, so each replay starts
			// visible.
			transform.GetComponentInChildren<Text>().DOFade(1,0);
			yield return StartCoroutine(playAnimation());
		}
		Destroy(gameObject);
	}

	private void Update()
	{
		transform.rotation = Camera.main.transform.rotation;
	}

	public void setText(string txt,bool isCrit)
	{
		if (isCrit)
		{
			textMesh.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Damage_BonusDamage + "\n" + txt;
			textMesh.color = Color.yellow;
			textMesh.fontSize = 4;
		}
		else
		{
			textMesh.text = txt;
		}
	}
}
