// The install's conversion data, as last parsed from the AppsFlyer callback.
public partial class AppsFlyerManager
{
    private ConversionData conversionData;
}
