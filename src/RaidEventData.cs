public class RaidEventData
{
}
