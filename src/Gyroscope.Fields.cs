using UnityEngine;

// The turning of a hero model by dragging: the screen area that takes drags, the model's rotation at
// start, the current angle, and the state of a drag and of the coast after it.
public partial class Gyroscope
{
	public RectTransform m_DraggableArea;

	private Quaternion m_OriginRotation;
	private float m_Angle;
	private bool m_Dragging;
	private float m_PreviousTouchXPosition;
	private bool m_CoastingAway;
	private bool m_CoastingHome;
	private float m_Timer;
	private float m_CoastDuration;
	private float m_SourceAngle;
	private float m_DestinationAngle;
}
