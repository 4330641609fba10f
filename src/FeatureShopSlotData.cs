public class FeatureShopSlotData
{
}
