[System.Serializable]
public class GSPet : GSStaticData<GSPet>
{
}
