// When, within an action, a cutscene starts or the attacker turns: as the action begins or once
// the attacker has moved into place.
public enum TimingOptions
{
    Start,
    PostMovement
}
