/*
 * Generic base for scheduled event static data: it holds the shared title, description, image and
 * rules tooltip strings as JSON fields. Each field is exposed through a read-only property that
 * JSON serialization skips, so every value is read and written only through its field.
 */
using Newtonsoft.Json;

// The texts and images that every scheduled event's static data has.
[System.Serializable]
public class GSEvent<T> : GSStaticData<T> where T : GSStaticData
{
	public string title;
	public string desc;
	public string mainBackgroundImage;
	public string actionButtonImage;
	public string infoTooltipID;
	public string rulesTitleText;
	public string rulesTooltipHeaderText;
	public string rulesTooltipInfoText;

	[JsonIgnore]
	public string Title
	{
		get { return title; }
	}

	[JsonIgnore]
	public string Desc
	{
		get { return desc; }
	}

	[JsonIgnore]
	public string MainBackgroundImage
	{
		get { return mainBackgroundImage; }
	}

	[JsonIgnore]
	public string ActionButtonImage
	{
		get { return actionButtonImage; }
	}

	[JsonIgnore]
	public string InfoTooltipID
	{
		get { return infoTooltipID; }
	}

	[JsonIgnore]
	public string RulesTitleText
	{
		get { return rulesTitleText; }
	}

	[JsonIgnore]
	public string RulesTooltipHeaderText
	{
		get { return rulesTooltipHeaderText; }
	}

	[JsonIgnore]
	public string RulesTooltipInfoText
	{
		get { return rulesTooltipInfoText; }
	}
}
