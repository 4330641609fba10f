public class CurrencyDefinitions
{
}
