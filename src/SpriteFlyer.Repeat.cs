/*
 * Spawns short-lived UI sprites and tweens them with DOTween from the centre of a parent toward a
 * target RectTransform. Each public Create method loops quantity times (zero or less spawns
 * nothing), instantiates one item and hands it to ProcessNewSpawnedObect. That method reparents,
 * centres and scales the item, then picks an animation by FlyerAnimType. Both animations end in a
 * shrink tween whose completion calls SequenceOver to destroy the sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SpriteFlyer : MonoBehaviour
{
	public enum FlyerAnimType { none, BurstAndFlyToPoint, HeroPieceBuyAnim }

	public static void CreateFlyingHeroPiece (FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity, GSCharacter c)
	{
		for( int i = 0; i < quantity; i++ )
		{
			RectTransform rtRand = listItem_HeroPiece.Instantiate (c, quantity ).GetComponent <RectTransform>();	
			ProcessNewSpawnedObect(rtRand, flyAnim, aParent, rtTargetPoint );
		}
    }
	public static void CreateFlyingCurrencySprite (FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity, int currencyType )
	{
		// Integer Range excludes 5, so the roll is 0–4. With quantity 3 and a roll of 4 no DustGem
		// appears, while any quantity of 5 or more gets exactly one.
		int glowingDust = UnityEngine.Random.Range (0, 5);

		for (int i = 0; i < quantity; i++) {
			if (currencyType == (int)DMCommon.eCurrency.Dust && i == glowingDust) {
				RectTransform rt = listItem_GenericItem.InstantiateAsCurrency((int)DMCommon.eCurrency.DustGem ).GetComponent <RectTransform>();
				ProcessNewSpawnedObect (rt, flyAnim, aParent, rtTargetPoint);
			} else {
				RectTransform rt = listItem_GenericItem.InstantiateAsCurrency (currencyType).GetComponent <RectTransform>();
				ProcessNewSpawnedObect (rt, flyAnim, aParent, rtTargetPoint);
			}
			
		}
	}

	public static void CreateStaminaFlyingSprite (FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity )
	{
		for( int i = 0; i < quantity; i++ )
		{
			RectTransform rt = listItem_GenericItem.InstantiateWithSprite("Ico_Energy").GetComponent <RectTransform>();
			ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint );
		}
    }

    public static void CreateQuickLootStaminaFlyingSprite(FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint, int quantity)
    {
        for (int i = 0; i < quantity; i++)
        {
            RectTransform rt = listItem_GenericItem.InstantiateWithSprite("UI_Eco_KitsuneToken").GetComponent<RectTransform>();
            // The token prefab's child Text is hidden so only the icon flies.
            Text text = rt.GetComponentInChildren<Text>();
            if (text != null)
            {
                text.enabled = false;
            }
            ProcessNewSpawnedObect(rt, flyAnim, aParent, rtTargetPoint);
        }
    }

    /// <summary>
    /// With FlyerAnimType.none no tween starts, so nothing here destroys the sprite.
    /// </summary>
    static void ProcessNewSpawnedObect (RectTransform rt, FlyerAnimType flyAnim, Transform aParent, RectTransform rtTargetPoint )
	{
		GameObject fx = rt.gameObject;
		fx.name = "flyingSprite";
		fx.transform.SetParent( aParent );
		fx.transform.localPosition = Vector3.zero;
		fx.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);

		// Centred anchors and pivot with a zero anchored position put the sprite at the centre of
		// aParent, where the burst starts.
		rt.anchorMax = new Vector2(0.5f,0.5f);
		rt.anchorMin = new Vector2(0.5f,0.5f);
		rt.pivot= new Vector2(0.5f,0.5f);
		rt.anchoredPosition = new Vector2(0,0);
		
		switch (flyAnim) {
		case FlyerAnimType.BurstAndFlyToPoint:
			BurstAndFlyToPoint_NonEnumTest (rt, rtTargetPoint);
			break;
		case FlyerAnimType.HeroPieceBuyAnim:
			HeroPieceBuyAnim (rt, rtTargetPoint);
			break;
		}
	}

	static void BurstAndFlyToPoint_NonEnumTest (RectTransform rt, RectTransform rtTarget  )
	{
		//first burst out.
		float randomX = UnityEngine.Random.Range (-2, 2);
		float randomY = UnityEngine.Random.Range (-1.5f, 1.5f);
		// The integer Range overload makes the X offset -2, -1, 0 or 1 world units; Y is a float
		// within ±1.5.
		Vector3 newRandPos = new Vector3 (rt.transform.position.x + randomX, rt.transform.position.y + randomY, rt.transform.position.z);
		// The first leg lasts 0.35–0.59 s, and the flight to the target is only started from its
		// OnComplete.
		rt.DOMove (newRandPos, UnityEngine.Random.Range (35, 60) / 100f ).SetEase (Ease.OutQuart).OnComplete (()=> 
			{
				float secondLeg = UnityEngine.Random.Range (10, 50) / 100f;
				rt.DOMove (rtTarget.transform.position, secondLeg ).SetEase (Ease.InOutQuad);
				// Move and scale share secondLeg (0.10–0.49 s), so the sprite reaches the target
				// as it shrinks to 0.5, and only the scale's completion destroys it.
				rt.DOScale (new Vector3(0.5f, 0.5f, 1.0f), secondLeg ).OnComplete (()=> SequenceOver( rt ));
			});
	}


	static void HeroPieceBuyAnim (RectTransform rt, RectTransform rtTarget  )
	{
		rt.DORotate (new Vector3 (0, 180, 0), 0.4f);
		// Moving to its own position changes nothing, so the tween below is a 0.4 s hold while the
		// half turn and growth to 1.4 play.
		rt.DOScale (new Vector3 (1.4f, 1.4f, 1.4f), 0.4f);
		//first burst out.
		rt.DOMove (rt.transform.position, 0.4f ).SetEase (Ease.OutQuart).OnComplete (()=> 
		{
			float secondLeg = UnityEngine.Random.Range (10, 50) / 100f;
			rt.DOMove (rtTarget.transform.position, secondLeg ).SetEase (Ease.InOutQuad);
			rt.DOScale (new Vector3(0.5f, 0.5f, 1.0f), secondLeg ).OnComplete (()=> SequenceOver( rt ));
		});
	}	
	static void SequenceOver (RectTransform aTrans )
	{
		Destroy( aTrans.gameObject );
	}

}// - end class - 
