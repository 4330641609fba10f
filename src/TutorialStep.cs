using System;
using System.Collections.Generic;

/// <summary>
/// One step of the scripted tutorial, as read from the tutorial data: its kind (type) and special
/// action, timings, what it highlights and allows, the prefab or story it shows, and the battle,
/// map and hero it uses.
/// </summary>
[Serializable]
public class TutorialStep
{
    public string id;
    public string name;
    public string type;
    public int stepNumber;
    public string specialAction;

    public float duration;
    public float nonSkipableDuration;
    public bool blackoutAfter;

    public bool showGlow;
    public string glowFocus;
    public TipArrowData tipArrowData;
    public bool useSafeZone;
    public UITutorialType[] enabledUITypes;
    public UITutorialType[] allowedUIButtons;
    public List<TutorialLabelData> labels;

    public string prefab;
    public float prefabScale;
    public float prefabTimescale;
    public List<string> texts;

    public List<DB.StoryDB.BattleStoryEntry> story;
    public int storyGroup;
    public int storySpawnOn;
    public bool hideBattleUI;

    public int battleID;
    public string mapID;
    public int forceMissionIndex;
    public bool useHeroPicker;
    public Character character;
    public int heroPieceQuantity;
}
