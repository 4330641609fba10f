// The install's attribution as AppsFlyer reported it.
public partial class AppsFlyerManager
{
    private ConversionData conversionData;
}
