public class BorrowedUnitData
{
}
