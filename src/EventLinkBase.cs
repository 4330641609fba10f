using System;
using UnityEngine;


/// <summary> Base class for event links used by <see cref="EventLinkManager"/>. 
/// Using this base class has three advantages:
/// 1. Avoids implementing every method in <see cref="IEventLink"/> every time.
/// 2. Standardise event variable names throughout all event links.
/// 3. Guarantee not null event object to child event links.
/// </summary>
public partial class EventLinkBase<T> : MonoBehaviour, IEventLink where T : class, ISchedulable
{
    // Getting the type of T, so that we can use it in contexts that take Type
    // since we can't use typeof(T) in those cases as T is generic.
    public Type eventType { get { return typeof(T); } }

    /// <summary>
    /// Accepts any schedulable; one of another type leaves m_Event null, so OnSetup and OnUpdate
    /// are skipped.
    /// </summary>
    public void SetupLinkObject(ISchedulable sched)
    {
        // If the schedulable is of the type of T we use it
        // Otherwise we make it null, which is a pattern that we would like to
        // avoid, but that we can do in this case since derived classes only
        // check for null in the event.
        m_Event = sched as T;

        // The assert only fires in development builds; release builds fall through to the null
        // check below.
        Debug.Assert(m_Event != null, Core.Str.Build(name + " SetupLinkObject.SetupLinkObject() Event data is null"));

        // For every event link, make sure that the event is not null
        // to simplify business logic.
        if (m_Event != null)
        {
            OnSetup();
        }
    }

    /// Override this to perform initialization after the base initialization.
    /// The m_Event is guaranteed to be valid when this function is called.
    protected virtual void OnSetup()
    {

    }

    /// <summary>
    /// Called repeatedly by the manager; does nothing until a matching event has been set up.
    /// </summary>
    public void UpdateLinkObject()
    {
        // For every event link, make sure that the event is not null
        // to simplify business logic.
        if (m_Event != null)
        {
            OnUpdate();
        }
    }

    /// Override this to perform updates after the base update. The m_Event
    /// is guaranteed to be valid when this function is called.
    protected virtual void OnUpdate()
    {

    }
}
