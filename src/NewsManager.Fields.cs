using System.Collections.Generic;
using ServerObjects;

// The news that NewsManager keeps (by news ID), and whether a news picture was downloaded this
// session (with "limitNewsDownloads" set, one download a session).
public partial class NewsManager
{
	private static Dictionary<string, News> s_News;

	private bool m_DownloadedImage;
}
