/// <summary>
/// Plain record of one stamina use, filled in by its constructor.
/// </summary>
public class DataUsedStamina 
{
    public int amountUsed;

    public int staminaType;

    public long elapsedTime;
    /// <summary>
    /// Arguments come type first, then amount, unlike the field order.
    /// </summary>
    public DataUsedStamina(int staminaType, int amountUsed, long elapsedTime)
    {
        this.amountUsed = amountUsed;
        this.staminaType = staminaType;
        this.elapsedTime = elapsedTime;
    }
}
