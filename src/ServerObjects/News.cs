namespace ServerObjects
{
  // A news item of the in-game news.
  public class News
  {
    public string id;
    public string newsType;
    public string title;
    public string subtitle;
    public string newsSubtitleColor;
    public string mainImage;
    // The panel's text, and its main picture: a sprite of the game's bundles when bundled, else a
    // picture to download.
    public string mainText;
    public bool bundled;
    public string shopPackItemMain;
    public string moreInfoText;
    public string moreInfoImage;
    public string heroID;
    public string shopPackItemID0;
    public string shopPackItemID1;
    public string shopPackItemID2;
    public string EventScheduleID;
    public long newsEnableTime;
    public long startTime;
    public long endTime;
    public bool isRead;
  }
}
