/*
 * Shows a boss name and health bar: initPanel activates and fills it, updatePanel changes only
 * current health, and closePanel hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Core;
using Prime31;

public partial class BossPanelBehaviour : MonoBehaviour
{
	public void initPanel(string name, int hp, int maxHP)
	{
		gameObject.SetActive(true);
		mName.text = name;
		mHealthBar.SetMaximumHealth(maxHP);
		mHealthBar.SetCurrentHealth(hp);
	}
	public void updatePanel(int hp)
	{
		mHealthBar.SetCurrentHealth(hp); 
	}

	public void closePanel()
	{
		gameObject.SetActive(false);
	}
}
