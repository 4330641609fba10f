[System.Serializable]
public class GSTowerFloor : GSStaticData<GSTowerFloor>
{
}
