using System;

// A part of an event menu that shows one kind of scheduled event.
public interface IEventLink
{
	Type eventType { get; }

	void SetupLinkObject(ISchedulable sched);

	void UpdateLinkObject();
}
