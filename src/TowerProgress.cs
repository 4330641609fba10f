// The player's climb of the tower this month.
public class TowerProgress
{
	public int monthID;
	public int floorIndex;
	public int skipToFloorIndex;
	public long firstDayTs;
	public long endTS;
	public int strikeCooldownTS;
	public bool locked;
}
