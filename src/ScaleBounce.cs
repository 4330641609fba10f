using UnityEngine;

public partial class ScaleBounce : MonoBehaviour
{
    // Use this for initialization
    void OnEnable()
    {
        // Restarts at scale 1 each time the object is enabled.
        timer = 0;
        SetScale();
    }

    // Update is called once per frame
    void Update()
    {     
        timer += Time.deltaTime;
        SetScale();
    }

    void SetScale()
    {
        if(m_TargetTransforms.Length == 0)
        {
            float destination = 1 / speed; // time travel to go from 1 to scale back to 1
            // The timer wraps at 2/speed; for example, speed 2 gives a 1 second cycle that peaks
            // at 0.5 seconds.
            timer %= destination * 2; //time between intervals

            // The fraction runs 0, then 1 at the midpoint, then back to 0.
            float fraction = 1 - Mathf.Abs(timer - destination) / destination; // fraction traveled based on nearest destination

            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * scaleSize, fraction);
        }
        else
        {
            foreach(Transform tran in m_TargetTransforms)
            {
                float destination = 1 / speed;
                // All targets share one timer and reach the same scale.
                timer %= destination * 2;

                float fraction = 1 - Mathf.Abs(timer - destination) / destination;

                tran.localScale = Vector3.Lerp(Vector3.one, Vector3.one * scaleSize, fraction);
            }
        }

    }
}
