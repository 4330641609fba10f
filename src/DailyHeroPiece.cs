/// <summary>
/// Plain data holders pairing resetTS with either an array of bIDs or one bID.
/// </summary>
public class DailyHeroPiece
{
    public int resetTS;
    public int[] bIDs;
}

public class DailyHeroPieceNew
{
    public int resetTS;
    public int bID;
}
