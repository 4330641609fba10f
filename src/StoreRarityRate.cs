/*
 * Works out hero store prices per rarity. StoreRarityRate.ByRarity reads the base, max and
 * exponent properties named by the rarity's suffix. RarityRate.Cost then curves the price between
 * base and max by how many of that class the user bought today, measured against the rarity's
 * daily limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RarityRate {
	public int m_rarity;
	public int m_costMax;
	public float m_costExp;
	public int m_costBase;

	public int Cost(int classID){
		float boughtQ = BlitzHelper.currentUser.dailyShopHero.GetBoughtQ(classID);
		float maxQ = GSStoreHeroRarityDayLimit.ByRarity(m_rarity).maxQ;
		// maxQ of 1 or less gives m_costBase, and boughtQ beyond maxQ-1 pushes the cost past m_costMax.
		float expPct = maxQ > 1 ? Mathf.Pow(boughtQ/(maxQ-1),m_costExp) : 0f;
		// Example: base 20, max 100, exponent 1, maxQ 5 and two bought give (2/4)*80+20 = 60. The
		// cast truncates toward zero.
		int cost = (int)(expPct*(m_costMax-m_costBase)+m_costBase);
		return cost;
	}
}

[System.Serializable]
public class StoreRarityRate  
{
	public static string s_TOKENCOSTMAX = "TokenCostMax";
	public static string s_TOKENCOSTEXP = "TokenCostExp";
	public static string s_TOKENCOSTBASE = "TokenCostBase";

	public static RarityRate ByRarity(int rarity)
	{
		RarityRate retVal = new RarityRate();

		retVal.m_rarity = rarity;
		retVal.m_costMax = GSProperties.ByIdAsInt(GSCharacter.localizeRarityIDSuffix[rarity] + s_TOKENCOSTMAX);
		retVal.m_costExp = GSProperties.ByIdAsFloat(GSCharacter.localizeRarityIDSuffix[rarity] + s_TOKENCOSTEXP);
		retVal.m_costBase = GSProperties.ByIdAsInt(GSCharacter.localizeRarityIDSuffix[rarity] + s_TOKENCOSTBASE);
		return retVal;
	}

	private static Dictionary<int,StoreRarityRate> s_ByRarity = new Dictionary<int, StoreRarityRate>();
}
