using Core;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class for characters in battle.
/// Handles character model position based on current animation state and root position.
/// Can be extended to do other stuff with references to animation, trigger events, etc.
/// </summary>
public partial class BattleChar : MonoBehaviour
{
    //
    // CONSTANTS
    //

    public static readonly float OVER_OVERHEADPANEL_OFFSET = 1.75f;
    public static readonly Vector4 LIGHT_VECTOR = new Vector4(0.6f, 0.7f, 0.4f, 1f);
    public static readonly float SIZE_RATING_RATIO = 0.65f;
    public static readonly float SIZE_RATING_PIVOT = 1.85f;
    public static readonly float SIZE_RATING_SCALER = 0.75f;
    public static readonly float HIGH_HEIGHT_PIVOT = 4.5f;
    public static readonly float LOW_HEIGHT_PIVOT = 2f;

    public static readonly int ANIMATOR_INT_ACTIONNUM = Animator.StringToHash("actionNum");
    public static readonly int ANIMATOR_BOOL_DEAD = Animator.StringToHash("dead");
    public static readonly int ANIMATOR_BOOL_CHARGINGUP = Animator.StringToHash("chargingUp");
    public static readonly int ANIMATOR_TRIGGER_SELECT = Animator.StringToHash("select");
    public static readonly int ANIMATOR_TRIGGER_ACTION = Animator.StringToHash("action");
    public static readonly int ANIMATOR_TRIGGER_GETHIT = Animator.StringToHash("getHit");
    public static readonly int ANIMATOR_TRIGGER_GETBUFF = Animator.StringToHash("getBuff");
    public static readonly int ANIMATOR_TRIGGER_BOSSINTRO = Animator.StringToHash("bossIntro");
    public static readonly int ANIMATOR_TRIGGER_EXITBOSSINTRO = Animator.StringToHash("bossIntroExit");
    public static readonly int ANIMATOR_TRIGGER_INTROIDLE = Animator.StringToHash("introIdle");

    public static readonly float INPUT_COLLIDER_RADIUS_MULTIPLIER = 2.5f;
    public static readonly float INPUT_COLLIDER_HEIGHT_MULTIPLIER = 1.5f;
    public static readonly float LOCK_UNLOCK_DURATION = 0.5f;

    public static readonly string[] ROOT_BONE_NAMES = new string[]
    {
        "bn_SpineB01",
        "bn_SpB01",
        "spineBase_JNT",
        "bn_SpineBase02",
        "spineBase_ctrl_JNT",
        "bn_SpA01",
        "bn_SpineA01",
        "JNT_Character01"
    };

    public static readonly int[] LOCKED_STATE_NAME_HASHES = new int[]
    {
        Animator.StringToHash("passiveGetHit"),
        Animator.StringToHash("getHit"),
        Animator.StringToHash("death"),
        Animator.StringToHash("idleBreak"),
        Animator.StringToHash("idle"),
        Animator.StringToHash("chargingIdle"),
        Animator.StringToHash("buff")
    };

    //
    // PUBLIC METHODS
    //

    public Animator GetAnimator()
    {
        return animator;
    }

    public void SetAnimator(Animator animator)
    {
        this.animator = animator;
    }

    public int GetAnimatorCurrentStateHash()
    {
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
    }

    public void SetAnimatorTriggerByHash(int hash)
    {
        animator.SetTrigger(hash);
    }

    public void SetAnimatorTriggerByName(string name)
    {
        animator.SetTrigger(name);
    }

    public void SetAnimatorActionNum(int actionNum)
    {
        animator.SetInteger(ANIMATOR_INT_ACTIONNUM, actionNum);
    }

    public bool IsAnimatorDead()
    {
        return animator.GetBool(ANIMATOR_BOOL_DEAD);
    }

    public void SetAnimatorDead(bool dead)
    {
        //Avoid redundant performance operations
        if (IsAnimatorDead() == dead)
        {
            return;
        }

        Debug.Log(base.gameObject.name + " dead: " + dead);

        recievedKillingHit = false;
        animator.SetBool(ANIMATOR_BOOL_DEAD, dead);
    }

    public bool IsAnimatorChargingUp()
    {
        return animator.GetBool(ANIMATOR_BOOL_CHARGINGUP);
    }

    public void SetAnimatorChargingUp(bool chargingUp)
    {
        animator.SetBool(ANIMATOR_BOOL_CHARGINGUP, chargingUp);
    }

    public void TriggerAnimatorSelect()
    {
        animator.SetTrigger(ANIMATOR_TRIGGER_SELECT);
    }

    public void TriggerAnimatorAction()
    {
        animator.SetTrigger(ANIMATOR_TRIGGER_ACTION);
    }

    public void TriggerAnimatorHit()
    {
        if (IsAnimatorDead()
            && battleCharacter != null
            && battleCharacter.character.isDead)
        {
            if (!CameraMovementController.Get().IsInPunch() //is camera not already punching
                && !recievedKillingHit                      //was this not last hit
                && BattleManager.Instance() != null         //is battle manager not dead
                && !BattleManager.Instance().endOfBattlePunch)
            {
                int currentWave = BattleManager.Instance().currentWave;
                bool atLastCharGroup = BattleInitData.isDraftDungeon || //If draft dungeon, always have at last char group
                    !BattleManager.Instance().characterManager.doesEnemyGroupExist(currentWave + 1); //if next wave doesnt exist, we are in last wave

                bool funnelAllDead =
                    (BattleInitData.isDraftDungeon && battleCharacter.isHeroTeam) || //Draft dungeon, heroes selected all at once; funnel is dead as soon as group is dead
                    (!battleCharacter.isHeroTeam && BattleManager.Instance().characterManager.isEnemyGroupDead(currentWave)); //Not draft dungeon, Enemy groups are dead as soon as wave enemies are dead
                if (atLastCharGroup //we are in last wave
                    && funnelAllDead) //This funnel is on the team, and this team is dead / this is on enemy team, and enemy team is dead 
                {
                    PerformEndOfBattlePunch();
                }
            }

            recievedKillingHit = true;
        }

        animator.SetTrigger(ANIMATOR_TRIGGER_GETHIT);
    }

    public void TriggerAnimatorBuff()
    {
        if (IsAnimatorDead())
        {
            return;
        }

        animator.SetTrigger(ANIMATOR_TRIGGER_GETBUFF);
    }

    public void TriggerAnimatorIntro()
    {
        animator.SetTrigger(ANIMATOR_TRIGGER_BOSSINTRO);
    }

    public void TriggerAnimatorExitIntro()
    {
        animator.SetTrigger(ANIMATOR_TRIGGER_EXITBOSSINTRO);
    }

    public void Vanish(float duration)
    {
        isHiding = true;
        hideTimer = 0.0f;
        hideDuration = duration;

        for (int i = 0; i < skinnedMeshRenders.Length; i++)
        {
            var renderer = skinnedMeshRenders[i];
            renderer.enabled = false;
        }
    }

    public bool IsHiding()
    {
        return isHiding;
    }

    public void RepositionOverRoot()
    {
        repositionOverRoot = true;
        waitAFrameForReposition = true;

        //Hide all renderers until next update so we dont see the funnel while being repositioned
        for (int i = 0; i < skinnedMeshRenders.Length; i++)
        {
            var renderer = skinnedMeshRenders[i];
            renderer.enabled = false;
        }
    }

    public void CalculateFixedDimensions()
    {
        if (animator == null || rootBone == null || characterCollider == null)
        {
            return;
        }

        if (dynamicDimensions)
        {
            float colliderCenter = base.transform.position.y + characterCollider.center.y * base.transform.localScale.y;
            float colliderTop = colliderCenter + GetColliderHeight() / 2.0f * base.transform.localScale.y;

            //If average point is beneath top of collider, our lower and upper height needs to be renormalized
            Vector3 averagePoint = averagePointThisFrame;
            if (averagePoint.y < colliderTop)
            {
                if (base.transform.position.y < averagePoint.y)
                {
                    //Calculate normalized fixed lower and uppder height
                    fixedUpperHeight = colliderTop - averagePoint.y;
                    fixedLowerHeight = averagePoint.y - base.transform.position.y;

#if UNITY_EDITOR
                    Debug.LogWarning(base.gameObject.name + ".Fixed dimensions modified: upper: " + fixedUpperHeight + ", lower: " + fixedLowerHeight);
#endif
                }
            }
        }

        dimensionsCalculated = true;
    }

    public void SetDropShadowActive(bool active)
    {
        var shadowTransform = Core.Util.FindChildIgnoreCase(base.transform, "shadow");
        if (shadowTransform == null)
        {
            Debug.LogError(base.gameObject.name + ".BattleChar.SetDropShadowActive: Cannot find game object with name \"shadow\"(ignores case).");
            return;
        }

        shadowTransform.gameObject.SetActive(active);
        shadowTransform.localPosition = Vector3.forward * 0.03f;
        if (flipped)
        {
            shadowTransform.localPosition *= -1;
        }

        var snapToGround = shadowTransform.parent.GetComponent<SnapToGround>();
        snapToGround.snapRotation = false;
        snapToGround.matchGroundRotation = true;
        snapToGround.mask = LayerMask.GetMask("ground");
    }

    public void flip()
    {
        if (dontMirror || animator == null)
        {
            return;
        }

        flipped = true;

        if (mirrorableEffectsParent == null)
        {
            mirrorableEffectsParent = Core.Util.FindInTransformChildren(transform, "mirrorableEffectsParent");
        }

        if (mirrorableEffectsParent == null)
        {
            Debug.LogWarning(Core.Str.Build(name, ".BattleChar.flip: mirrorableEffectsParent is null. Effects will not mirror."));
        }
        else
        {
            mirrorableEffectsParent.localEulerAngles = new Vector3(0, 180f, 0f);
            mirrorableEffectsParent.localScale = new Vector3(1f, 1f, -1f);
        }

        animator.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        animator.transform.localScale = new Vector3(1f, 1f, -1);

        Animator[] animators = gameObject.GetComponentsInChildren<Animator>(true);
        foreach (var a in animators)
        {
            if (a.GetInstanceID() == animator.GetInstanceID())
            {
                continue;
            }

            a.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
            a.transform.localScale = new Vector3(1f, 1f, -1);
        }
    }

    public bool wasCharFlipped()
    {
        return flipped;
    }

    public float GetSizeRating()
    {
        return GetColliderLength() / 2.0f * SIZE_RATING_RATIO + (fixedLowerHeight + fixedUpperHeight) * (1 - SIZE_RATING_RATIO);
    }

    public float GetHeightRating()
    {
        return ((fixedLowerHeight + fixedUpperHeight) - LOW_HEIGHT_PIVOT) / (HIGH_HEIGHT_PIVOT - LOW_HEIGHT_PIVOT);
    }

    public Vector3 GetFixedOverheadPoint(float verticalOffset = 0.0f)
    {
        return base.transform.position + Vector3.up * (fixedLowerHeight + fixedUpperHeight + overheadOffset + verticalOffset);
    }

    public Vector3 GetFixedMidPoint(float verticalOffset = 0.0f)
    {
        return base.transform.position + Vector3.up * (fixedLowerHeight + verticalOffset);
    }

    //
    // PRIVATE METHODS
    //

    void Awake()
    {
        lightVectorID = Shader.PropertyToID("_LightVector");

        //Validate ignoredBones
        for (int i = 0; i < ignoredBones.Length; i++)
        {
            if (ignoredBones[i] == null)
            {
                Debug.LogError(base.gameObject.name + ".BattleChar.CalculateMinMax: Null element in ignoredBones.", base.gameObject);
            }
        }

        RendererInfoStorage[] rendererInfos = base.gameObject.GetComponentsInChildren<RendererInfoStorage>();
        foreach (var rendererInfo in rendererInfos)
        {
            rendererInfo.SetupShaders();
        }

        //Find and validate components
        animator = base.GetComponentInChildren<Animator>();
        characterCollider = base.GetComponent<CapsuleCollider>();
        skinnedMeshRenders = base.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int i = 0; i < skinnedMeshRenders.Length; i++)
        {
            skinnedMeshRenders[i].receiveShadows = false;
        }

        //Create height marker objects
        overheadTransform = new GameObject("OverheadTransform").transform;
        overheadTransform.SetParent(base.transform);
        overheadTransform.localPosition = Vector3.zero;
        overheadTransform.localRotation = Quaternion.identity;

        averageTransform = new GameObject("AverageTransform").transform;
        averageTransform.SetParent(base.transform);
        averageTransform.localPosition = Vector3.zero;
        averageTransform.localRotation = Quaternion.identity;

        cameraFacingMidmarker = new GameObject("CameraFacingMidmarker").transform;
        cameraFacingMidmarker.SetParent(base.transform);
        cameraFacingMidmarker.localPosition = Vector3.zero;
        cameraFacingMidmarker.localRotation = Quaternion.identity;

        //Perform position calculations
        FindRootBone();
        CalculateAndCacheDynamicDimensions();
        CalculateFixedDimensions();
        UpdatePosition();

        //Create input collider
        if (characterCollider != null)
        {
            float height = characterCollider.height * INPUT_COLLIDER_HEIGHT_MULTIPLIER;
            float radius = Mathf.Min(characterCollider.radius * INPUT_COLLIDER_RADIUS_MULTIPLIER, height * 0.5f);
            inputCollider = new GameObject("InputCollider").AddComponent<CapsuleCollider>();
            inputCollider.transform.SetParent(base.transform);
            inputCollider.transform.localPosition = Vector3.zero;
            inputCollider.transform.localRotation = Quaternion.identity;
            inputCollider.center = characterCollider.center;
            inputCollider.radius = radius;
            inputCollider.height = height;
            inputCollider.gameObject.layer = base.gameObject.layer;
            inputCollider.direction = characterCollider.direction;

            Billboard colliderBillboard = cameraFacingMidmarker.gameObject.AddComponent<Billboard>();
            colliderBillboard.m_Origin = base.transform;
            colliderBillboard.m_DistanceFromOrigin = characterCollider.radius * 2.0f;
            colliderBillboard.m_OffsetFromOrigin = new Vector3(0.0f, fixedLowerHeight, 0.0f);
        }

        //Create Dynamic Sound Source
        AudioManager.Instance.LoadSoundGroup(soundGroupId, base.GetComponentInChildren<DynamicSoundGroupCreator>(), base.GetComponent<ActionStateHandler>());

        //Perform more position calculations since collider has been setup
        UpdateLightVector();
        UpdatePosition();
        PerformReposition();

        if (triggerIntroIdle)
        {
            SetAnimatorTriggerByHash(ANIMATOR_TRIGGER_INTROIDLE);
        }
    }

    void OnDestroy()
    {
        if (AudioManager.Exists())
        {
            AudioManager.Instance.UnloadSoundGroup(soundGroupId);
        }
    }

    void Update()
    {
        //Check hiding
        if (isHiding)
        {
            hideTimer += Time.deltaTime;
            if (hideTimer > hideDuration || animator.GetBool(ANIMATOR_BOOL_DEAD))
            {
                isHiding = false;
                for (int i = 0; i < skinnedMeshRenders.Length; i++)
                {
                    var renderer = skinnedMeshRenders[i];
                    renderer.enabled = true;
                }
            }
        }

        CalculateAndCacheDynamicDimensions();
    }

    void LateUpdate()
    {
        UpdateLightVector();
        UpdatePosition();
        PerformReposition();
    }

    void FindRootBone()
    {
        for (int i = 0; i < ROOT_BONE_NAMES.Length; i++)
        {
            string test = ROOT_BONE_NAMES[i];
            rootBone = Core.Util.FindChildIgnoreCase(base.transform, test);
            if (rootBone != null)
            {
#if UNITY_EDITOR
                Debug.Log(string.Format("{0}.BattleChar.FindRootBone found transform with name: {1}", base.gameObject.name, test));
#endif
                break;
            }
        }
    }

    float GetColliderLength()
    {
        //1 for y direction
        if (characterCollider.direction != 1)
        {
            return characterCollider.height;
        }
        else
        {
            return characterCollider.radius * 2.0f;
        }
    }

    float GetColliderHeight()
    {
        //1 for y direction
        if (characterCollider.direction != 1)
        {
            return characterCollider.radius * 2.0f;
        }
        else
        {
            return characterCollider.height;
        }
    }

    void PerformReposition()
    {
        if (repositionOverRoot)
        {
            if (!waitAFrameForReposition)
            {
                Vector3 averagePoint = averagePointThisFrame;
                averagePoint.y = base.transform.position.y;

                if (rootBone == null)
                {
                    //Reposition in local space with zero
                    base.transform.localPosition = -base.transform.InverseTransformPoint(averagePoint);
                    characterCollider.center += -base.transform.localPosition;
                }
                else
                {
                    Vector3 rootPoint = rootBone.position;
                    rootPoint.y = base.transform.position.y;

                    //Reposition in local space between average point and root
                    base.transform.localPosition = -base.transform.InverseTransformPoint((averagePoint + rootPoint) / 2.0f);
                    characterCollider.center += -base.transform.localPosition;
                }

                repositionOverRoot = false;

                //Show all renderers again now that the funnel has been repositioned
                for (int i = 0; i < skinnedMeshRenders.Length; i++)
                {
                    var renderer = skinnedMeshRenders[i];
                    renderer.enabled = true;
                }
            }

            waitAFrameForReposition = false;
        }
    }

    void PerformEndOfBattlePunch()
    {
        //Slowmo
        TimeScaleFX.SpawnTimeScaleFX(0.15f, 0.4f, true);

        //Punch in "quick and long"
        Vector3 vertical = Vector3.up * fixedUpperHeight * 0.0f;
        CameraMovementController.Get().StartPunch(averageTransform.position + vertical, 32.0f, 0.05f, 0.3f);
        CameraMovementController.Get().StartLookAt(averageTransform, vertical, 0.4f, 0.05f);
    }

    void UpdateLightVector()
    {
        Vector4 lightVector = LIGHT_VECTOR;
        if (flipped)
        {
            lightVector.x *= -1;
        }
        lightVector = base.transform.localToWorldMatrix.MultiplyVector(lightVector);
        lightVector.Normalize();

        //NOTE: This performance sucks but should only run once per frame. Bail out to RAM intensive as needed
        for (int i = 0, count = skinnedMeshRenders.Length; i < count; i++)
        {
            Material[] materials = skinnedMeshRenders[i].materials;
            for (int j = 0, materialCount = materials.Length; j < materialCount; j++)
            {
                if (materials[j].HasProperty(lightVectorID))
                {
                    materials[j].SetVector(lightVectorID, lightVector);
                }
            }
        }
    }

    void UpdatePosition()
    {
        if (animator == null || rootBone == null || characterCollider == null)
        {
            return;
        }

        //Determine if we are hitting a locking state
        bool isInLockingState = false;
        int i;
        for (i = 0; i < LOCKED_STATE_NAME_HASHES.Length; i++)
        {
            if (animator.isActiveAndEnabled
                && GetAnimatorCurrentStateHash() == LOCKED_STATE_NAME_HASHES[i])
            {
                isInLockingState = true;
                break;
            }
        }

        //If we switch between locked state, reset timer
        if (isInLockingState != positionLocked)
        {
            positionLocked = isInLockingState;
            lockUnlockTimer = 0.0f;
        }

        //Increment transition
        if (lockUnlockTimer < LOCK_UNLOCK_DURATION)
        {
            lockUnlockTimer += Time.deltaTime;
        }

        Vector3 fixedOverheadPoint = GetFixedOverheadPoint();
        Vector3 overheadPoint = averagePointThisFrame + Vector3.up * (upperHeightThisFrame + overheadOffset);
        if (positionLocked)
        {
            overheadTransform.position = Vector3.Lerp(overheadPoint, fixedOverheadPoint, Mathf.Clamp01((lockUnlockTimer / LOCK_UNLOCK_DURATION)));
        }
        else
        {
            overheadTransform.position = Vector3.Lerp(fixedOverheadPoint, overheadPoint, Mathf.Clamp01((lockUnlockTimer / LOCK_UNLOCK_DURATION)));
        }

        averageTransform.position = new Vector3(base.transform.position.x, averagePointThisFrame.y, base.transform.position.z);
    }

    void CalculateAndCacheDynamicDimensions()
    {
        if (animator == null || rootBone == null || characterCollider == null)
        {
            averagePointThisFrame = base.transform.position + Vector3.up * fixedLowerHeight;
            upperHeightThisFrame = fixedUpperHeight;
            lowerHeightThisFrame = fixedLowerHeight;
            return;
        }

        if (dynamicDimensions == false)
        {
            averagePointThisFrame = rootBone.position;
            upperHeightThisFrame = fixedUpperHeight;
            lowerHeightThisFrame = fixedLowerHeight;
            return;
        }

        //Calculate min max
        Vector3 minPoint = float.MaxValue * Vector3.one;
        Vector3 maxPoint = float.MinValue * Vector3.one;
        CalculateMinMax(rootBone, ref minPoint, ref maxPoint, ignoredBones);

        //Calculate cache
        averagePointThisFrame = Vector3.Lerp(minPoint, maxPoint, 0.5f);
        upperHeightThisFrame = Mathf.Max(maxPoint.y - averagePointThisFrame.y, fixedUpperHeight);
        lowerHeightThisFrame = Mathf.Max(averagePointThisFrame.y - base.transform.position.y, fixedLowerHeight);
    }

    void CalculateMinMax(Transform t, ref Vector3 min, ref Vector3 max, Transform[] ignoredTransforms = null)
    {
        if (t == null)
        {
            return;
        }

        //Recurse on children transforms
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);

            //Test ignored transforms
            int childInstanceID = child.GetInstanceID();
            bool skipChild = false;
            for (int j = 0; j < ignoredBones.Length; j++)
            {
                if (ignoredBones[j] == null)
                {
                    //Should be caught by awake calculations
                    continue;
                }

                if (ignoredBones[j].GetInstanceID() == childInstanceID)
                {
                    //Match, dont add to min/max
                    skipChild = true;
                    break;
                }
            }

            if (!skipChild)
            {
                max = Vector3.Max(max, child.position);
                min = Vector3.Min(min, child.position);
            }

            CalculateMinMax(child, ref min, ref max, ignoredTransforms);
        }
    }

    void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            //Do basic recalcuations to have gizmos redraw
            if (animator == null)
            {
                animator = base.GetComponentInChildren<Animator>();
            }

            if (characterCollider == null)
            {
                characterCollider = base.GetComponent<CapsuleCollider>();
            }

            if (rootBone == null)
            {
                FindRootBone();
            }

            CalculateAndCacheDynamicDimensions();
            CalculateFixedDimensions();
        }

        //Compound the debug character dimesions
        Gizmos.color = Color.blue;
        if (characterCollider != null)
        {
            Gizmos.DrawCube(GetFixedMidPoint(), new Vector3(characterCollider.radius * 2.0f, 0.15f, GetColliderLength()));
        }
    }
}
