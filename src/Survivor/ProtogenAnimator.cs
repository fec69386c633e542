/*
 * Poses a rigged character procedurally each frame, overwriting bone transforms taken from a bone
 * array with recorded rest positions. Each LateUpdate first resets every bone to rest. It then
 * layers leg cycling with pelvis bob and spine lean, aim-driven torso and head turns, two-bone arm
 * IK that keeps both hands on a gun, and tail and ear motion, and finally blends into a death
 * pose. UpdateInputs refreshes the shared smoothed velocity, blend weights and timers once per
 * frame, and every later stage reads them. PlayFire, PlayGesture and PlayDeath only set timers
 * that this per-frame pass consumes.
 */
using System;
using RoR2;
using UnityEngine;

namespace ProtogenMod.Survivor;

/// <summary>
/// Runs this script's LateUpdate after scripts with lower execution order, so the bone writes here
/// are applied over theirs.
/// </summary>
[DefaultExecutionOrder(1000)]
public class ProtogenAnimator : MonoBehaviour
{
    public enum Gesture
    {
        None, Zap, Sweep, Throw,
    }

    /// <summary>
    /// bones and restLocalPos are parallel: ResetPose writes restLocalPos[i] back to bones[i] for
    /// every index, so restLocalPos must be at least as long as bones. restModelPos is read at
    /// found bone indices in Setup to measure the arm segments and the chest pivot.
    /// </summary>
    public Transform[] bones;
    public Vector3[] restLocalPos;
    public Vector3[] restModelPos;
    public Transform gun;
    public Transform pump;
    public Vector3 pumpRestLocal;
    /// <summary>
    /// pumpGripGun is a point in the gun's local space where the left palm sits; it slides back
    /// with the same offset that moves the pump.
    /// </summary>
    public Vector3 pumpGripGun;
    /// <summary>
    /// gunLocalPos and gunLocalRot describe the gun relative to the right hand; Arms inverts them
    /// to turn a desired gun pose into a hand rotation and wrist target.
    /// </summary>
    public Vector3 gunLocalPos;
    public Quaternion gunLocalRot = Quaternion.identity;
    /// <summary>
    /// When set, body links are never resolved, inputs are replaced by a standing idle with a fixed
    /// aim, footsteps are skipped and random firing fidgets play.
    /// </summary>
    public bool displayMode;
    public string footstepSound;
    public GameObject footstepDust;

    /// <summary>
    /// Without a gun this returns the model's own transform; with one it returns the gun's child
    /// named "Muzzle", which is null if the gun has no such child.
    /// </summary>
    public Transform MuzzleTransform => !gun ? transform : gun.Find("Muzzle");

    // Моделируемые кости, найденные по именам.
    private int iRoot, iSpine, iSpine1, iSpine2, iNeck, iHead;
    /// <summary>
    /// Each index points into bones; a name Find cannot match resolves to 0, so poses meant for
    /// that bone are written to the first array entry.
    /// </summary>
    private int iUArmL, iFArmL, iHandL, iUArmR, iFArmR, iHandR;
    private int iThighL, iShinL, iFootL, iToeL, iThighR, iShinR, iFootR, iToeR;
    private int iEar1L, iEar2L, iEar1R, iEar2R;
    /// <summary>
    /// Seven tail entries: "Tail", then "Tail1" through "Tail6", ordered from base to tip.
    /// </summary>
    private int[] iTail;
    /// <summary>
    /// Entry f * 3 + seg is segment seg of finger f, which is how CurlFingers reads the array.
    /// </summary>
    private int[] iFingersL, iFingersR; // 4 пальца × 3
    /// <summary>
    /// Segment lengths and rest directions are measured once in Setup; SolveArm clamps reach with
    /// the lengths and maps bones from the rest directions.
    /// </summary>
    private float upperLenL, foreLenL, upperLenR, foreLenR;
    private Vector3 restDirUL, restDirFL, restDirUR, restDirFR;
    /// <summary>
    /// ChestPivotModel expressed relative to spine.2's rest position; Arms re-applies it with the
    /// chest's TransformPoint so the gun pivot moves with the chest.
    /// </summary>
    private Vector3 chestPivotLocal;
    /// <summary>
    /// Hand rotation, relative to the gun frame, that holds the left palm on the pump.
    /// </summary>
    private Quaternion leftGripRotGun;

    /// <summary>
    /// Stays false until Setup finds a non-empty bone array; until then LateUpdate retries Setup
    /// every frame and poses nothing.
    /// </summary>
    private bool ready;
    private CharacterModel characterModel;
    private CharacterBody body;
    private InputBankTest input;
    private CharacterMotor motor;
    /// <summary>
    /// time drives idle oscillations; phase is the gait cycle angle in radians.
    /// </summary>
    private float time;
    private float phase;
    /// <summary>
    /// Each blend is a 0..1 weight moved toward its target at a fixed rate, so state changes ease
    /// in over several frames.
    /// </summary>
    private float moveBlend, airBlend, sprintBlend;
    private Vector3 lastBodyPos;
    private bool hasLastPos;
    /// <summary>
    /// The previous smoothed velocity is kept so acceleration can be taken as their difference.
    /// </summary>
    private Vector3 smoothedVel, prevSmoothedVel;
    private Vector3 localAccel;
    private Vector3 moveDirLocal = Vector3.forward;
    /// <summary>
    /// Cosine of the previous frame's phase; a change of sign against the current cosine marks a
    /// footfall.
    /// </summary>
    private float lastCos;
    private bool wasGrounded = true;
    /// <summary>
    /// landT and pumpT start at 10 so the landing dip (under 0.35 s) and pump stroke (under 0.32 s)
    /// do not play on the first frames.
    /// </summary>
    private float landT = 10f;
    private float landStrength;
    private float recoil;
    private float pumpT = 10f;
    private Gesture gesture = Gesture.None;
    /// <summary>
    /// gestureT is normalized progress from 0 to 1, not seconds.
    /// </summary>
    private float gestureT = 1f, gestureDuration = 1f;
    /// <summary>
    /// Negative means alive; from PlayDeath on it counts seconds since death.
    /// </summary>
    private float deathT = -1f;
    private float earTwitchCooldown = 3f;
    private int earTwitchSide;
    private float earTwitchT = 10f;
    private float fidgetCooldown = 5f;
    /// <summary>
    /// hasAimFrame lets the first Arms call seed the smoothed frame instead of slerping from
    /// identity.
    /// </summary>
    private Quaternion smoothedAimFrame = Quaternion.identity;
    private bool hasAimFrame;

    // Опорные точки захвата оружия.
    private static readonly Vector3 ChestPivotModel = new(0f, 1.4f, 0.03f);
    /// <summary>
    /// GripOffset is measured in the smoothed aim frame from the chest pivot; SprintGripOffset is
    /// measured in the chest frame; the palm offsets are in each hand's local space.
    /// </summary>
    private static readonly Vector3 GripOffset = new(0.085f, -0.11f, 0.2f);
    private static readonly Vector3 SprintGripOffset = new(0.16f, -0.24f, 0.17f);
    private static readonly Vector3 PalmLocalL = new(-0.06f, -0.03f, 0f);
    private static readonly Vector3 PalmLocalR = new(0.06f, -0.03f, 0f);

    /// <summary>
    /// Setup returns early if bones are not yet assigned; LateUpdate retries it.
    /// </summary>
    private void Awake()
    {
        Setup();
    }

    private void Setup()
    {
        // Repeat calls after success and calls with no bones do nothing.
        if (ready || bones == null || bones.Length == 0)
        {
            return;
        }

        iRoot = Find("Root"); iSpine = Find("spine"); iSpine1 = Find("spine.1"); iSpine2 = Find("spine.2");
        iNeck = Find("Neck"); iHead = Find("Head");
        iUArmL = Find("upper_arm.L"); iFArmL = Find("forearm.L"); iHandL = Find("hand.L");
        iUArmR = Find("upper_arm.R"); iFArmR = Find("forearm.R"); iHandR = Find("hand.R");
        iThighL = Find("thigh.L"); iShinL = Find("shin.L"); iFootL = Find("foot.L"); iToeL = Find("toe.L");
        iThighR = Find("thigh.R"); iShinR = Find("shin.R"); iFootR = Find("foot.R"); iToeR = Find("toe.R");
        iEar1L = Find("Ear1.L"); iEar2L = Find("Ear2.L"); iEar1R = Find("Ear1.R"); iEar2R = Find("Ear2.R");
        iTail = new int[7];
        iTail[0] = Find("Tail");
        for (int i = 1; i < iTail.Length; i++)
        {
            iTail[i] = Find("Tail" + i);
        }

        iFingersL = new int[12];
        iFingersR = new int[12];
        for (int index = 0; index < iFingersL.Length; index++)
        {
            iFingersL[index] = Find("finger" + (index + 1) + ".L");
            iFingersR[index] = Find("finger" + (index + 1) + ".R");
        }

        // Rest directions and lengths are taken from model-space rest positions, so the IK
        // respects the rig's own proportions.
        restDirUL = (restModelPos[iFArmL] - restModelPos[iUArmL]).normalized;
        restDirFL = (restModelPos[iHandL] - restModelPos[iFArmL]).normalized;
        restDirUR = (restModelPos[iFArmR] - restModelPos[iUArmR]).normalized;
        restDirFR = (restModelPos[iHandR] - restModelPos[iFArmR]).normalized;
        upperLenL = (restModelPos[iFArmL] - restModelPos[iUArmL]).magnitude;
        foreLenL = (restModelPos[iHandL] - restModelPos[iFArmL]).magnitude;
        upperLenR = (restModelPos[iFArmR] - restModelPos[iUArmR]).magnitude;
        foreLenR = (restModelPos[iHandR] - restModelPos[iFArmR]).magnitude;
        // Offset of the chest pivot from spine.2 in rest model space.
        chestPivotLocal = ChestPivotModel - restModelPos[iSpine2];
        // Maps the hand's rest frame (forward along -x, up along -y) onto a pump-holding
        // orientation in gun space.
        leftGripRotGun = FromTo(new Vector3(0.55f, 0.05f, 0.83f).normalized, Vector3.up, Vector3.left, Vector3.down);

        characterModel = GetComponent<CharacterModel>();
        ready = true;
    }

    /// <summary>
    /// Linear search by exact name; null entries are skipped, and with duplicates the earliest
    /// index wins. A miss logs a warning and returns 0.
    /// </summary>
    private int Find(string boneName)
    {
        for (int i = 0; i < bones.Length; i++)
        {
            if (bones[i] && bones[i].name == boneName)
            {
                return i;
            }
        }

        Log.Warning("ProtogenAnimator: missing bone " + boneName);
        return 0;
    }

    // Кватернион вращения из (restDir, restUp) — в (targetDir, targetUp).
    private static Quaternion FromTo(Vector3 targetDir, Vector3 targetUp, Vector3 restDir, Vector3 restUp)
    {
        // The inverse rest look-rotation takes restDir to +z and restUp into the z-y plane, and
        // the target look-rotation then takes them to targetDir and targetUp. For example,
        // FromTo(up, back, forward, up) turns forward into up.
        return Quaternion.LookRotation(targetDir, targetUp) * Quaternion.Inverse(Quaternion.LookRotation(restDir, restUp));
    }

    // ---- Публичные триггеры анимации ----

    public void PlayFire()
    {
        // Recoil decays at 5 per second, so a full kick fades in 0.2 s. The pump stroke plays only
        // while pumpT is in [0, 0.32), so it runs from 0.12 s to 0.44 s after the shot.
        recoil = 1f;
        pumpT = -0.12f; // лёгкая задержка дёрганья цевьём
    }

    /// <summary>
    /// A new gesture replaces any gesture already playing and restarts it from zero.
    /// </summary>
    public void PlayGesture(Gesture g, float duration)
    {
        gesture = g;
        gestureT = 0f;
        // The 0.1 s floor bounds how fast gestureT advances; a 0.5 s gesture gains dt * 2 per
        // frame.
        gestureDuration = Mathf.Max(0.1f, duration);
    }

    public void PlayDeath()
    {
        // Only the first call starts the clock, so repeated calls don't restart the fall.
        if (deathT < 0f)
        {
            deathT = 0f;
        }
    }

    private void LateUpdate()
    {
        if (!ready)
        {
            Setup();
            if (!ready)
            {
                return;
            }
        }

        float dt = Time.deltaTime;
        // A zero dt, as while paused, would divide by zero in the velocity and acceleration steps.
        if (dt <= 0f)
        {
            return;
        }

        time += dt;
        ResolveLinks();
        // Order matters: UpdateInputs refreshes shared state, and ResetPose clears last frame's
        // pose. UpperBody multiplies onto the spine rotations Locomotion wrote, Arms reads the
        // chest's final world rotation, and DeathPose blends from the finished pose.
        UpdateInputs(dt, out Vector3 aimDir, out bool grounded, out bool sprinting, out float speed, out Vector3 planarDir);
        ResetPose();
        Locomotion(dt, grounded, speed, planarDir);
        UpperBody(dt, aimDir);
        Arms(dt, aimDir);
        Secondary(dt, speed);
        if (deathT >= 0f)
        {
            DeathPose(dt);
        }
    }

    private void ResolveLinks()
    {
        // Once a body is found this is skipped; until then input and motor stay null, so the
        // character counts as grounded and uses the fallback aim.
        if (displayMode || body)
        {
            return;
        }

        if (!characterModel)
        {
            characterModel = GetComponent<CharacterModel>();
        }

        if (characterModel && characterModel.body)
        {
            body = characterModel.body;
            input = body.inputBank;
            motor = body.characterMotor;
        }
    }

    private void UpdateInputs(float dt, out Vector3 aimDir, out bool grounded, out bool sprinting, out float speed, out Vector3 planarDir)
    {
        Quaternion inv = Quaternion.Inverse(transform.rotation);

        // Скорости: по позиции тела, сглаженные; ускорение — во вращении тела.
        Vector3 bodyPos = body ? body.transform.position : transform.position;
        Vector3 velWorld = Vector3.zero;
        if (hasLastPos)
        {
            velWorld = (bodyPos - lastBodyPos) / dt;
            // Limits speed to 60 units per second: a 0.5 step in 1/60 s (30/s) is kept, while a 2
            // step (120/s) is dropped as a teleport.
            if (velWorld.sqrMagnitude > 60f * 60f)
            {
                velWorld = Vector3.zero; // телепорт/резкий скачок позиции — игнорируем
            }
        }

        lastBodyPos = bodyPos;
        hasLastPos = true;

        prevSmoothedVel = smoothedVel;
        // Frame-rate independent exponential smoothing: each frame closes a fraction 1 - e^(-14
        // dt) of the gap, about 0.21 at 60 fps.
        smoothedVel = Vector3.Lerp(smoothedVel, velWorld, 1f - Mathf.Exp(-14f * dt));
        // Acceleration comes from smoothed velocities, so single-frame position jitter is damped
        // before it reaches lean, tail and ears.
        Vector3 accelWorldSmoothed = (smoothedVel - prevSmoothedVel) / dt;
        localAccel = Vector3.Lerp(localAccel, inv * accelWorldSmoothed, 1f - Mathf.Exp(-6f * dt));

        Vector3 vLocal = inv * smoothedVel;
        Vector3 planar = new(vLocal.x, 0f, vLocal.z);
        speed = planar.magnitude;
        // Below 0.3 the direction is held, because a near-zero velocity gives a noisy heading.
        if (speed > 0.3f)
        {
            moveDirLocal = Vector3.Slerp(moveDirLocal, planar / speed, 1f - Mathf.Exp(-10f * dt));
        }
        planarDir = moveDirLocal;

        // Without a motor the character counts as grounded.
        grounded = !motor || motor.isGrounded;
        sprinting = body && body.isSprinting;

        if (displayMode)
        {
            grounded = true;
            sprinting = false;
            speed = 0f;
        }

        // Прицел.
        if (input && !displayMode)
        {
            aimDir = input.aimDirection;
        }
        else
        {
            // Fallback aim is the model's forward turned 8° down and 12° left.
            aimDir = transform.rotation * Quaternion.Euler(8f, -12f, 0f) * Vector3.forward;
        }

        // A near-zero aim vector is replaced by the model's forward so the angle math below stays
        // defined.
        if (aimDir.sqrMagnitude < 0.01f)
        {
            aimDir = transform.forward;
        }

        // Сглаженные веса состояний.
        moveBlend = Mathf.MoveTowards(moveBlend, speed > 0.4f ? Mathf.Clamp01(speed / 3f) : 0f, dt * 5f);
        // Leaving the air blends back at 10 per second, twice the take-off rate.
        airBlend = Mathf.MoveTowards(airBlend, grounded ? 0f : 1f, dt * (grounded ? 10f : 5f));
        sprintBlend = Mathf.MoveTowards(sprintBlend, sprinting ? 1f : 0f, dt * 6f);

        // A landing needs a fresh air-to-ground change with local downward speed above 4; strength
        // is speed / 20, so falling at 10 gives 0.5 and 20 or more gives 1.
        if (grounded && !wasGrounded && vLocal.y < -4f)
        {
            landT = 0f;
            landStrength = Mathf.Clamp01(-vLocal.y / 20f);
        }

        wasGrounded = grounded;
        landT += dt;
        recoil = Mathf.Max(0f, recoil - dt * 5f);
        pumpT += dt;

        if (gesture != Gesture.None)
        {
            // The gesture ends when normalized progress reaches 1.
            gestureT += dt / gestureDuration;
            if (gestureT >= 1f)
            {
                gesture = Gesture.None;
            }
        }

        if (deathT >= 0f)
        {
            deathT += dt;
        }

        if (displayMode)
        {
            // Случайные «подёргивания» оружием в режиме показа.
            fidgetCooldown -= dt;
            if (fidgetCooldown <= 0f)
            {
                fidgetCooldown = UnityEngine.Random.Range(5f, 8f);
                // PlayFire starts a pump stroke, then recoil is cut to 0.25 for a smaller kick.
                PlayFire();
                recoil = 0.25f;
            }
        }
    }

    private void ResetPose()
    {
        // Rotations return to identity and positions to rest, so later stages can write absolute
        // values or compose onto a clean rest pose without drift.
        for (int i = 0; i < bones.Length; i++)
        {
            Transform bone = bones[i];
            if (!bone)
            {
                continue;
            }

            bone.localRotation = Quaternion.identity;
            bone.localPosition = restLocalPos[i];
        }
    }

    private void Locomotion(float dt, bool grounded, float speed, Vector3 moveDir)
    {
        // 0 at speed 2 or less, 1 at 11 or more.
        float speedFactor = Mathf.Clamp01((speed - 2f) / 9f);

        if (grounded)
        {
            // Phase advances one full cycle per stride length travelled: at speed 6.5, speedFactor
            // is 0.5, stride is 2.2, giving about 2.95 cycles per second.
            float stride = Mathf.Lerp(1.5f, 2.9f, speedFactor);
            phase += speed * dt / stride * Mathf.PI * 2f;
        }
        else
        {
            // In the air the cycle drifts at 2 radians per second regardless of speed.
            phase += dt * 2f;
        }

        // Wrapping at 100 full cycles keeps phase small for float precision; being a multiple of
        // 2π, it leaves sine and cosine continuous.
        phase = Mathf.Repeat(phase, Mathf.PI * 200f);
        float s = Mathf.Sin(phase);
        float c = Mathf.Cos(phase);

        // Ось качения — перпендикуляр к горизонтальному направлению движения.
        float cycleAmp = Mathf.Lerp(26f, 44f, speedFactor) * moveBlend;
        // Legs swing about the axis perpendicular to travel, so strafing swings them sideways.
        Vector3 cycleAxis = Vector3.Cross(Vector3.up, moveDir);
        if (cycleAxis.sqrMagnitude < 0.0001f)
        {
            cycleAxis = Vector3.right;
        }
        cycleAxis.Normalize();

        // Шаг: при смене знака косинуса фазы ставится стопа.
        if (grounded && moveBlend > 0.5f && Mathf.Sign(c) != Mathf.Sign(lastCos) && !displayMode)
        {
            // Cosine crosses zero twice per cycle, once per foot; a crossing into positive cosine
            // is reported as the right foot.
            Footstep(c >= 0f);
        }

        lastCos = c;

        float thighBase = 8f * moveBlend + 4f;
        float kneeSwing = Mathf.Lerp(38f, 60f, speedFactor) * moveBlend;

        // Opposite signs make the thighs alternate.
        Quaternion thighL = Quaternion.AngleAxis(-cycleAmp * s, cycleAxis);
        Quaternion thighR = Quaternion.AngleAxis(cycleAmp * s, cycleAxis);
        // Each knee adds swing bend only on its half of the cycle, over a base bend of 4° at rest
        // and 12° when fully moving.
        float kneeL = thighBase + kneeSwing * Mathf.Max(0f, c);
        float kneeR = thighBase + kneeSwing * Mathf.Max(0f, -c);

        float vertUp = (Quaternion.Inverse(transform.rotation) * smoothedVel).y;
        // 0 when falling at 3 or faster and 1 when rising at 9, so legs tuck more while going up.
        float inAir01 = Mathf.Clamp01((vertUp + 3f) / 12f);

        // Поза в воздухе: поджатые ноги.
        Quaternion airThighL = Quaternion.AngleAxis(-(18f + 30f * inAir01), Vector3.right);
        Quaternion airThighR = Quaternion.AngleAxis(-(4f + 14f * inAir01), Vector3.right);
        float airKneeL = 30f + 45f * inAir01;
        float airKneeR = 22f + 30f * inAir01;

        // Приземление — подгиб ног.
        float landPulse = landT < 0.35f ? Mathf.Sin(landT / 0.35f * Mathf.PI) * (0.4f + landStrength) : 0f;

        // landPulse is a sine hump over 0.35 s with a peak of 0.4 plus landStrength, bending both
        // knees up to 25° per unit.
        float kneeLFinal = Mathf.Lerp(kneeL, airKneeL, airBlend) + landPulse * 25f;
        float kneeRFinal = Mathf.Lerp(kneeR, airKneeR, airBlend) + landPulse * 25f;

        // Левая.
        SetLeg(iThighL, iShinL, iFootL, iToeL,
            Quaternion.Slerp(thighL, airThighL, airBlend) * Quaternion.AngleAxis(-landPulse * 14f, Vector3.right),
            kneeLFinal,
            grounded ? Mathf.Max(0f, c) : 0.5f);

        // Правая.
        SetLeg(iThighR, iShinR, iFootR, iToeR,
            Quaternion.Slerp(thighR, airThighR, airBlend) * Quaternion.AngleAxis(-landPulse * 14f, Vector3.right),
            kneeRFinal,
            grounded ? Mathf.Max(0f, -c) : 0.5f);

        // Таз: вертикальное «качание» на двойной частоте шага, небольшой боковой наклон.
        float bob = 0.045f * moveBlend * (1f - airBlend) * s * s;
        // The bob above uses s squared so the pelvis dips twice per cycle, once per footfall;
        // breathing plays only while standing.
        float breath = (1f - moveBlend) * 0.012f * Mathf.Sin(time * 0.6f);
        float landDip = 0.02f * moveBlend + landPulse * 0.12f + 0.03f * sprintBlend;
        // The pelvis offset is absolute from rest, so DeathPose can later blend from it.
        bones[iRoot].localPosition = restLocalPos[iRoot] + new Vector3(breath, -bob - landDip, 0f);

        // Туловище: лёгкий наклон под ускорением/замедлением + компенсация крена от бедер.
        float forwardLean = 4f * moveBlend + 10f * sprintBlend + Mathf.Clamp(localAccel.z * 0.6f, -6f, 8f);
        // Lean follows local acceleration, clamped so hard starts and stops don't fold the torso.
        float sideLean = Mathf.Clamp(-localAccel.x * 0.5f, -8f, 8f);
        bones[iSpine].localRotation = Quaternion.Euler(0f, 7f * s * moveBlend, 3f * s * moveBlend + sideLean * 0.5f);
        float grounding = Mathf.Sin(time * 1.7f) * (1f - moveBlend * 0.7f);
        bones[iSpine1].localRotation = Quaternion.Euler(forwardLean * 0.6f + grounding * 1.2f + landPulse * 8f, -9f * s * moveBlend, -sideLean * 0.3f);
        bones[iSpine2].localRotation = Quaternion.Euler(forwardLean * 0.4f + grounding * 0.8f, 0f, 0f);
    }

    private void SetLeg(int thigh, int shin, int foot, int toe, Quaternion thighRot, float knee, float liftPhase)
    {
        // The foot counter-rotates slightly more than the knee bend (1.05 times) so the sole stays
        // roughly level.
        bones[thigh].localRotation = thighRot;
        bones[shin].localRotation = Quaternion.AngleAxis(knee, Vector3.right);
        bones[foot].localRotation = Quaternion.AngleAxis(-knee * 1.05f, Vector3.right);

        // Поднятие носка: пальцы смотрят вверх только во время подъёма ноги; на земле — ровно.
        Quaternion toeRef = transform.rotation;
        float upAmount = liftPhase * 22f * moveBlend + airBlend * 18f;
        // The toe's world rotation is pulled 75% toward the model's facing pitched up by upAmount,
        // so it mostly ignores foot tilt and lifts only on the raised leg or in the air.
        bones[toe].rotation = Quaternion.Slerp(bones[foot].rotation, toeRef * Quaternion.AngleAxis(upAmount, Vector3.right), 0.75f);
    }

    private void Footstep(bool rightFoot)
    {
        // Nothing plays without a body; dust spawns only while sprinting, at the toe of the
        // stepping foot.
        if (!body)
        {
            return;
        }

        if (!string.IsNullOrEmpty(footstepSound))
        {
            Util.PlaySound(footstepSound, body.gameObject);
        }

        if (footstepDust && body.isSprinting)
        {
            Transform anchor = bones[rightFoot ? iToeR : iToeL];
            Instantiate(footstepDust, anchor.position, Quaternion.identity);
        }
    }

    private void UpperBody(float dt, Vector3 aimDir)
    {
        Vector3 localAim = Quaternion.Inverse(transform.rotation) * aimDir;
        float yawDeg = Mathf.Atan2(localAim.x, localAim.z) * Mathf.Rad2Deg;
        float pitchDeg = Mathf.Asin(Mathf.Clamp(localAim.y, -1f, 1f)) * Mathf.Rad2Deg;

        // При прицеле назад поворот торса гаснет.
        float aimGate = Mathf.InverseLerp(150f, 110f, Mathf.Abs(yawDeg));
        // aimGate is 1 for yaw within 110° and 0 beyond 150°, so 130° gives 0.5. Sprinting keeps a
        // fifth of the yaw turn and removes pitch entirely.
        float aimScale = (1f - sprintBlend * 0.8f) * aimGate;
        float yaw = Mathf.Clamp(yawDeg, -70f, 70f) * aimScale;
        float pitch = Mathf.Clamp(-pitchDeg, -40f, 40f) * (1f - sprintBlend) * aimGate;

        // Yaw splits 40/60 between the two spine bones, so together they turn the full clamped
        // amount on top of the locomotion rotations.
        bones[iSpine1].localRotation = bones[iSpine1].localRotation * Quaternion.Euler(pitch * 0.15f, yaw * 0.4f, 0f);
        bones[iSpine2].localRotation = bones[iSpine2].localRotation * Quaternion.Euler(pitch * 0.25f, yaw * 0.6f, 0f);
        // Recoil tips the chest back by up to 4°.
        bones[iSpine2].localRotation = bones[iSpine2].localRotation * Quaternion.Euler(-recoil * 4f, 0f, 0f);

        // Голова: доводит остаток прицела в системе груди.
        Quaternion chestRotation = bones[iSpine2].rotation;
        // Aim is re-measured in the turned chest frame, so the head takes only the remaining
        // angle.
        Vector3 aimInChest = Quaternion.Inverse(chestRotation) * aimDir;
        float headYaw = Mathf.Clamp(Mathf.Atan2(aimInChest.x, aimInChest.z) * Mathf.Rad2Deg, -70f, 70f) * aimGate;
        float headPitch = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(aimInChest.y, -1f, 1f)) * Mathf.Rad2Deg, -55f, 50f);
        Quaternion headRotation = chestRotation * Quaternion.Euler(-headPitch, headYaw, 0f);
        // The neck takes 35% of the head's turn, easing the joint.
        bones[iNeck].rotation = Quaternion.Slerp(chestRotation, headRotation, 0.35f);
        bones[iHead].rotation = headRotation;
    }

    private void Arms(float dt, Vector3 aimDir)
    {
        Transform chest = bones[iSpine2];
        Quaternion chestRotation = chest.rotation;
        Vector3 chestPivot = chest.TransformPoint(chestPivotLocal);

        // Целевой кадр прицеливания, ограниченный (грудь довольно стабильна).
        Vector3 localAim = Quaternion.Inverse(chestRotation) * aimDir;
        // The gun frame turns at most 30° sideways from the chest but pitches up to 75°.
        float yaw = Mathf.Clamp(Mathf.Atan2(localAim.x, localAim.z) * Mathf.Rad2Deg, -30f, 30f);
        float pitch = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(localAim.y, -1f, 1f)) * Mathf.Rad2Deg, -75f, 75f);
        Quaternion targetFrame = chestRotation * Quaternion.Euler(-pitch, yaw, 0f);
        if (!hasAimFrame)
        {
            smoothedAimFrame = targetFrame;
            hasAimFrame = true;
        }

        // Smoothing at rate 25 lets the gun lag slightly behind fast aim changes.
        smoothedAimFrame = Quaternion.Slerp(smoothedAimFrame, targetFrame, 1f - Mathf.Exp(-25f * dt));

        float recoilSq = recoil * recoil;
        Quaternion aimGunRot = smoothedAimFrame * Quaternion.Euler(-16f * recoilSq, 0f, 0f);
        // Squaring recoil makes the kick fade faster: at recoil 0.5 the 16° tilt and the grip
        // shift up and back are a quarter of full.
        Vector3 gripPoint = chestPivot + smoothedAimFrame * (GripOffset + new Vector3(0f, 0.03f * recoilSq, -0.07f * recoilSq));

        if (sprintBlend > 0f)
        {
            // Sprint carry pose is fixed relative to the chest and blended in by sprintBlend.
            Quaternion sprintGunRot = chestRotation * Quaternion.Euler(-35f, -58f, 20f);
            Vector3 sprintGrip = chestPivot + chestRotation * SprintGripOffset;
            aimGunRot = Quaternion.Slerp(aimGunRot, sprintGunRot, sprintBlend);
            gripPoint = Vector3.Lerp(gripPoint, sprintGrip, sprintBlend);
        }

        // Правая кисть — на ручке оружия.
        Quaternion handR = aimGunRot * Quaternion.Inverse(gunLocalRot);
        // Solving gun = hand * gunLocalRot for hand, then offsetting by gunLocalPos places the
        // wrist so the gun lands on gripPoint.
        Vector3 targetR = gripPoint - handR * gunLocalPos;
        // Pole vectors choose the elbow bend: the right elbow points out, down and back.
        Vector3 poleR = chestRotation * new Vector3(0.7f, -1f, -0.35f);
        SolveArm(iUArmR, iFArmR, iHandR, upperLenR, foreLenR, restDirUR, restDirFR, targetR, handR, poleR);

        // Левая кисть — на цевье, которое ходит при перезарядке.
        float pump01 = 0f;
        // A 0.32 s sine stroke slides the pump back up to 0.075 and returns it.
        if (pumpT >= 0f && pumpT < 0.32f)
        {
            pump01 = Mathf.Sin(pumpT / 0.32f * Mathf.PI) * 0.075f;
        }

        if (pump)
        {
            pump.localPosition = pumpRestLocal + Vector3.back * pump01;
        }

        // Without a gun the left hand heads for the right-hand target.
        Vector3 gripGun = gun ? gun.TransformPoint(pumpGripGun + Vector3.back * pump01) : targetR;
        Quaternion handL = aimGunRot * leftGripRotGun;
        // Subtracting the rotated palm offset puts the palm, not the wrist pivot, on the grip.
        Vector3 targetL = gripGun - handL * PalmLocalL;
        float gestureOpen = 0f;

        if (gesture != Gesture.None)
        {
            // Проигрывание жеста: 0..0.18 подъём, 0.18..0.68 удержание, 0.68..1 спуск.
            float u = Mathf.Clamp01(gestureT);
            // Weight rises over the first 18% and falls over the last 32%: at u = 0.09 it is 0.5,
            // and from 0.18 to 0.68 it is 1.
            float gestureBlend = Mathf.SmoothStep(0f, 1f, u / 0.18f) * (1f - Mathf.SmoothStep(0f, 1f, (u - 0.68f) / 0.32f));
            GestureTarget(gesture, u, chestPivot, smoothedAimFrame, out Vector3 gPos, out Quaternion gRot, out float gOpen);
            targetL = Vector3.Lerp(targetL, gPos, gestureBlend);
            handL = Quaternion.Slerp(handL, gRot, gestureBlend);
            gestureOpen = gOpen * gestureBlend;
        }

        Vector3 poleL = chestRotation * new Vector3(-0.6f, -1f, -0.2f);
        SolveArm(iUArmL, iFArmL, iHandL, upperLenL, foreLenL, restDirUL, restDirFL, targetL, handL, poleL);

        // Пальцы: правый пистолетный хват — прижаты к ручке.
        CurlFingers(iFingersR, -1f, 72f, 30f);
        // Opposite signs mirror the curl between hands; the left grip opens as gestureOpen rises,
        // from 65° and 28° closed to 5° and 0° open.
        CurlFingers(iFingersL, +1f, Mathf.Lerp(65f, 5f, gestureOpen), Mathf.Lerp(28f, 0f, gestureOpen));
    }

    // Мировая цель левой кисти для жеста.
    private void GestureTarget(Gesture g, float u, Vector3 pivot, Quaternion aim, out Vector3 pos, out Quaternion rot, out float open)
    {
        // Positions are offsets from the chest pivot in the smoothed aim frame; any gesture other
        // than Zap or Sweep uses the Throw motion.
        open = 1f;
        switch (g)
        {
            case Gesture.Zap:
                // Левая рука вытягивается вперёд, ладонь к цели.
                float zap01 = Mathf.SmoothStep(0f, 1f, u / 0.3f);
                // The hand reaches forward over the first 30% of the gesture and then holds.
                pos = pivot + aim * Vector3.Lerp(new Vector3(-0.2f, -0.06f, 0.25f), new Vector3(-0.25f, -0.01f, 0.5f), zap01);
                rot = aim * FromTo(new Vector3(0f, 1f, 0.3f).normalized, Vector3.forward, Vector3.left, Vector3.down);
                break;
            case Gesture.Sweep:
                // Ладонь (up) поворачивается с forward к влево-вперёд.
                float sweep01 = Mathf.SmoothStep(0f, 1f, (u - 0.1f) / 0.5f);
                // The sweep runs from 10% to 60% of the gesture.
                pos = pivot + aim * Vector3.Lerp(new Vector3(-0.12f, -0.02f, 0.46f), new Vector3(-0.48f, 0.02f, 0.26f), sweep01);
                Vector3 sweepUp = Vector3.Slerp(Vector3.forward, new Vector3(-0.7f, 0f, 0.7f).normalized, sweep01);
                rot = aim * FromTo(Vector3.up, sweepUp, Vector3.left, Vector3.down);
                break;
            default: // Throw: замах назад-вверх, затем бросок вперёд
                Vector3 throwLow = new Vector3(-0.26f, 0.22f, -0.12f);
                Vector3 throwHigh = new Vector3(-0.1f, 0.12f, 0.52f);
                // Wind-up to throwLow, behind and raised, over the first 35%; then forward to
                // throwHigh by 55%, held after.
                Vector3 throwPos = u < 0.35f
                    ? Vector3.Lerp(new Vector3(-0.2f, 0f, 0.2f), throwLow, Mathf.SmoothStep(0f, 1f, u / 0.35f))
                    : Vector3.Lerp(throwLow, throwHigh, Mathf.SmoothStep(0f, 1f, (u - 0.35f) / 0.2f));
                pos = pivot + aim * throwPos;
                // Ладонь вверх -> перед ладони к цели.
                Vector3 toward = u < 0.35f ? new Vector3(0f, 1f, -0.3f) : new Vector3(0f, 0.2f, 1f);
                rot = aim * FromTo(toward.normalized, Vector3.down + Vector3.forward * 0.3f, Vector3.left, Vector3.down);
                // The hand stays mostly closed during the wind-up and opens fully from 40% on, as
                // the release.
                open = u < 0.4f ? 0.2f : 1f;
                break;
        }
    }

    /// <summary>
    /// Two-bone IK: the law of cosines places the elbow in the plane of the shoulder-target line
    /// and the pole, and bones are rotated from their rest directions.
    /// </summary>
    private void SolveArm(int iUpper, int iFore, int iHand, float upperLen, float foreLen, Vector3 restDirUp, Vector3 restDirFore, Vector3 target, Quaternion handRot, Vector3 pole)
    {
        Transform upper = bones[iUpper];
        Transform fore = bones[iFore];
        Transform hand = bones[iHand];

        Vector3 shoulder = upper.position;
        Vector3 toTarget = target - shoulder;
        float dist = toTarget.magnitude;
        // With the target on the shoulder there is no direction, so the arm keeps its reset pose.
        if (dist < 0.0001f)
        {
            return;
        }

        Vector3 targetDir = toTarget / dist;
        // Reach is clamped so a triangle always exists; a target out of reach leaves the wrist
        // short along the same line.
        float reach = Mathf.Clamp(dist, Mathf.Abs(upperLen - foreLen) + 0.01f, upperLen + foreLen - 0.002f);
        // Angle at the shoulder between target line and upper arm: with both segments 0.3 and
        // reach 0.3, cos is 0.5, or 60°.
        float cosElbow = Mathf.Clamp((upperLen * upperLen + reach * reach - foreLen * foreLen) / (2f * upperLen * reach), -1f, 1f);
        float sinElbow = Mathf.Sqrt(1f - cosElbow * cosElbow);

        // Removing the pole's component along the target line leaves the direction the elbow bends
        // toward.
        Vector3 poleProjected = pole - targetDir * Vector3.Dot(pole, targetDir);
        if (poleProjected.sqrMagnitude < 1e-6f)
        {
            // A pole parallel to the target line is replaced by a direction built from the model's
            // right axis.
            poleProjected = Vector3.Cross(targetDir, transform.right);
        }
        poleProjected.Normalize();

        Vector3 elbow = shoulder + upperLen * (targetDir * cosElbow + poleProjected * sinElbow);
        // The wrist sits at the clamped reach, so the hand may stop short of the target.
        Vector3 wrist = shoulder + targetDir * reach;

        Vector3 upperD = (elbow - shoulder).normalized;
        Vector3 foreD = (wrist - elbow).normalized;

        // Согласованный кадр плоскости руки, чтобы не было крутки.
        Vector3 planeN = Vector3.Cross(upperD, foreD);
        // A straight arm gives no plane from the two segments, so the pole is used instead.
        if (planeN.sqrMagnitude < 1e-6f)
        {
            planeN = Vector3.Cross(upperD, poleProjected);
        }
        planeN.Normalize();

        // Each bone's rest direction maps onto its new direction with rest model-forward as up,
        // keeping both segments in the arm plane without twist; the hand takes its world rotation
        // directly.
        upper.rotation = FromTo(upperD, Vector3.Cross(planeN, upperD), restDirUp, Vector3.forward);
        fore.rotation = FromTo(foreD, Vector3.Cross(planeN, foreD), restDirFore, Vector3.forward);
        hand.rotation = handRot;
    }

    // Пальцы: [0..3] = большой, указательный, средний, безымянный; в каждом 3 фаланги.
    private void CurlFingers(int[] fingers, float sign, float curl, float thumbCurl)
    {
        // Thumb joints bend about local x by thumbCurl, the base fully and the rest at 60%; other
        // fingers bend about local z, the base at 0.9 and the rest at 1.05, so curl 72 gives 64.8°
        // and 75.6°.
        for (int f = 0; f < 4; f++)
        {
            for (int seg = 0; seg < 3; seg++)
            {
                Transform finger = bones[fingers[f * 3 + seg]];
                if (f == 0)
                {
                    // Большой: поперёк.
                    finger.localRotation = Quaternion.AngleAxis(thumbCurl * (seg == 0 ? 1f : 0.6f), Vector3.right);
                }
                else
                {
                    finger.localRotation = Quaternion.AngleAxis(sign * curl * (seg == 0 ? 0.9f : 1.05f), Vector3.forward);
                }
            }
        }
    }

    private void Secondary(float dt, float speed)
    {
        // sp reaches 1 at speed 9 and straightens the tail and calms its sway.
        float sp = Mathf.Clamp01(speed / 9f);
        // The tail swings against lateral and vertical acceleration, trailing the motion.
        float sideTail = Mathf.Clamp(-localAccel.x * 1.6f, -25f, 25f);
        float liftTail = Mathf.Clamp(-localAccel.y * 0.8f, -15f, 15f);

        for (int i = 0; i < iTail.Length; i++)
        {
            // k grows from 1/7 at the base to 1 at the tip, so acceleration bends later segments
            // more.
            float k = (float)(i + 1) / iTail.Length;
            // The base segment droops 30° and the others 6.5° each, flattening up to 55% at speed;
            // being airborne lifts them.
            float pitch = (i == 0 ? -30f : -6.5f) * (1f - 0.55f * sp) + airBlend * (i == 0 ? 12f : 2f);
            // Each segment lags 0.75 radians behind the previous, making a wave run down the tail,
            // with amplitude growing toward the tip.
            float yaw = (3f + i * 2.2f) * Mathf.Sin(time * 2.1f - i * 0.75f) * (1f - 0.4f * sp);
            float roll = 3f * Mathf.Sin(phase * 2f - i * 0.5f) * moveBlend;
            bones[iTail[i]].localRotation = Quaternion.Euler(pitch + roll + liftTail * k * 0.4f, yaw + sideTail * k * 0.35f, 0f);
        }

        earTwitchCooldown -= dt;
        if (earTwitchCooldown <= 0f)
        {
            // Integer Range excludes its maximum, so the side is 0, 1 or 2.
            earTwitchCooldown = UnityEngine.Random.Range(2.5f, 6f);
            earTwitchT = 0f;
            earTwitchSide = UnityEngine.Random.Range(0, 3); // 0 — левое, 1 — правое, 2 — оба
        }

        earTwitchT += dt;
        // A twitch is a 0.28 s sine hump peaking at 18°.
        float twitch = earTwitchT < 0.28f ? Mathf.Sin(earTwitchT / 0.28f * Mathf.PI) * 18f : 0f;
        // Ears fold back when sprinting or moving and perk up with recoil.
        float earPitch = -18f * sprintBlend - 6f * moveBlend + 10f * recoil;
        // Opposite roll signs mirror the twitch between ears.
        bones[iEar1L].localRotation = Quaternion.Euler(earPitch, 0f, earTwitchSide == 1 ? 0f : -twitch);
        bones[iEar1R].localRotation = Quaternion.Euler(earPitch, 0f, earTwitchSide == 0 ? 0f : twitch);

        // The second segments sway in opposite directions.
        float sway = Mathf.Sin(time * 3.1f) * 3f;
        bones[iEar2L].localRotation = Quaternion.Euler(earPitch * 0.4f + sway, 0f, 0f);
        bones[iEar2R].localRotation = Quaternion.Euler(earPitch * 0.4f - sway, 0f, 0f);
    }

    private void DeathPose(float dt)
    {
        // k ramps over the first 0.45 s; the fall starts at 0.35 s and completes at 0.9 s. The
        // pose is rebuilt every frame, so from 0.9 s on the result is fully the fixed death pose.
        float k = Mathf.SmoothStep(0f, 1f, deathT / 0.45f);
        float fall = Mathf.SmoothStep(0f, 1f, (deathT - 0.35f) / 0.55f);

        Transform root = bones[iRoot];
        // The pelvis drops 0.42 and shifts 0.15 forward, then pitches 78° forward as the fall
        // proceeds.
        root.localPosition = Vector3.Lerp(root.localPosition, restLocalPos[iRoot] + new Vector3(0f, -0.42f, 0.15f), k);
        root.localRotation = Quaternion.Slerp(root.localRotation, Quaternion.Euler(78f, 0f, 6f), fall);

        // Thighs, shins and feet fold into a kneel over the same ramp as the drop.
        foreach (int thigh in new[]{iThighL, iThighR})
            bones[thigh].localRotation = Quaternion.Slerp(bones[thigh].localRotation, Quaternion.Euler(-75f, 0f, 0f), k);
        foreach (int shin in new[]{iShinL, iShinR})
            bones[shin].localRotation = Quaternion.Slerp(bones[shin].localRotation, Quaternion.Euler(105f, 0f, 0f), k);
        foreach (int foot in new[]{iFootL, iFootR})
            bones[foot].localRotation = Quaternion.Slerp(bones[foot].localRotation, Quaternion.Euler(-30f, 0f, 0f), k);

        bones[iSpine1].localRotation = Quaternion.Slerp(bones[iSpine1].localRotation, Quaternion.Euler(25f, 0f, 0f), k);
        bones[iHead].localRotation = Quaternion.Slerp(bones[iHead].localRotation, Quaternion.Euler(35f, 15f, 0f), k);

        // The tail settles only with the fall, after the legs have folded.
        for (int i = 0; i < iTail.Length; i++)
        {
            bones[iTail[i]].localRotation = Quaternion.Slerp(bones[iTail[i]].localRotation, Quaternion.Euler(-8f, 4f, 0f), fall);
        }
    }
}
