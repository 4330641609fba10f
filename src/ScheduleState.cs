// Where a scheduled event stands on its timeline, in order.
public enum ScheduleState
{
	Future,
	PrePhase,
	MainPhase,
	PostPhase,
	PostFuture,
	Ended
}
