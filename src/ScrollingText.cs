/*
 * Spawns floating text from the Resources prefab under the object named Canvas. Each frame it
 * moves up at an accelerating speed, fades out, and is destroyed after lifeTime seconds.
 */
using UnityEngine;

public partial class ScrollingText : MonoBehaviour
{

	public static ScrollingText SpawnText(string txt, Color c,int txtSize, float lifeTime)
	{
		GameObject go = (GameObject)Instantiate(Resources.Load("UI/ScrollingText"));
		go.name = "Text_scrolling";
		go.transform.SetParent(GameObject.Find("Canvas").gameObject.transform);
		ScrollingText scrlText = go.GetComponent<ScrollingText>();
		scrlText.Setup (txt, c, txtSize, lifeTime);
		RectTransform rt = go.GetComponent<RectTransform>();
		if (rt!=null) {
			rt.anchoredPosition = Vector2.zero;
			// The anchors and pivot below centre the text on the canvas.
			rt.localPosition = new Vector3(rt.localPosition.x, rt.localPosition.y , -3614);//weird layer issue fix
			rt.anchorMin = new Vector2 (0.5f, 0.5f);
			rt.anchorMax = new Vector2 (0.5f, 0.5f);
			rt.pivot = new Vector2 (0.5f, 0.5f);
			rt.localScale =  new Vector3(1,1,1);
		}
		return scrlText;		
	}

    

	public void Setup(string txt, Color c,int txtSize, float lifeTime)
	{
		m_text.text = txt;
		m_text.color = c;
		m_text.fontSize = txtSize;
		this.lifeTime = lifeTime;
	}

  	void Update () 
  	{
		transform.Translate(0,m_speed*Time.deltaTime,0);
  
		m_speed += m_acceleration *Time.deltaTime;

		// Alpha falls by one unit every 1.8 seconds and stops at zero, independent of lifeTime.
		m_textAlpha -= Time.deltaTime/1.8f ;
		if (m_textAlpha <0 )
			m_textAlpha = 0;

		// Only alpha is replaced, so the colour from Setup is kept.
		m_text.color = new Color(m_text.color.r, m_text.color.g, m_text.color.b, m_textAlpha);

		m_timePassed += Time.deltaTime;
		if (m_timePassed > lifeTime) 
		{
			Destroy(this.gameObject);
		}

  	}
}
