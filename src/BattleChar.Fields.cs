using UnityEngine;

// The model side of a battle character: the settings the prefab carries, the components found on
// it and the heights and marker transforms worked out from its bones each frame.
public partial class BattleChar
{
    // Set on the prefab
    public string soundGroupId;
    public Transform midMarker;
    public Transform[] ignoredBones = new Transform[0];
    public bool dynamicDimensions;
    public bool dontMirror;
    public bool triggerIntroIdle;
    public float fixedUpperHeight;
    public float fixedLowerHeight;
    public float overheadOffset;
    public float verticalMenuOffset;
    public Vector3 menuRotationOffset;
    public int safeActionNum;

    // Set by whoever places the model
    public Camera characterCamera;
    public BattleCharacter battleCharacter;
    public bool recievedKillingHit;

    // Found or made in Awake
    public CapsuleCollider characterCollider;
    public CapsuleCollider inputCollider;
    public Transform cameraFacingMidmarker;
    private Animator animator;
    private SkinnedMeshRenderer[] skinnedMeshRenders = new SkinnedMeshRenderer[0];
    private Transform rootBone;
    private Transform overheadTransform;
    private Transform averageTransform;
    private Transform mirrorableEffectsParent;
    private int lightVectorID;

    // Worked out each frame
    private Vector3 averagePointThisFrame;
    private float upperHeightThisFrame;
    private float lowerHeightThisFrame;
    private bool dimensionsCalculated;
    private bool positionLocked;
    private float lockUnlockTimer;
    private bool flipped;
    private bool isHiding;
    private float hideTimer;
    private float hideDuration;
    private bool repositionOverRoot;
    private bool waitAFrameForReposition;
}
