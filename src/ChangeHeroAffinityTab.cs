/// <summary>
/// An affinity tab that filters the hero list by affinity (a SortHeroesButton).
/// </summary>
public class ChangeHeroAffinityTab : SortHeroesButton
{
}
