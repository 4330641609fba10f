/// <summary>
/// The village scene's asset handler (the village model and its environment manager), as VillageManager holds it.
/// </summary>
public class AssetHandler : VillageModelAssetHandler
{
}
