using UnityEngine;

// The fields of Gyroscope: the screen area a drag starts in, the rotation it turns from, and the
// state of a drag and of the coast after it.
public partial class Gyroscope
{
    public RectTransform m_DraggableArea;

    private Quaternion m_OriginRotation;

    // The turn in degrees around the y axis, on top of m_OriginRotation.
    private float m_Angle;

    private bool m_Dragging;
    private float m_PreviousTouchXPosition;

    // A coast runs from m_SourceAngle to m_DestinationAngle over m_CoastDuration seconds.
    private bool m_CoastingAway;
    private bool m_CoastingHome;
    private float m_CoastDuration;
    private float m_SourceAngle;
    private float m_DestinationAngle;
    private float m_Timer;
}
