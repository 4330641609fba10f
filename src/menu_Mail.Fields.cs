public partial class menu_Mail
{
	// The news list filter. ButtonFilter steps through it in this order and wraps from Social
	// (the last) back to All; listItem_NewsItem files each news item under one of the others.
	public enum NewsFilterType { All, Events, Heroes, News, Shop, Social }
}
