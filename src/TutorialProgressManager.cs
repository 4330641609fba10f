using System.Collections.Generic;

// Marks the intro tutorial as played for a player who skips it: every checkpoint key and the
// tutorial's end key are given to the player, on the server and at once in the local key table, as
// GiveCheckpointKey gives a checkpoint's (the intro tutorial, made just before, reads them on its
// next frame, before the server answers).
public static class TutorialProgressManager
{
    public static void tutorialCompleted()
    {
        List<int> keys = new List<int>(IntroTutorialManager.checkpointKeys.Values);
        keys.Add(IntroTutorialManager.KEY_TUTORIAL_END_1);
        ServerManager.Instance.SendMSG_addKeys(keys.ToArray(), true);
        foreach (int key in keys) BlitzHelper.currentUser.keys[key] = 1;
    }
}
