// An event that runs on the schedule (GSSchedule): its texts and art for the event menus, and
// its badge on the village's tracker.
public interface ISchedulable
{
	GSSchedule schedule { get; set; }

	string Title { get; }
	string Desc { get; }
	string MainBackgroundImage { get; }
	string ActionButtonImage { get; }
	string InfoTooltipID { get; }
	string RulesTitleText { get; }
	string RulesTooltipHeaderText { get; }
	string RulesTooltipInfoText { get; }

	void MarkSeen();
	bool BadgeVisible();
	void BadgeClicked();

	// Called each time the schedule hands the event out for the current date.
	void CreatePhaseMessage();
}
