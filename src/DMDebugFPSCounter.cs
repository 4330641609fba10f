using UnityEngine;

// The dev menu's frame rate counter: the frames per second over each second of real time.
public class DMDebugFPSCounter : MonoBehaviour
{
    public float fps;

    private int m_Frames;
    private float m_Elapsed;

    private void Update()
    {
        m_Frames++;
        m_Elapsed += Time.unscaledDeltaTime;
        if (m_Elapsed >= 1f)
        {
            fps = m_Frames / m_Elapsed;
            m_Frames = 0;
            m_Elapsed = 0f;
        }
    }
}
