/*
 * Drives one character as either a human or a demon. Update reads input, checks grounding and
 * feeds the Animator, and FixedUpdate turns the cached axes and jump flag into rigidbody velocity
 * changes. Humans slowly lose salvation and regain it, with health, from "Cross" triggers. Demons
 * lose demon power over time, and on Fire1 they either drain a knocked-out Bot in range through a
 * coroutine or arm the fist. Resource changes go out through static events, strong hits knock the
 * character out for about three seconds, and death or game end switches to ragdoll and stops
 * updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MyBox;
using Gardelix;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerController : MonoBehaviour
{
    public bool isDemon;
    public float maxHealth = 100;
    public float health = 100;
    public float salvation = 50;
    public float maxSalvation = 150;
    public float demonPower = 50;
    public float maxDemonPower = 100;
    /// <summary>
    /// Per-second decay rate; OnGettingDrained removes ten times this rate, scaled by frame time,
    /// on each call.
    /// </summary>
    public float salvationLosePerSec = 0.5f;

    [SerializeField]
    private float gravity = 10.0f;

    [SerializeField]
    private float GroundDetectorRadius = 0.3f;

    [SerializeField]
    private float MovespeedMultipler = 8.0f;

    [SerializeField]
    private float RotationMultipler = 5.0f;

    [SerializeField]
    private float JumpHeight = 3.0f;
    
    /// <summary>
    /// Serves both as the sphere-cast radius when searching for targets and as the maximum distance
    /// that keeps a drain going.
    /// </summary>
    [SerializeField]
    private float DrainDistance = 3.0f;
    [SerializeField]
    private float DrainSpeed = 10.0f;

    private Rigidbody rb;

    private Collider m_collider;

    /// <summary>
    /// Movement axes in local space: x strafes and y moves forward.
    /// </summary>
    [ReadOnly]
    public Vector2 HV;
    [ReadOnly]
    public float aimY;
    /// <summary>
    /// Accumulates mouse X with no wrapping; ApplyRotate turns it into an absolute yaw.
    /// </summary>
    [ReadOnly]
    public float aimX;

    [ReadOnly]
    public bool m_PreviouslyGrounded;
    [ReadOnly]
    public bool m_IsGrounded;
    /// <summary>
    /// Set when a jump launches and cleared by ApplyInput once the character is grounded, so one
    /// press gives one jump.
    /// </summary>
    [ReadOnly]
    public bool m_Jumping;

    public RFX4_EffectSettings HandParticleLeft;
    public Fist fist;

    public Color groundDetectorColor = new Color32(50, 255, 0, 100);
    /// <summary>
    /// Latched in Update and consumed in FixedUpdate, so a press made between physics steps is not
    /// lost.
    /// </summary>
    bool jump;
    public LayerMask targetMask;
    public LayerMask groundLayerMask;

    public Vector3 GroundPointOffset;

    private Animator animController;

    private CameraFollow myCamera;
    private Transform cam;

    private AudioSource audioSource;

    private Transform m_transform;
    public bool knockedOut = false;
    public AudioClip HitSound;
    public AudioClip[] PunchSounds;
    public AudioClip JumpSound;

    /// <summary>
    /// Static events shared by every instance; the resource events pass the new, already clamped
    /// value.
    /// </summary>
    public static System.Action<Transform> OnDraining;
    public static System.Action<PlayerController> OnInitialized;
    public static System.Action<float> OnHealthChanged;
    public static System.Action<float> OnSalvationChanged;
    public static System.Action<float> OnDemonPowerChanged;

    /// <summary>
    /// Once true, updates, drain damage and pickups are ignored; nothing in this class sets it back
    /// to false.
    /// </summary>
    public bool IsDead { get; private set; }

    private void OnEnable()
    {
        GameManager.OnGameEnd += OnGameEnd;
    }

    private void OnDisable()
    {
        GameManager.OnGameEnd -= OnGameEnd;
    }

    /// <summary>
    /// Ragdolls the character whether the game was won or lost.
    /// </summary>
    private void OnGameEnd(bool isWin)
    {
        IsDead = true;
        TurnRagdollOnOff(true);
    }

    /// <summary>
    /// Caches components only when they are not already assigned. The human branch needs a humanoid
    /// Animator whose head bone carries a SphereCollider. Ragdoll bodies are deactivated before
    /// OnInitialized fires.
    /// </summary>
    private void Awake()
    {
        m_transform = transform;
        if (!rb && GetComponent<Rigidbody>())
        {
            rb = GetComponent<Rigidbody>();
        }

        if (!animController && GetComponentInChildren<Animator>())
        {
            animController = GetComponentInChildren<Animator>();
        }

        if (!audioSource && GetComponent<AudioSource>())
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (!m_collider && GetComponent<Collider>())
        {
            m_collider = GetComponent<Collider>();
        }

        if (isDemon)
        {
            if (!fist && GetComponentInChildren<Fist>())
            {
                fist = GetComponentInChildren<Fist>();
            }

            if (fist)
            {
                fist.GetComponentInChildren<FistHitReport>().OnHit += OnFistHit;
            }
        }
        else
        {
            animController.GetBoneTransform(HumanBodyBones.Head).GetComponent<SphereCollider>().radius = 0.3f;
        }
        TurnRagdollOnOff(false);
        OnInitialized?.Invoke(this);
    }

    private void OnFistHit(string hitTag, Collision collision)
    {
        // SendMessage calls OnGetHit on every component of the struck object, so a struck
        // PlayerController runs its knockout check with this impulse.
        collision.transform.SendMessage("OnGetHit", collision.impulse);
    }

    /// <summary>
    /// When on, disables the Animator and activates every child rigidbody's GameObject; when off,
    /// does the reverse. The root, the fist and its hit reporter are never toggled.
    /// </summary>
    private void TurnRagdollOnOff(bool isOn)
    {
        animController.enabled = !isOn;
        // Passing true includes inactive children, which the limbs are after the first call with
        // false.
        var ragdoll = GetComponentsInChildren<Rigidbody>(true);
        for (int i = 0; i < ragdoll.Length; i++)
        {
            if (ragdoll[i].transform != m_transform && ragdoll[i].GetComponent<Fist>() == null &&
                ragdoll[i].GetComponent<FistHitReport>() == null)
            {
                ragdoll[i].gameObject.SetActive(isOn);
            }
        }
    }

    /// <summary>
    /// Requires a main camera with a CameraFollow component.
    /// </summary>
    private void Start()
    {
        if (!myCamera)
        {
            myCamera = Camera.main.GetComponent<CameraFollow>();
        }
        if (!cam)
        {
            cam = Camera.main.transform;
        }

        myCamera.SetUp(this);
        Debug.Log("Camera Applied");

        if (isDemon)
        {
            // The left-hand effect stays hidden until a drain begins.
            HandParticleLeft.IsVisible = false;
        }
    }

    private void Update()
    {
        if (IsDead)
        {
            return;
        }
        if (!isDemon)
        {
            // Decay stops at 0 or at exactly maxSalvation. For example, 50 at 0.5 per second
            // reaches 0 after 100 seconds and stays there.
            if (salvation != maxSalvation && salvation != 0)
            {
                salvation = Math.Clamp(salvation - Time.deltaTime * salvationLosePerSec, 0, maxSalvation);
                OnSalvationChanged?.Invoke(salvation);
            }
        }

        if (isDemon)
        {
            // Drops 1 per second whatever the input, and the event fires every frame.
            demonPower = Math.Clamp(demonPower - Time.deltaTime, 0, maxDemonPower);
            OnDemonPowerChanged?.Invoke(demonPower);
        }
        // Resources keep decaying while knocked out; only input, grounding and animation updates
        // pause.
        if (knockedOut)
        {
            return;
        }
        // Order matters: grounding is refreshed before ApplyInput sends it to the Animator.
        GetInputs();
        m_IsGrounded = IsGrounded();
        ApplyInput();
        ApplyRotate();
    }

    private void FixedUpdate()
    {
        if (IsDead)
        {
            return;
        }
        if (knockedOut)
        {
            return;
        }
        ApplyMovement();
    }

    private void GetInputs()
    {
        HV.x = ControlFreak2.CF2Input.GetAxis("Horizontal");
        HV.y = ControlFreak2.CF2Input.GetAxis("Vertical");

        aimX += ControlFreak2.CF2Input.GetAxis("Mouse X");
        aimY += ControlFreak2.CF2Input.GetAxis("Mouse Y");
        // On platforms other than the Windows and macOS standalone players, the standard mouse
        // axes are added on top of the CF2Input axes.
        if (Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.OSXPlayer)
        {
            aimX += Input.GetAxis("Mouse X");
            aimY += Input.GetAxis("Mouse Y");
        }

        if (ControlFreak2.CF2Input.GetButtonDown("Jump"))
        {
            jump = true;
        }
        
        // Demons only: a press either drains a knocked-out bot or arms the fist. While a drain
        // runs, a release is ignored here and DrainLife resets the animator when it ends.
        if (isDemon)
        {
            var fireInput = false;
            if (Application.platform != RuntimePlatform.WindowsPlayer && Application.platform != RuntimePlatform.OSXPlayer)
            {
                fireInput = Input.GetButtonDown("Fire1");
            }
            else
            {
                fireInput = ControlFreak2.CF2Input.GetButtonDown("Fire1");
            }
            if (fireInput)
            {
                animController.SetBool("ContinuousAct", true);

                Transform target;
                if (CheckAnyKnockedOutTarget(out target))
                {
                    // Allows only one drain at a time.
                    if (draining == null)
                    {
                        draining = StartCoroutine(DrainLife(target));
                    }
                }
                else
                {
                    fist.EnableFist();
                }
            }

            fireInput = false;
            if (Application.platform != RuntimePlatform.WindowsPlayer &&
                Application.platform != RuntimePlatform.OSXPlayer)
            {
                fireInput = Input.GetButtonUp("Fire1");
            }
            else
            {
                fireInput = ControlFreak2.CF2Input.GetButtonUp("Fire1");
            }

            if (fireInput && draining == null)
            {
                HandParticleLeft.IsVisible = false;
                animController.SetBool("Crouch", false);
                animController.SetBool("ContinuousAct", false);

                fist.DisableFist();
            }
        }
    }

    /// <summary>
    /// Handle of the running DrainLife coroutine, or null when idle; it doubles as the "is
    /// draining" flag.
    /// </summary>
    private Coroutine draining;

    /// <summary>
    /// Each frame, while the bot stays in range, alive and knocked out and movement input stays
    /// under 0.1, this turns toward the bot's head, drains it at DrainSpeed per second and adjusts
    /// demon power.
    /// </summary>
    private IEnumerator DrainLife(Transform target)
    {
        var bot = target.GetComponent<Bot>();
        HandParticleLeft.IsVisible = true;
        animController.SetBool("Crouch",true);
        Transform head = target.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
        // All conditions are checked again every frame, so touching the movement stick ends the
        // drain.
        while (Gardelix.MathExtensions.FastDistance(target.position, m_transform.position) <= DrainDistance
               && !bot.isDead
               && HV.magnitude < 0.1f 
               && bot.knockedOut)
        {
            OnDraining?.Invoke(target);
            var dir = head.position - m_transform.position;
            dir = dir.normalized;
            // Zeroing y keeps the turn to yaw only.
            dir.y = 0;
            // A Slerp factor of deltaTime eases toward the bot instead of snapping.
            m_transform.rotation = Quaternion.Slerp(m_transform.rotation, Quaternion.LookRotation(dir),Time.deltaTime);


            bot.DrainLife(Time.deltaTime * DrainSpeed);
            HandParticleLeft.transform.LookAt(head.position);
            // A marked bot gives 10 per second, so after Update's decay of 1 the net gain is +9;
            // an unmarked bot costs 2 per second, a net loss of 3.
            var addedValue = bot.marked ? Time.deltaTime * 10 : Time.deltaTime*-2;
            demonPower = Math.Clamp(demonPower + addedValue, 0,maxDemonPower);
            OnDemonPowerChanged?.Invoke(demonPower);
            yield return null;
        }

        HandParticleLeft.IsVisible = false;
        animController.SetBool("Crouch",false);
        animController.SetBool("ContinuousAct", false);
        // Clearing the handle lets the next Fire1 press start a new drain.
        draining = null;
    }

    /// <summary>
    /// Sweeps a sphere of radius DrainDistance one unit upward against targetMask and returns the
    /// first hit, in array order, whose Bot is knocked out and alive.
    /// </summary>
    private bool CheckAnyKnockedOutTarget(out Transform target)
    {
        target = null;
        var hits = Physics.SphereCastAll(m_transform.position, DrainDistance, Vector3.up,1,targetMask);
        Debug.LogFormat("hits {0}",hits.Length);
        if (hits == null || hits.Length == 0)
        {
            return false;
        }
        for (int i = 0; i < hits.Length; i++)
        {
            Bot bot = hits[i].transform.GetComponent<Bot>();
            if (bot && bot.knockedOut && !bot.isDead)
            {
                target = hits[i].transform;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The target yaw is aimX times RotationMultipler; for example, aimX 18 with multiplier 5 gives
    /// 90 degrees, smoothed by a Slerp at 10 times deltaTime.
    /// </summary>
    private void ApplyRotate()
    {
        rb.MoveRotation(Quaternion.Slerp(rb.rotation, Quaternion.Euler(0, aimX* RotationMultipler, 0), Time.deltaTime*10f));
    }

    /// <summary>
    /// Aims for a horizontal velocity of the local input times MovespeedMultipler, so full forward
    /// input gives 8 units/s, and adds only the difference as an instant velocity change.
    /// </summary>
    private void ApplyMovement()
    {
        Vector3 targetVelocity = new Vector3(HV.x, 0, HV.y);
        targetVelocity = m_transform.TransformDirection(targetVelocity);
        targetVelocity *= MovespeedMultipler;

        Vector3 velocity = rb.velocity;
        Vector3 velocityChange = (targetVelocity - velocity);
        // Each step corrects at most 10 units/s per axis; reversing from +8 to -8 gives -2 after
        // the first step and -8 after the second.
        velocityChange.x = Mathf.Clamp(velocityChange.x, -10f, 10f);
        velocityChange.z = Mathf.Clamp(velocityChange.z, -10f, 10f);
        velocityChange.y = 0;
        rb.AddForce(velocityChange, ForceMode.VelocityChange);

        if (jump)
        {
            if (m_IsGrounded && !m_Jumping)
            {
                // Sets the vertical speed directly, so the jump does not depend on current falling
                // speed.
                rb.velocity = new Vector3(velocity.x, CalculateJumpVerticalSpeed(), velocity.z);
                m_Jumping = true;
                ApplyJumpAnim();
            }
        }

        

        // Cleared every step, so a press made while airborne is dropped rather than buffered.
        jump = false;
        // A force of gravity times mass gives an acceleration equal to gravity whatever the mass.
        rb.AddForce(new Vector3(0, -gravity * rb.mass, 0));
    }


    /// <summary>
    /// From v² = 2gh: with JumpHeight 3 and gravity 10 this gives sqrt(60), about 7.75.
    /// </summary>
    private float CalculateJumpVerticalSpeed()
    {
        return Mathf.Sqrt(2f * JumpHeight * gravity);
    }


    private void ApplyInput()
    {
        animController.SetFloat("InputMagnitude", HV.magnitude);
        animController.SetBool("Grounded", m_IsGrounded);
        if (m_IsGrounded)
        {
            m_Jumping = false;
        }
        

        m_PreviouslyGrounded = m_IsGrounded;

        animController.SetFloat("Horizontal", HV.x);
        animController.SetFloat("Vertical", HV.y);
    }

    private void ApplyJumpAnim()
    {
        animController.SetTrigger("Jump");
        audioSource.clip = JumpSound;
        audioSource.Play();
    }

    /// <summary>
    /// Health has a floor of 0 but no cap. Salvation drops only while it is non-zero, and health
    /// reaching exactly 0 kills and ragdolls the character.
    /// </summary>
    public void OnGettingDrained(float value)
    {
        if (IsDead)
        {
            return;
        }
        health -= value;
        health = Mathf.Clamp(health, 0, Mathf.Infinity);
        if (salvation != 0)
        {
            salvation = Math.Clamp(salvation - Time.deltaTime * salvationLosePerSec * 10, 0, maxSalvation);
            OnSalvationChanged?.Invoke(salvation);
        }
        OnHealthChanged?.Invoke(health);
        if (health == 0)
        {
            IsDead = true;
            TurnRagdollOnOff(true);
        }
    }

    private bool IsGrounded()
    {
        return Physics.CheckSphere(m_transform.position + GroundPointOffset, GroundDetectorRadius, groundLayerMask,QueryTriggerInteraction.Ignore);
    }

    protected virtual void OnDrawGizmos()
    {
        Color preColor = Gizmos.color;
        if (m_collider)
        {
            Gizmos.color = groundDetectorColor;
            Gizmos.DrawSphere(m_transform.position + GroundPointOffset, GroundDetectorRadius);
        }

        Gizmos.color = preColor;
    }

    /// <summary>
    /// Impulses above 10 restart the knockout; a running sequence is stopped so its timers begin
    /// again.
    /// </summary>
    public void OnGetHit(Vector3 impulse)
    {
        if (impulse.magnitude > 10)
        {
            if (ragdollDisabler != null)
            {
                StopCoroutine(ragdollDisabler);
            }
            ragdollDisabler = StartCoroutine(ReDisableRagdoll(impulse));
        }
    }

    Coroutine ragdollDisabler;
    /// <summary>
    /// Plays the fall and waits one frame before pushing the body with the impulse capped at 50.
    /// After 2 s it plays the get-up, and after 1 s more it returns to Unarmed and restores
    /// control.
    /// </summary>
    private IEnumerator ReDisableRagdoll(Vector3 addImpulse)
    {
        animController.CrossFade("Death",0.3f);
        knockedOut = true;
        yield return null;
        GetComponent<Rigidbody>().AddForce(Vector3.ClampMagnitude(addImpulse,50),ForceMode.Impulse);
        yield return new WaitForSeconds(2);
        animController.CrossFade("GetUpFromBack",0.3f);
        yield return new WaitForSeconds(1);
        animController.CrossFade("Unarmed",0.3f);
        knockedOut = false;

    }

    /// <summary>
    /// Adds 10 to each. Health has no cap, while salvation is clamped, so 145 becomes 150.
    /// </summary>
    private void AddSalvation()
    {
        salvation += 10;
        health += 10;
        health = Mathf.Clamp(health, 0, Mathf.Infinity);
        OnHealthChanged?.Invoke(health);
        salvation = Mathf.Clamp(salvation, 0, maxSalvation);
        OnSalvationChanged?.Invoke(salvation);
    }

    /// <summary>
    /// Only living humans collect crosses, and the cross is destroyed before the bonus is applied.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (IsDead)
        {
            return;
        }
        if (!isDemon)
        {
            if (other.CompareTag("Cross"))
            {
                Destroy(other.gameObject);
                AddSalvation();
            }
        }
    }
}
