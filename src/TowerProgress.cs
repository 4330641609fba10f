public class TowerProgress
{
}
