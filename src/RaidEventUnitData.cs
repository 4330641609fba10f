public class RaidEventUnitData
{
}
