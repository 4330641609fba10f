/*
 * Nested setup classes carry what the prefab is configured with, and the public fields hold them
 * as one instance each. Those public fields are filled in two stages: the prefab supplies setup,
 * delays, projectiles and addons, then the caller that starts the action supplies the character,
 * targets and effect processors. The private fields keep progress flags and a hit counter between
 * the steps of a single playback.
 */
using System.Collections.Generic;
using UnityEngine;

// What an action prefab is set up with (movement, hits, projectiles, addons and delays) and the
// state of the action while it plays.
public partial class ActionController
{
    // How the attacker gets to the place it acts from.
    public enum IntroType
    {
        None,
        Walk,
        ActionIn
    }

    public partial class ActionDelays
    {
        public float preActionDelay;
        public float randomGroupHitDelay;
        public float delayAfterGetHit;
        public float additionalEndOfActionDelay;
    }

    public partial class ActionProjectileData
    {
        public ActionProjectile projectile;
        public int targetIndex;
        /// <summary>
        /// Bone names start as empty strings rather than null, so an entry left unedited holds an
        /// empty name.
        /// </summary>
        public string originBone = string.Empty;
        public string destinationBone = string.Empty;
        public bool targetMidMarker;
        public float projectileSpeed;
        public float projectileDelay;
        public float projectileArc;
    }

    public partial class ActionSetup
    {
        public IntroType movementType;
        /// <summary>
        /// Both movements are created with the setup, so a new ActionSetup has an actionIn and an
        /// actionOut without further allocation.
        /// </summary>
        public ActionMovement actionIn = new ActionMovement();
        public ActionMovement actionOut = new ActionMovement();
        public float walkSpeed;
        public float distanceToTarget;
        public float percentTargetRadius;
        public bool canAttackerRotate;
        public TimingOptions attackerRotateInTiming;
        public TimingOptions attackerRotateOutTiming;
        public CurvedRotationAnimation.RotationCurves attackerRotationCurves = new CurvedRotationAnimation.RotationCurves();
        public int charSkillNum;
        public getHitTriggerType getHitTrigger;
        public bool individualTargetActions;
        public bool multipleRandomProjectileTargets;
    }

    public partial class ActionMovement
    {
        public string triggerName;
        public float startTime;
        public float movementTime;
        public float endTime;
    }

    public partial class ActionAddons
    {
        public CutScene2 cutScene;
        public TimingOptions cutSceneTiming;
        public bool cutSceneRotationFixed;
        /// <summary>
        /// The addon arrays start empty rather than null, so a loop over an unconfigured list runs
        /// zero times.
        /// </summary>
        public ActionSingleAddon[] introAddons = new ActionSingleAddon[0];
        public ActionSingleAddon[] getHitAddons = new ActionSingleAddon[0];
        public ActionSingleAddon[] otherAddons = new ActionSingleAddon[0];
    }

    public partial class ActionSingleAddon
    {
        public ActionBasicAddon addon;
        public float delay;
    }

    // Set on the prefab
    public ActionSetup actionSetup = new ActionSetup();
    public ActionDelays delays = new ActionDelays();
    public ActionProjectileData[] projectileSettings = new ActionProjectileData[0];
    public ActionAddons addons = new ActionAddons();
    public ACOverride acOverride;
    public bool autoStart = true;
    public bool playCutScene = true;

    // Set by whoever starts the action
    public GameObject character;
    /// <summary>
    /// targetChars starts as an empty list, so an action given no targets has nothing to iterate
    /// instead of a null list.
    /// </summary>
    public List<GameObject> targetChars = new List<GameObject>();
    public List<EffectProcessor> processors;
    public EffectProcessor casterProcessor;

    private string actionName;
    private bool isInitialized;
    private BattleChar battleChar;
    private Vector3 startingCharPosition;
    private CurvedRotationAnimation characterRotation;
    private CutScene2 activeCutScene;
    private bool waitForActionIn;
    /// <summary>
    /// An int rather than a flag, so several outstanding hits can be counted at once.
    /// </summary>
    private int waitingForHits;
    private bool actionFinished;
    private bool cutsceneStarted;
    private bool cutsceneFinished;
    private bool overrideFinished;
}
