/*
 * Shows a turn indicator and a pool of target indicators, all cloned from one prefab. Awake
 * creates the turn indicator hidden and an empty pool. addIndicator places and styles the turn
 * indicator under the acting character. addTargetIndicators hides the whole pool, grows it to fit
 * the targets, then fits one indicator to each target in order. The pool never shrinks: spare
 * indicators just stay hidden until CleanUp destroys everything.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class CharIndicatorManager : MonoBehaviour
{
    public void CleanUp()
    {
        if (turnIndicator != null)
        {
            Destroy(turnIndicator);
        }
        // Nulling the field lets instantiateTurnIndicator's guard pass again and create a fresh
        // indicator.
        turnIndicator = null;

        foreach (GameObject indicator in targetIndicators)
        {
            if (indicator != null)
            {
                Destroy(indicator);
            }
        }
        // With the list emptied, the next addTargetIndicators call rebuilds the pool from scratch.
        targetIndicators.Clear();
    }
    /// <summary>
    /// Places the indicator on the ground at the character, offset by the character collider center
    /// rotated with the character, without any of the collider's height.
    /// </summary>
    /// <param name="battleChar"></param>
    /// <returns></returns>
    private Vector3 CalculateIndicatorPosition(BattleChar battleChar)
    {
        //We zero the y of the collider center because we don't want any of the height
        //contributing to the position of the indicator.
        Vector3 bCCWithOffset = battleChar.characterCollider.center;
        bCCWithOffset.y = 0;
        // Rotating makes the offset follow the character's facing; a center of (0.5, 1, 0) becomes
        // (0.5, 0, 0), and a 180° yaw turns it into (-0.5, 0, 0).
        bCCWithOffset = battleChar.transform.rotation * bCCWithOffset;
        Vector3 worldPositionWithOffset = battleChar.transform.position + bCCWithOffset;
        return worldPositionWithOffset;
    }
    public void addIndicator(BattleCharacter c)
    {
        if (c.isHeroTeam)
        {

            turnIndicator.GetComponent<CharIndicator>().ShowHeroTurn(c.isHeroTeam);
        }
        else
        {
            turnIndicator.GetComponent<CharIndicator>().ShowEnemyTurn(c.isHeroTeam);
        }
        // Scale grows with the collider radius: a radius of 0.5 gives a uniform scale of 1.8.
        turnIndicator.transform.localScale = Vector3.one * (c.GetComponent<BattleChar>().characterCollider.radius + 1.3f);
        
		turnIndicator.transform.position = CalculateIndicatorPosition(c.battleChar);
        // Hero indicators get a rotation of PI and enemy indicators 0.
        turnIndicator.GetComponent<CharIndicator>().SetRotation(c.isHeroTeam ? Mathf.PI : 0);
        turnIndicator.SetActive(true);
    }

    //adds the target indication to each of the targeted characters
    public void addTargetIndicators(ICollection<BattleCharacter> targets, Character character, BattleCharacter targetedCharacter, bool isAoe)
    {
        //Turn off indicators previously used
        hideTargetIndicators();

        // Only new indicators are created: with 5 targets and 3 pooled, 2 are added.
        if (targets.Count > targetIndicators.Count) {
			for (int i = 0, amountLeft = targets.Count - targetIndicators.Count; i < amountLeft; i++) {
				instantiateTargetIndicator();
			}
        }

        int count = 0;
        foreach (BattleCharacter c in targets) {
            BattleChar bc = c.GetComponent<BattleChar>();
            
            // Because of the growth step above, the pool always has an entry for each target
            // index.
            GameObject indicator = targetIndicators[count];
			// The character whose turn it is gets an indicator 0.5 larger than the others.
			float extra = (c ==(BattleManager.Instance().characterTurnManager.activeCharacter)) ?
				0.5f :
				0;
			indicator.transform.localScale = Vector3.one * (bc.characterCollider.radius + extra + 1.3f);

            indicator.transform.position = CalculateIndicatorPosition(c.battleChar);

            // The match is by unitID, so only the targeted unit gets a selected style. Other
            // targets show a team-specific unselected style when the attack is AoE, and a shared
            // style otherwise.
            if (c.character.unitID != targetedCharacter.character.unitID)
            {
                if (isAoe)
                {
                    if (c.isHeroTeam)
                    {
                        indicator.GetComponent<CharIndicator>().ShowHeroUnselected(c.isHeroTeam);
                    }
                    else
                    {
                        indicator.GetComponent<CharIndicator>().ShowEnemyUnselected(c.isHeroTeam);
                    }
                }
                else
                {
                    indicator.GetComponent<CharIndicator>().ShowCharacterUnselected(c.isHeroTeam);
                }

            }
            else
            {
                if (c.isHeroTeam)
                {
                    indicator.GetComponent<CharIndicator>().ShowHeroSelected(c.isHeroTeam);
                }
                else
                {
                    indicator.GetComponent<CharIndicator>().ShowEnemySelected(c.isHeroTeam);
                }
            }
            // Passing true also searches inactive children, which matters because the indicator
            // stays inactive until it is shown below.
            Billboard billboard = indicator.GetComponentInChildren<Billboard>(true);
            billboard.m_Origin = c.transform;

            indicator.name = "Target Indicator (" + c.gameObject.name + ")";
            float isDamageModifier = character.GetAffinityDamageModifier(c.character);
            if (bc.midMarker != null)
            {
                billboard.m_OffsetFromOrigin = c.transform.rotation * bc.characterCollider.center;
                // For example, a midMarker local z of 0.4 with scale (2, 1, 3) gives a distance of
                // 0.4 × 3 = 1.2.
                billboard.m_DistanceFromOrigin = bc.midMarker.localPosition.z * Mathf.Max(c.transform.localScale.x, c.transform.localScale.z);
            }

            indicator.SetActive(true);
            count++;
        }

    }

    private void instantiateTargetIndicator()
    {
        GameObject indicator = Instantiate(indicatorPrefab);
        indicator.name = "Test Target Indicator";
        // New pool entries start hidden and are shown only when assigned to a target.
        indicator.SetActive(false);
        targetIndicators.Add(indicator);
    }

    private void instantiateTurnIndicator()
    {
		if(turnIndicator != null){
			return;
		}
        turnIndicator = Instantiate(indicatorPrefab);
        turnIndicator.name = "Turn Indicator";
        turnIndicator.GetComponent<CharIndicator>().ShowHeroTurn(false);
    }

    public void hideTurnIndicator()
    {
        turnIndicator.SetActive(false);
    }

    public void hideTargetIndicators()
    {
		if (targetIndicators == null) {
			return;
		}

        foreach (GameObject c in targetIndicators)
        {
            c.SetActive(false);
        }
    }

    void Awake()
    {
        // The turn indicator must exist before it is hidden, because hideTurnIndicator
        // dereferences it.
        instantiateTurnIndicator();
        hideTurnIndicator();
        targetIndicators = new List<GameObject>();
    }
}
