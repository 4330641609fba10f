using UnityEngine;
using UnityEngine.UI;

public partial class MapHeroWindows : MonoBehaviour
{
    /// <summary>
    /// Clears each window's dice roll and flip state so that a reused window does not resume a
    /// previous animation.
    /// </summary>
    public void ResetDiceEventAnimations()
    {
        for(int i = 0; i < m_Windows.Length; i++)
        {
        	m_Windows[i].m_RollingDie = false;
			m_Windows[i].m_FlipTimer = 0;
			m_Windows[i].m_FlipIndex = 0;
        }
    }

	/// <summary>
	/// These lines of code have the effect of making this objects various materials unique.
	/// </summary>
	private void Awake()
	{
		ResetDiceEventAnimations();

		// Create local instances of materials
        for(int i = 0; i < m_Windows.Length; i++)
        {
        	if(m_Windows[i].m_Background != null)
        		m_Windows[i].m_Background.material = Instantiate(m_Windows[i].m_Background.material);

        	if(m_Windows[i].m_LoadingSpinner != null)
        		m_Windows[i].m_LoadingSpinner.gameObject.SetActive(false);
        }
	}
	/// <summary>
	/// The copied materials are not owned by any asset and must be destroyed here, or they stay in
	/// memory.
	/// </summary>
	private void OnDestroy()
	{
        for(int i = 0; i < m_Windows.Length; i++)
        	if(m_Windows[i].m_Background != null)
        		Destroy(m_Windows[i].m_Background.material);
	}
}
