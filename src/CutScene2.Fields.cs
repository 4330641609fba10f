using System.Collections.Generic;
using UnityEngine;

// A cutscene as set up on its prefab (the camera clips, the blend out, the delay and whether the
// other characters fade) and as an action starts it (who is involved, whom it follows, its facing).
public partial class CutScene2
{
    public CutSceneData[] cutSceneData = new CutSceneData[0];
    public float blendOutDuration;
    public float delay;
    public bool fadeCharactersOut;
    public FadeBehaviour.FadeDetails details;

    // Set by the action that starts it
    public List<GameObject> involvedCharacters = new List<GameObject>();
    public Transform charTransform;
    public Transform targetTransform;
    public Quaternion fixedRotation = Quaternion.identity;

    public bool isDone;

    private FadeBehaviour.FadeTarget[] fades = new FadeBehaviour.FadeTarget[0];
    public Transform cutsceneCameraLocator;
    public bool isMirrored;
}
