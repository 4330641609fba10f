// Stand-in for the Rate Box plugin (PaperPlaneTools.RateBox), the "rate this app" popup. The store's
// rating dialog is not available here: Show displays nothing.
namespace PaperPlaneTools
{
    public class RateBox
    {
        public static RateBox Instance { get; } = new RateBox();

        public void Show(string title, string message, string rateButtonTitle, string postponeButtonTitle, string rejectButtonTitle)
        {
        }
    }
}
