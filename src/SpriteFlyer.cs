/*
 * Animates reward sprites flying across the UI with DOTween. Every public Create method
 * instantiates quantity items in a loop through listItem_HeroPiece or listItem_GenericItem. Each
 * RectTransform goes to ProcessNewSpawnedObect, which parents it under aParent at its centre at
 * 0.8 scale and starts the animation chosen by FlyerAnimType. Each animation chains a first tween
 * to a timed flight and shrink onto rtTargetPoint, and the shrink's completion destroys the object
 * through SequenceOver.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using I2.Loc;

public partial class SpriteFlyer : MonoBehaviour 
{
	public enum FlyerAnimType { none, BurstAndFlyToPoint, HeroPieceBuyAnim }

	public static void CreateFlyingHeroPiece(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity, GSCharacter c)
	{
		for (int i = 0; i < quantity; i ++)
		{
			RectTransform rt = listItem_HeroPiece.Instantiate (c, quantity, false, false).GetComponent<RectTransform>();
			ProcessNewSpawnedObect (rt, flyAnim, aParent, rtTargetPoint);
		}
	}

	public static void CreateFlyingCurrencySprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity, int currencyType)
	{
		// The roll is an int from 0 to 4, so for currencyType 2 only the item at that index uses
		// the other currency id. With quantity 2 and a roll of 3, none does.
		int sixMix = UnityEngine.Random.Range(0,5);

		for (int i = 0; i < quantity; i ++)
		{
			if(currencyType == 2 && i == sixMix)
			{
					RectTransform rt = listItem_GenericItem.InstantiateAsCurrency (42, 1, false, false, false, 0).GetComponent<RectTransform>();
					ProcessNewSpawnedObect (rt, flyAnim, aParent, rtTargetPoint);
			}
			else
			{
					RectTransform rt = listItem_GenericItem.InstantiateAsCurrency (currencyType, 1, false, false, false, 0).GetComponent<RectTransform>();
					ProcessNewSpawnedObect (rt, flyAnim, aParent, rtTargetPoint);
			}
		}
	}

	public static void CreateStaminaFlyingSprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity)
	{
		for (int i = 0; i < quantity; i ++)
		{
					RectTransform rt = listItem_GenericItem.InstantiateWithSprite ("Ico_Energy", false, false).GetComponent<RectTransform> ();
					ProcessNewSpawnedObect (rt, flyAnim, aParent, rtTargetPoint);
		}
	}

	public static void CreateQuickLootStaminaFlyingSprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity)
	{
		for (int i = 0; i < quantity; i ++)
		{
				RectTransform rt = listItem_GenericItem.InstantiateWithSprite ("UI_Eco_KitsuneToken", false, false).GetComponent<RectTransform> ();

				// Hiding the child Text leaves only the token icon visible in flight.
				Text tCoinAmount = rt.GetComponentInChildren<Text>();
				if(tCoinAmount != null)
				{
					tCoinAmount.enabled = false;
				}

				ProcessNewSpawnedObect (rt, flyAnim, aParent, rtTargetPoint);
		}
	}

	static void ProcessNewSpawnedObect(RectTransform rt, FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint)
	{
		GameObject go = rt.gameObject;
		go.name = "flyingSprite";
		go.transform.SetParent(aParent);
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = new Vector3 (0.8f, 0.8f, 1.0f);
		rt.anchorMax = new Vector2(0.5f, 0.5f);
		rt.anchorMin = new Vector2(0.5f, 0.5f);
		rt.pivot = new Vector2(0.5f, 0.5f);
		rt.anchoredPosition = new Vector2(0, 0);

		// FlyerAnimType.none matches no case: the sprite stays centred and is never destroyed
		// here.
		switch (flyAnim)
		{
		case FlyerAnimType.BurstAndFlyToPoint:
			{
				BurstAndFlyToPoint_NonEnumTest (rt, rtTargetPoint);
				break;
			}
		case FlyerAnimType.HeroPieceBuyAnim:
			{
				HeroPieceBuyAnim (rt, rtTargetPoint);
				break;
			}
		}
	}

	static void BurstAndFlyToPoint_NonEnumTest(RectTransform rt, RectTransform rtTarget)
	{
		// Integer arguments select the int overload, giving an X offset of -2 to 1; Y uses the
		// float overload, within -1.5 to 1.5.
		float randX = UnityEngine.Random.Range(-2, 2);
		float randY = UnityEngine.Random.Range(-1.5f, 1.5f);

		Vector3 burstPos = new Vector3(rt.transform.position.x + (randX), rt.transform.position.y + (randY), rt.transform.position.z);

		// A linear burst of 0.35–0.59 s (an int from 35 to 59 divided by 100); its OnComplete
		// starts the second leg.
		rt.transform.DOMove (burstPos, UnityEngine.Random.Range (35, 60)/ 100f, false).SetEase(Ease.Linear).OnComplete (
			delegate {

				float wait = UnityEngine.Random.Range (10, 50) / 100f;
				// The InExpo move and the scale to 0.5 share wait (0.10–0.49 s), so arrival and
				// shrink end together, and the scale's completion destroys the sprite.
				rt.transform.DOMove (rtTarget.transform.position, wait, false).SetEase (Ease.InExpo);
				rt.transform.DOScale(new Vector3(0.5f, 0.5f, 1f), wait).OnComplete(()=>{
					SequenceOver(rt);
				});
			});
	}

	static void HeroPieceBuyAnim(RectTransform rt, RectTransform rtTarget)
	{
		rt.transform.DORotate (new Vector3 (0f, 180f, 0f), 0.4f);
		rt.transform.DOScale (new Vector3 (1.4f, 1.4f, 1.4f), 0.4f);

		// A move to the current position is a 0.4 s pause that runs beside the half turn on Y and
		// the growth to 1.4 before the flight begins.
		rt.transform.DOMove (rt.transform.position, 0.4f, false).SetEase(Ease.Linear).OnComplete (
			delegate {

				float wait = UnityEngine.Random.Range (10, 50) / 100f;
				rt.transform.DOMove (rtTarget.transform.position, wait, false).SetEase (Ease.InExpo);
				rt.transform.DOScale(new Vector3(0.5f, 0.5f, 1f), wait).OnComplete(()=>{
					SequenceOver(rt);
				});
			});
	}

	static void SequenceOver(RectTransform aTrans)
	{
		Destroy (aTrans.gameObject);
	}
}
