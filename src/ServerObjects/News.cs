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
