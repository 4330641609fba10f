/*
 * Activates the first amount star tokens, hides the rest, and returns how many were activated.
 */
using UnityEngine;

public partial class SummonDynamicStar : MonoBehaviour
{
	public int Init(int amount)
	{
		int realAmount = 0;
		for (int i = 0; i < m_Tokens.Count; i++)
		{
			if (i < amount)
				realAmount++;
			m_Tokens[i].SetActive(i < amount);
		}

		return realAmount;
	}
}
