/*
 * Lays out RectTransforms as a horizontal carousel centred on a fractional position, m_WholeIndex
 * plus m_DeltaIndex, and scales each element by its distance from that centre. Each Update reads
 * pointer input, then follows a drag, coasts by interpolating from m_CoastFromIndex to
 * m_CoastToIndex over m_CoastingDuration, or stays stopped, and finally repositions every element.
 * A release turns averaged drag velocity into a target index with a sticky threshold, and
 * ScrollToIndex and SnapToIndex start the same kind of coast from code. Segment width reads
 * m_MenuElements[m_WholeIndex], so an element array must be set before any scrolling.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public partial class CarouselMenu : MonoBehaviour
{
    /// <summary>
    /// These four properties are snapshots, taken in Awake, of the inspector scale and spacing
    /// values, so other code can still read the starting values after the live fields change.
    /// </summary>
    public float m_OriginalMinScale
    {
        get;
        private set;
    }

    public float m_OriginalMaxScale
    {
        get;
        private set;
    }

    public float m_OriginalSpacing
    {
        get;
        private set;
    }

    public float m_OriginalSpacingAdjustment
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Stores the elements and an optional callback that UpdateIndex fires each time it moves
    /// m_WholeIndex by one step, then runs Update once so the elements are placed immediately.
    /// </summary>
    public void Setup( RectTransform[] elements, UnityAction<int> indexUpdateAction = null )
    {
        m_MenuElements = elements;
        m_IndexUpdateAction = indexUpdateAction;
        
        Update();
    }

    public void ScrollToIndex( int index, bool overrideLock = false, UnityAction<int> completeAction = null, float? duration = null )
    {
        // While locked, the call is ignored unless overrideLock is set. If the index already
        // equals the current index (the coast target while coasting), the completion action runs
        // at once. Out-of-range indices are clamped only after that check.
        if ( m_Locked && !overrideLock )
        {
            return;
        }

        if ( index == GetCurrentIndex() )
        {
            if ( completeAction != null )
            {
                completeAction( index );
            }

            return;
        }
        
        index = Mathf.Clamp( index, 0, m_MenuElements.Length - 1 );
        
        m_ScrollCompleteAction = completeAction;

        m_InDrag = false;
        m_Stopped = false;
        m_Coasting = true;
        m_CoastingTimer = 0;

        float distance = Mathf.Abs( index - m_WholeIndex - m_DeltaIndex ) * CalculateSegmentWidth();

        // Segment widths cancel, so the duration is 2 × indices / SCROLLING_SPEED, capped by the
        // given duration or MAX_SCROLL_DURATION; for example, 3 indices away gives 1.2 s, capped
        // to 1.0 s.
        m_CoastingDuration = Mathf.Min( 2 * distance / ( SCROLLING_SPEED * CalculateSegmentWidth() ), 
                                        ( null == duration ? MAX_SCROLL_DURATION : duration.Value ) );
        
        m_CoastFromIndex = Mathf.Clamp( m_WholeIndex + m_DeltaIndex, 0, m_MenuElements.Length - 1 );
        m_CoastToIndex = index;
    }

    public void SnapToIndex( int index )
    {
        // The near-zero duration is exceeded by the next frame's deltaTime, so the Update below
        // finishes the coast and places the elements this frame.
        ScrollToIndex( index, overrideLock: true, duration: Core.Util.EPSILON );
        
        // need to update positions since it is also called in Update()
        Update();
    }

    public void Lock()
    {
        m_Locked = true;
    }

    public void Unlock()
    {
        m_Locked = false;
    }

    public bool IsLocked()
    {
        return m_Locked;
    }

    public bool IsStopped()
    {
        return m_Stopped;
    }

    public int GetCurrentIndex()
    {
        // While coasting, the destination is reported, so callers see the target before the
        // animation ends.
        if ( m_Coasting )
        {
            return m_CoastToIndex;
        }

        return m_WholeIndex;
    }

    private partial class Velocity
    {
        /// <summary>
        /// Copies speed and direction; used to snapshot the drag velocity into history and as the
        /// start of the release average.
        /// </summary>
        public Velocity( Velocity original )
        {
            m_Speed = original.m_Speed;
            m_Direction = original.m_Direction;
        }

        /// <summary>
        /// Splits a signed velocity into magnitude and sign; below EPSILON, the direction is not
        /// set by this constructor.
        /// </summary>
        public Velocity( float velocity )
        {
            m_Speed = Mathf.Abs( velocity );
            if ( m_Speed > Core.Util.EPSILON )
            {
                m_Direction = Mathf.Sign( velocity );
            }
        }

        public void Clear()
        {
            m_Speed = 0;
            m_Direction = 0;
        }
    }
    
    private void Awake()
    {
        m_OriginalMaxScale = m_MaxScale;
        m_OriginalMinScale = m_MinScale;
        m_OriginalSpacing = m_Spacing;
        m_OriginalSpacingAdjustment = m_SpacingAdjustment;
    }

    private bool ValidMousePosition()
    {
        // Input counts only when the pointer is inside this carousel's screen rect and not over an
        // element that intercepts input.
        return Core.Util.ScreenRectForRectTransform( GetComponent<RectTransform>() ).Contains( Input.mousePosition )
                                                        && !Core.UI.InterceptInputBehaviour.IgnoreInput( Input.mousePosition );
    }

    private float CalculateSegmentWidth()
    {
        // Distance in canvas units between neighbouring elements: a fraction of screen width plus
        // a fixed adjustment, divided by the canvas scale.
        return ( m_Spacing * Screen.width + m_SpacingAdjustment ) / Core.Util.GetCanvasScale( m_MenuElements[m_WholeIndex] );
    }

    private float CalculateOffset( int index )
    {
        // Signed distance in elements from the fractional centre; for example, index 2 with centre
        // 1.3 gives 0.7.
        float offset = index - ( m_WholeIndex + m_DeltaIndex );
        return offset;
    }

    private void TouchStart()
    {
        if ( !ValidMousePosition() )
        {
            return;
        }

        m_InDrag = true;
        m_Coasting = false;
        m_TouchPosition = Input.mousePosition;
    }

    /// <summary>
    /// Forward motion rounds up after subtracting STICKY_INDEX_DISTANCE, so passing a boundary by
    /// less than 0.07 doesn't count; centre 1.0 plus 1.05 segments gives ceil(1.98) = 2. Backward
    /// motion mirrors this, and with no direction the carousel moves to a neighbour only when the
    /// offset exceeds the sticky distance.
    /// </summary>
    private int CalculateFinalIndex( float distance, float direction )
    {
        float currentIndex = m_WholeIndex + m_DeltaIndex;

        if ( direction > Core.Util.SUPER_LOW_PRECISION_EPSILON )
        {
            int finalIndex = Mathf.CeilToInt( currentIndex + ( distance / CalculateSegmentWidth() ) - STICKY_INDEX_DISTANCE );
            return Mathf.Clamp( finalIndex, 0, m_MenuElements.Length - 1 );
        }
        else if ( direction < -Core.Util.SUPER_LOW_PRECISION_EPSILON )
        {
            int finalIndex = Mathf.FloorToInt( currentIndex - ( distance / CalculateSegmentWidth() ) + STICKY_INDEX_DISTANCE );
            return Mathf.Clamp( finalIndex, 0, m_MenuElements.Length - 1 );
        }
        else
        {
            if ( m_DeltaIndex > STICKY_INDEX_DISTANCE )
            {
                return Mathf.Clamp( Mathf.CeilToInt( currentIndex ), 0, m_MenuElements.Length - 1 );
            }
            else if ( m_DeltaIndex < -STICKY_INDEX_DISTANCE )
            {
                return Mathf.Clamp( Mathf.FloorToInt( currentIndex ), 0, m_MenuElements.Length - 1 );
            }
            else
            {
                return m_WholeIndex;
            }
        }
    }

    private void TouchRelease()
    {
        if ( !m_InDrag )
        {
            return;
        }

        m_InDrag = false;
        m_Coasting = true;
        m_CoastingTimer = 0;

        Velocity finalVelocity = new Velocity( m_Velocity );

        // Adds the speeds of history entries moving in the same direction as the current velocity.
        // The divisor is always AVERAGE_VELOCITY_FRAME_COUNT + 1, so skipped or missing samples
        // lower the average.
        foreach ( Velocity velocity in m_VelocityHistory )
        {
            if ( !Core.Util.Approximately( finalVelocity.m_Direction, velocity.m_Direction ) )
            {
                continue;
            }
            
            if ( Core.Util.Approximately( finalVelocity.m_Direction, 0 ) )
            {
                finalVelocity.m_Direction = velocity.m_Direction;
            }

            finalVelocity.m_Speed += velocity.m_Speed;
        }

        finalVelocity.m_Speed /= ( AVERAGE_VELOCITY_FRAME_COUNT + 1 );

        m_VelocityHistory.Clear();
        m_Velocity.Clear();

        // Deceleration grows with speed but has a floor measured in segments, and distance =
        // v²/(2a). For example, speed 400 with width 100 gives max(1600, 1500) = 1600, so the
        // distance is 50, half a segment.
        float deceleration = Mathf.Max( finalVelocity.m_Speed * DECELERATION_COEFFICIENT, MIN_DECELERATION * CalculateSegmentWidth() );

        float distance = ( finalVelocity.m_Speed * finalVelocity.m_Speed ) / ( 2 * deceleration );
        int finalIndex = CalculateFinalIndex( distance, finalVelocity.m_Direction );

        // Coasting speed in segments per second is clamped to 2–6, and the duration is the
        // segments still to travel divided by it; for example, 1.5 segments at 3 takes 0.5 s.
        float normalizedCoastingSpeed = Mathf.Clamp( finalVelocity.m_Speed / CalculateSegmentWidth(), MIN_NORMALIZED_COASTING_SPEED, MAX_NORMALIZED_COASTING_SPEED );

        distance = Math.Abs( ( finalIndex - m_WholeIndex ) - m_DeltaIndex );
        m_CoastingDuration = distance / normalizedCoastingSpeed;

        m_CoastFromIndex = m_WholeIndex + m_DeltaIndex;
        m_CoastToIndex = finalIndex;
    }

    private void UpdateDrag()
    {
        // History is kept newest-first and capped at AVERAGE_VELOCITY_FRAME_COUNT entries; it
        // records the previous frame's velocity before that velocity is replaced.
        m_VelocityHistory.Insert( 0, new Velocity( m_Velocity ) );

        if ( m_VelocityHistory.Count > AVERAGE_VELOCITY_FRAME_COUNT )
        {
            m_VelocityHistory.RemoveAt( m_VelocityHistory.Count - 1 );
        }

        if ( ValidMousePosition() )
        {
            // Moving the pointer left gives a positive offset, which increases m_DeltaIndex toward
            // higher indices.
            float offset = ( m_TouchPosition.x - Input.mousePosition.x ) / Core.Util.GetCanvasScale( m_MenuElements[m_WholeIndex] );
            m_Velocity = new Velocity( offset * DRAG_TO_VELOCITY_COEFFICIENT / Time.deltaTime );

            if ( !Core.Util.Approximately( offset, 0 ) )
            {
                m_Stopped = false;
                m_Coasting = false;
            }
        }
        else
        {
            // Outside the valid area, the drag continues but adds no velocity.
            m_Velocity = new Velocity( 0 );
        }

        m_TouchPosition = Input.mousePosition;
    }

    private void HandleInput()
    {
        if ( m_Locked )
        {
            m_InDrag = false;
            return;
        }

        // Release is checked first, so a frame that both presses and releases ends the drag. A
        // drag starts only after a held pointer moves more than LOW_PRECISION_EPSILON from where
        // it was pressed.
        if ( Input.GetMouseButtonUp( 0 ) )
        {
            TouchRelease();
        }
        else if ( Input.GetMouseButtonDown( 0 ) )
        {
            m_TouchPosition = Input.mousePosition;
        }
        else if ( !m_InDrag && Input.GetMouseButton( 0 ) && Vector3.Distance( Input.mousePosition, m_TouchPosition ) > Core.Util.LOW_PRECISION_EPSILON )
        {
            TouchStart();
        }
        else if ( m_InDrag )
        {
            UpdateDrag();
        }
    }

    private void UpdateIndex()
    {
        float distance = m_Velocity.m_Speed * Time.deltaTime;
        // The fractional centre moves by velocity. At either end, motion past the edge is stopped
        // by zeroing both the offset and the speed.
        m_DeltaIndex += ( distance * m_Velocity.m_Direction ) / CalculateSegmentWidth();

        if ( m_WholeIndex == 0 && m_DeltaIndex < 0 )
        {
            m_DeltaIndex = 0;
            m_Velocity.m_Speed = 0;
        }
        else if ( m_WholeIndex == m_MenuElements.Length - 1 && m_DeltaIndex > 0 )
        {
            m_DeltaIndex = 0;
            m_Velocity.m_Speed = 0;
        }
        
        // Once the offset reaches about one segment, it is folded into m_WholeIndex; for example,
        // 1.02 becomes whole + 1 with 0.02 left.
        if ( Mathf.Abs( m_DeltaIndex ) > 1 - Core.Util.EPSILON )
        {
            int direction = (int)Mathf.Sign( m_DeltaIndex );
            m_DeltaIndex -= direction;
            m_WholeIndex += direction;

            if ( m_IndexUpdateAction != null )
            {
                m_IndexUpdateAction( m_WholeIndex );
            }
        }
    }

    private void UpdatePositions()
    {
        if ( m_MenuElements == null )
        {
            return;
        }

        for ( int i = 0; i < m_MenuElements.Length; i++ )
        {
            float offset = CalculateOffset( i );
            Vector3 position = m_MenuElements[i].anchoredPosition;
            position.x = offset * CalculateSegmentWidth();
            m_MenuElements[i].anchoredPosition = position;

            float halfCount = m_MenuElements.Length / 2f;
            // Scale falls from m_MaxScale at the centre to m_MinScale at half the element count
            // away, shaped by m_ScaleExponent; with 5 elements, offset 1.25 gives (1 −
            // 0.5)^exponent.
            float normalized = Mathf.Pow( 1 - Mathf.Clamp01( Mathf.Abs( offset ) / halfCount ), m_ScaleExponent );
            m_MenuElements[i].localScale = Vector3.one * Mathf.Lerp( m_MinScale, m_MaxScale, normalized );
        }
    }

    static CarouselMenu()
    {
        // SCROLLING_SPEED and MIN_DECELERATION are multiplied by segment width where they are
        // used, and the coasting-speed limits are in segments per second.
        AVERAGE_VELOCITY_FRAME_COUNT = 3;
        SCROLLING_SPEED              = 5.0f;
        MAX_SCROLL_DURATION          = 1.0f;
        MIN_DECELERATION             = 15.0f;

        MIN_NORMALIZED_COASTING_SPEED = 2.0f;
        MAX_NORMALIZED_COASTING_SPEED = 6.0f;

        DECELERATION_COEFFICIENT = 4.0f;
        STICKY_INDEX_DISTANCE = 0.07f;
        DRAG_TO_VELOCITY_COEFFICIENT = 0.6f;
    }

    private void Update()
    {
        HandleInput();

        // A stopped carousel skips coasting and index updates but is still repositioned every
        // frame.
        if ( !IsStopped() )
        {
            if ( m_Coasting )
            {
                m_CoastingTimer += Time.deltaTime;
                // The offset is recomputed from the interpolated absolute position, and
                // UpdateIndex then folds it into m_WholeIndex as it passes each element.
                m_DeltaIndex = ( Mathf.Lerp( m_CoastFromIndex, m_CoastToIndex, Mathf.Clamp01( m_CoastingTimer / m_CoastingDuration ) ) - m_WholeIndex );
            
                if ( m_CoastingTimer > m_CoastingDuration )
                {
                    m_Stopped = true;
                    m_Coasting = false;

                    // On completion, the whole index is set directly to the target without calling
                    // m_IndexUpdateAction.
                    m_WholeIndex = m_CoastToIndex;
                    m_DeltaIndex = 0;

                    if ( m_ScrollCompleteAction != null )
                    {
                        // The action is cleared before it is invoked, so a callback that starts a
                        // new scroll keeps its own completion action.
                        UnityAction<int> completeAction = m_ScrollCompleteAction;
                        m_ScrollCompleteAction = null;
                        completeAction( m_CoastToIndex );
                    }
                }
            }

            UpdateIndex();
        }

        UpdatePositions();
    }
}
