using UnityEngine;

public partial class SpawnFXBehaviour : MonoBehaviour
{
    public void PlayFX()
    {
        // Spawn our prefab at our own position plus the offset
        var fxGo = GameObject.Instantiate<GameObject>(m_FXPrefab);

        fxGo.transform.position = this.transform.position + m_Offset;

        float lifetime = GameUtil.CalculateEffectLifetime(fxGo, -1.0f);
        GameObject.Destroy(fxGo, lifetime);
    }

    #region Unity Messages

    void OnEnable()
    {
        // See if we should play the fx immediately
        m_Time = m_DelayTimer;
        // A negative delay plays on enable. Afterwards m_Time stays negative, so the effect plays
        // once per enable.
        if (m_Time < 0.0f)
        {
            PlayFX();
        }
    }

    void Update()
    {
        if (m_Time < 0.0f)
        {
            return;
        }

        m_Time -= Time.deltaTime;
        // Fires on the frame the countdown crosses zero, and never again until re-enabled.
        if (m_Time < 0.0f)
        {
            PlayFX();
        }
    }

    #endregion
}
