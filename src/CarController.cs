/*
 * Each physics step moves the car's speed toward MaxSpeed, or toward 0 while the car is held,
 * turns it by the steering input, and sets its velocity along its forward axis. It then scans the
 * ground pieces gathered once in Start to find the height over the ground and the surface tag, and
 * feeds both to the particles, shadow and trails. A hit by anything that is not ground or a coin
 * sets GotHit. KillCar stops the car and asks UIController for a restart after a pause, while
 * ResetToStart puts back the pose saved in Awake.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Drives a track car through its Rigidbody: speed toward MaxSpeed, steering by the race's steer
/// buttons or the Horizontal axis, and the ground and hit effects. Ground pieces are the non-trigger
/// BoxColliders tagged with a Tags.TAG name; the car's pivot is its lowest point.
/// </summary>
public class CarController : MonoBehaviour
{
    /// <summary>
    /// Seconds between KillCar and its call to UIController.ButtonRestart.
    /// </summary>
    private const float KillRestartDelay = 1f;

    public int playerNumber = 1;
    public float MaxSpeed = 12f;
    public float Acceleration = 8f;
    public float SteerSpeed = 120f;

    [HideInInspector]
    public bool raceIsFinished;

    /// <summary>
    /// Only ResetToStart clears it again.
    /// </summary>
    public bool GotHit { get; private set; }

    private Rigidbody _rigidbody;
    private Vector3 _startPosition;
    private Quaternion _startRotation;
    /// <summary>
    /// Starts at 0 and only moves toward 0 or MaxSpeed, so it stays in that range while MaxSpeed is
    /// positive.
    /// </summary>
    private float _speed;
    private bool _left;
    private bool _right;
    private bool _killed;
    /// <summary>
    /// Seconds grounded without a break, and seconds grounded while turning at speed; each drops to
    /// 0 as soon as its condition fails.
    /// </summary>
    private float _groundTimer;
    private float _steerTimer;

    private CarParticles[] _particles;
    private CarShadow _shadow;
    private CarTrails _trails;
    private HitParticles _hitParticles;
    private BoxCollider[] _grounds;

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _startPosition = transform.position;
        _startRotation = transform.rotation;
    }

    private void Start()
    {
        _particles = GetComponentsInChildren<CarParticles>();
        _shadow = GetComponentInChildren<CarShadow>();
        _trails = GetComponentInChildren<CarTrails>();
        _hitParticles = GetComponentInChildren<HitParticles>();
        if (_hitParticles != null) _hitParticles.CreatePool();
        // The list is built once, so colliders created later are never scanned; trigger colliders
        // never count as ground.
        _grounds = Array.FindAll(FindObjectsOfType<BoxCollider>(), c => !c.isTrigger && IsGround(c.gameObject));
    }

    private void FixedUpdate()
    {
        var dt = Time.fixedDeltaTime;
        // While held, the car gets no steering and eases to a stop.
        var hold = raceIsFinished || _killed || (UIController.Instance != null && UIController.Instance.CountDownRunning);
        var steer = hold ? 0f : Steering();

        // With Acceleration 8 and a step of 0.02, speed changes by 0.16 per step, so it climbs
        // from 0 to 12 in 75 steps (1.5 s).
        _speed = Mathf.MoveTowards(_speed, hold ? 0f : MaxSpeed, Acceleration * dt);
        if (steer != 0f && _speed > 0f)
        {
            _rigidbody.MoveRotation(_rigidbody.rotation * Quaternion.Euler(0f, steer * SteerSpeed * dt, 0f));
        }
        var velocity = transform.forward * _speed;
        // The vertical part is kept from physics so that gravity and falls still act.
        velocity.y = _rigidbody.velocity.y;
        _rigidbody.velocity = velocity;

        Tags.TAG surface;
        var distance = GroundDistance(out surface);
        // -1 means no ground below; a pivot sunk slightly into the top, above -1, still counts as
        // grounded.
        var grounded = distance > -1f && distance < 0.35f;
        _groundTimer = grounded ? _groundTimer + dt : 0f;
        _steerTimer = grounded && steer != 0f && _speed > 0f ? _steerTimer + dt : 0f;

        // The two enums are separate types, so they are compared by name.
        var snow = surface.ToString() == CarTrails.TrailType.Snow.ToString();
        foreach (var p in _particles)
        {
            if (p.IsSnow) p.UpdateSnowParticles(snow ? distance : -1f, _groundTimer);
            else if (p.IsDrifingParticle) p.UpdateParticlesWithTimer(distance, _steerTimer);
            else p.UpdateParticles(distance, surface);
        }
        if (_shadow != null) _shadow.UpdateShadow(distance);
        if (_trails != null)
        {
            CarTrails.TrailType trail;
            // A surface with no TrailType of the same name leaves trail at its default value.
            Enum.TryParse(surface.ToString(), out trail);
            _trails.ShowTrails(_steerTimer > 0f, trail);
        }
    }

    private float Steering()
    {
        if (playerNumber != 1) return 0f;
        var steer = (_right ? 1f : 0f) - (_left ? 1f : 0f);
        // Holding both buttons cancels to 0, and then the axis is read.
        return steer != 0f ? steer : -Mathf.Clamp(Input.GetAxis("Horizontal"), -1f, 1f);
    }

    /// <summary>
    /// Height of the pivot over the highest ground piece under it, -1 with none under it or when it
    /// lies more than 1 below that top.
    /// </summary>
    private float GroundDistance(out Tags.TAG surface)
    {
        surface = default(Tags.TAG);
        var best = -1f;
        foreach (var ground in _grounds)
        {
            if (ground == null || !ground.enabled || !ground.gameObject.activeInHierarchy) continue;
            // This is the pivot in the box's own space, measured from its center, so a rotated box
            // is tested correctly.
            var local = ground.transform.InverseTransformPoint(transform.position) - ground.center;
            var half = ground.size * 0.5f;
            if (Mathf.Abs(local.x) > half.x || Mathf.Abs(local.z) > half.z) continue;
            // For example, a box 2 high with its center at 0, a pivot at local y 1.2 and a scale
            // of 1 gives 0.2.
            var distance = (local.y - half.y) * ground.transform.lossyScale.y;
            // This keeps the smallest distance, which is the highest top under the car; on a tie,
            // the later piece wins.
            if (distance <= -1f || (best > -1f && distance > best)) continue;
            best = distance;
            Enum.TryParse(ground.tag, out surface);
        }
        return best;
    }

    private static bool IsGround(GameObject go)
    {
        Tags.TAG kind;
        return Enum.TryParse(go.tag, out kind);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Ground pieces are recognised by tag alone here.
        if (raceIsFinished || _killed || (UIController.Instance != null && UIController.Instance.Rewind) || IsGround(collision.gameObject))
            return;
        var item = collision.gameObject.GetComponent<ActionOnHit>();
        if (item != null && item.coin) return;

        GotHit = true;
        // Volume is force over MaxSpeed, e.g. 6 / 12 gives 0.5, and it is capped at 1.
        var force = collision.relativeVelocity.magnitude;
        if (_hitParticles != null) _hitParticles.EmitHitParticles(transform.position, force, collision.relativeVelocity.normalized);
        // Props play their own hit sound.
        if (item == null) AudioController.Instance.Play(AudioTag.AudioTagEffect.HitItem, Mathf.Clamp01(force / MaxSpeed));
    }

    public void SetDifficulty()
    {
        var track = FindObjectOfType<TrackDetails>();
        // A zero or negative SpeedValue keeps the current MaxSpeed.
        if (track != null && track.SpeedValue > 0f) MaxSpeed = track.SpeedValue;
    }

    /// <summary>
    /// Stops the car where it is; the run restarts after a short pause.
    /// </summary>
    public void KillCar()
    {
        _killed = true;
        _speed = 0f;
        _rigidbody.velocity = Vector3.zero;
        Btn_LeftDeactivate();
        Btn_RightDeactivate();
        AudioController.Instance.Play(AudioTag.AudioTagEffect.Failed);
        StartCoroutine(RestartAfterKill());
    }

    private IEnumerator RestartAfterKill()
    {
        yield return new WaitForSeconds(KillRestartDelay);
        UIController.Instance.ButtonRestart();
    }

    public void ResetToStart()
    {
        // This cancels a pending RestartAfterKill, so a reset during the pause is not followed by
        // a second restart.
        StopAllCoroutines();
        transform.position = _startPosition;
        transform.rotation = _startRotation;
        _rigidbody.velocity = Vector3.zero;
        _speed = 0f;
        _killed = false;
        GotHit = false;
        Btn_LeftDeactivate();
        Btn_RightDeactivate();
        if (_trails != null) _trails.ShowTrails(false);
    }

    /// <summary>
    /// A steer press also answers the tutorial hint for that side (0 right, 1 left, as TutorialInfo
    /// reads the keys).
    /// </summary>
    public void Btn_LeftActivate()
    {
        _left = true;
        HideTutorial(1);
    }

    public void Btn_LeftDeactivate()
    {
        _left = false;
    }

    public void Btn_RightActivate()
    {
        _right = true;
        HideTutorial(0);
    }

    public void Btn_RightDeactivate()
    {
        _right = false;
    }

    private static void HideTutorial(int id)
    {
        if (UIController.Instance != null && UIController.Instance.TutorialInfo != null)
            UIController.Instance.TutorialInfo.HideTutorial(id);
    }
}
