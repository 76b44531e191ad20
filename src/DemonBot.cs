/*
 * Drives a NavMesh character that either escorts the player or hunts them, fixed once in Start by
 * GameSettings.isDemon. Each frame Update steers the agent, and an enemy close to the player turns
 * to it and punches. A punch starts a drain instead when a knocked-out body lies within
 * DrainDistance. Drains also start from the player's static OnDraining event, and the draining and
 * movingToDrain fields they set keep Update and the enemy-only teleport loop from pulling the bot
 * away. At most one punch and one drain run at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using Gardelix;

public class DemonBot : MonoBehaviour
{
    private NavMeshAgent agent;
    private Animator animController;
    private int verticalID;
    private float velmag;
    public GameObject TeleportEffect;
    public RFX4_EffectSettings HandParticleLeft;
    public Fist fist;
    private Transform m_transform;
    private Transform playerTransform;
    public LayerMask targetMask;
    private bool companion;
    public Transform targetTransform;
    public float distanceToPlayer;
    /// <summary>
    /// Non-null while Punching runs; Punch starts nothing while it is set, so a punch lasts its
    /// full half second however often Update calls Punch.
    /// </summary>
    private Coroutine punchingCo;

    private void Start()
    {
        // Cached before TurnRagdollOnOff runs, because that method compares each child against
        // m_transform to leave the root's own Rigidbody and Collider alone; left null, the root
        // would be switched too.
        m_transform = transform;
        verticalID = Animator.StringToHash("Vertical");
        animController = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        TurnRagdollOnOff(false);
        if (!fist)
        {
            if (GetComponentInChildren<Fist>())
            {
                fist = GetComponentInChildren<Fist>();
            }
        }
        if (fist)
        {
            fist.GetComponentInChildren<FistHitReport>().OnHit += OnFistHit;
        }
        HandParticleLeft = animController.GetBoneTransform(HumanBodyBones.LeftHand).GetComponentInChildren<RFX4_EffectSettings>();
        HandParticleLeft.IsVisible = false;
        companion = GameSettings.isDemon;
        // Reads the player spawned in GameManager.Awake; Start runs after that Awake, so
        // PlayerObject is already set.
        playerTransform = GameManager.Instance.PlayerObject.transform;
        if (!companion)
        {
            StartCoroutine(Teleport());
        }
    }

    // The handler is added on OnEnable and removed on OnDisable, so a bot that is disabled and
    // enabled again still answers the player's drain event.
    private void OnEnable()
    {
        PlayerController.OnDraining += Drain;
    }

    private void OnDisable()
    {
        PlayerController.OnDraining -= Drain;
    }

    public void Visible(bool isVisible)
    {
        animController.enabled = isVisible;
    }

    private void OnFistHit(string hitTag, Collision collision)
    {
        collision.transform.SendMessage("OnGetHit", collision.impulse);
    }

    private void TurnRagdollOnOff(bool isOn)
    {
        animController.enabled = !isOn;

        Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
        for (int i = 0; i < rbs.Length; i++)
        {
            // The root is skipped, so the bot's own body keeps its settings and only the limbs
            // switch between animated and simulated.
            if (rbs[i].transform != m_transform)
            {
                rbs[i].isKinematic = !isOn;
            }
        }

        Collider[] cols = GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i].transform != m_transform && !cols[i].isTrigger)
            {
                cols[i].enabled = isOn;
            }
        }
    }

    private void Update()
    {
        if (!agent.enabled)
            return;

        distanceToPlayer = MathExtensions.FastDistance(playerTransform.position, m_transform.position);
        if (companion)
        {
            // Companions pick a fresh random point 3 to 5 units out (with default settings) each
            // frame while farther than the minimum, so they keep drifting instead of stopping on
            // the player. While a drain runs, they stay with its target.
            if (distanceToPlayer > MinFollowDistance && draining == null)
            {
                Vector3 randomPos = RandomNavmeshLocationAroundPoint(playerTransform.position, MinFollowDistance, MaxFollowDistance);
                agent.SetDestination(randomPos);
            }
        }
        else
        {
            // Likewise, an enemy stays with its drain target instead of following the player.
            if (distanceToPlayer > MinFollowDistance && draining == null)
            {
                agent.SetDestination(playerTransform.position);
            }
            else if (!movingToDrain && draining == null)
            {
                Vector3 dir = (playerTransform.position - m_transform.position);
                dir = dir.normalized;
                dir.y = 0;
                m_transform.rotation = Quaternion.Slerp(m_transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 5);

                Punch();
            }
        }

        velmag = agent.velocity.magnitude / agent.speed;
        animController.SetFloat(verticalID, velmag);
    }

    private void Drain(Transform target)
    {
        // Each bot answering the same OnDraining event draws its own delay between 0.1 and 1
        // seconds, so they set off at different times.
        Drain(target, Random.Range(0.1f, 1f));
    }

    private void Drain(Transform target, float delay)
    {
        // Only one drain runs at a time; requests arriving while one is running are dropped, not
        // queued.
        if (draining == null)
        {
            draining = StartCoroutine(DrainLife(target, delay));
        }
    }

    private IEnumerator Teleport()
    {
        while (true)
        {
            // Integer overload: waits a whole number of seconds from 5 to 29, the upper bound
            // being excluded.
            float waitTime = Random.Range(5, 30);
            yield return new WaitForSeconds(waitTime);

            // Somewhere on the line up to 10 units ahead of where the player faces, at the
            // player's height.
            Vector3 Position = playerTransform.position + playerTransform.forward * Random.value * 10;
            TeleportEffect.transform.position = Position;
            TeleportEffect.SetActive(true);

            yield return new WaitForSeconds(0.5f);
            // Shrinks to a tenth and tweens back to full size even when the warp below is skipped,
            // so a draining bot just pops in place.
            m_transform.localScale = Vector3.one * 0.1f;
            if (draining == null && !movingToDrain)
            {
                agent.Warp(Position);
                agent.SetDestination(playerTransform.position);
            }
            LeanTween.scale(gameObject, Vector3.one, 0.3f).setEaseOutBack();
        }
    }

    private void Punch()
    {
        if (punchingCo != null)
            return;

        punchingCo = StartCoroutine(Punching());
    }

    private IEnumerator Punching()
    {
        Debug.Log("PUNCH");
        Transform target;
        if (CheckAnyKnockedOutTarget(out target))
        {
            Drain(target);
        }
        else
        {
            animController.SetBool("ContinuousAct", true);
            fist.EnableFist();
        }

        // The fist stays armed for half a second, then DisableFist waits its own disableTime
        // before the collider goes off.
        yield return new WaitForSeconds(0.5f);
        // If a drain started, its own exit clears the animation flag instead; otherwise the punch
        // ends and the fist is disarmed, as the player's release of Fire1 does.
        if (draining == null)
        {
            animController.SetBool("ContinuousAct", false);
            fist.DisableFist();
        }

        punchingCo = null;
    }

    /// <summary>
    /// Amount handed to the target's drain method per second; 10 at 60 fps is about 0.17 per frame.
    /// </summary>
    [SerializeField]
    private float DrainSpeed = 10f;
    /// <summary>
    /// Serves both as the radius of the knocked-out search and as the reach within which draining
    /// continues.
    /// </summary>
    [SerializeField]
    private float DrainDistance = 3f;
    /// <summary>
    /// Companions re-path only beyond this distance, enemies chase beyond it and punch within it;
    /// MaxFollowDistance caps the companion's random offset.
    /// </summary>
    [SerializeField]
    private float MinFollowDistance = 3f;
    [SerializeField]
    private float MaxFollowDistance = 5f;

    /// <summary>
    /// True from the start of a drain until its approach phase ends; Update and Teleport leave the
    /// bot alone while it is set.
    /// </summary>
    private bool movingToDrain;
    /// <summary>
    /// Handle of the running DrainLife, cleared as its last step; while set it blocks following,
    /// chasing, the punch's cleanup, teleport warps and new drains.
    /// </summary>
    private Coroutine draining;

    private IEnumerator DrainLife(Transform target, float delay)
    {
        Debug.Log("DRAIN");
        Bot bot = target.GetComponent<Bot>();
        PlayerController player = target.GetComponent<PlayerController>();
        movingToDrain = true;
        yield return new WaitForSeconds(delay);
        if (bot)
        {
            // Approach: re-path to the target each frame until within reach, or until it dies or
            // stands up; in those two cases the drain loop below ends at once.
            while (MathExtensions.FastDistance(target.position, m_transform.position) > DrainDistance && !bot.isDead && bot.knockedOut)
            {
                agent.SetDestination(target.position);
                yield return null;
            }
        }
        else if (player)
        {
            while (MathExtensions.FastDistance(target.position, m_transform.position) > DrainDistance && !player.IsDead && player.knockedOut)
            {
                agent.SetDestination(target.position);
                yield return null;
            }
        }
        movingToDrain = false;

        HandParticleLeft.IsVisible = true;
        animController.SetBool("Crouch", true);
        animController.SetBool("ContinuousAct", true);
        // Requires an Animator with a humanoid head bone on the target; the bot turns toward the
        // head and the hand effect aims at it.
        Transform head = target.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
        if (bot)
        {
            while (MathExtensions.FastDistance(target.position, m_transform.position) <= DrainDistance && !bot.isDead && bot.knockedOut)
            {
                Vector3 dir = (head.position - m_transform.position);
                dir = dir.normalized;
                dir.y = 0;
                m_transform.rotation = Quaternion.Slerp(m_transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime);

                // Drains DrainSpeed per second scaled by frame time, and stops once the target
                // leaves reach, dies or is no longer knocked out.
                bot.DrainLife(Time.deltaTime * DrainSpeed);
                HandParticleLeft.transform.LookAt(head.position);

                yield return null;
            }
        }
        else if (player)
        {
            while (MathExtensions.FastDistance(target.position, m_transform.position) <= DrainDistance && !player.IsDead && player.knockedOut)
            {
                Vector3 dir = (head.position - m_transform.position);
                dir = dir.normalized;
                dir.y = 0;
                m_transform.rotation = Quaternion.Slerp(m_transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime);

                player.OnGettingDrained(Time.deltaTime * DrainSpeed);
                HandParticleLeft.transform.LookAt(head.position);

                yield return null;
            }
        }
        Debug.Log("EXIT DRAIN");
        HandParticleLeft.IsVisible = false;
        animController.SetBool("Crouch", false);
        animController.SetBool("ContinuousAct", false);
        draining = null;
    }

    private bool CheckAnyKnockedOutTarget(out Transform target)
    {
        target = null;
        RaycastHit[] hit;
        // Sweeps a sphere of radius DrainDistance 1 unit upward from the bot, keeping only
        // colliders in targetMask.
        hit = Physics.SphereCastAll(m_transform.position, DrainDistance, Vector3.up, 1f, targetMask);
        if (hit != null && hit.Length > 0)
        {
            for (int i = 0; i < hit.Length; i++)
            {
                // The first hit that is alive and knocked out is returned, with a Bot checked
                // before a PlayerController; hit order decides among several.
                Bot bot = hit[i].transform.GetComponent<Bot>();
                if (bot)
                {
                    if (!bot.isDead && bot.knockedOut)
                    {
                        target = hit[i].transform;
                        return true;
                    }
                }
                else
                {
                    PlayerController player = hit[i].transform.GetComponent<PlayerController>();
                    if (player && !player.IsDead && player.knockedOut)
                    {
                        target = hit[i].transform;
                        return true;
                    }
                }
            }
        }
        else
        {
            return false;
        }
        return false;
    }

    public Vector3 RandomNavmeshLocationAroundPoint(Vector3 center, float minRadius, float maxRadius)
    {
        Vector3 randomPos = Random.insideUnitSphere * maxRadius;
        randomPos.y = 0;
        randomPos = randomPos.ClampMagnitude(minRadius, maxRadius);
        randomPos += center;
        NavMeshHit hit;
        // Snaps to the nearest NavMesh point within 3 units; if none is found, the unsnapped point
        // is returned and may lie off the mesh.
        if (NavMesh.SamplePosition(randomPos, out hit, 3, NavMesh.AllAreas))
        {
            randomPos = hit.position;
        }

        return randomPos;
    }

    private void AddRagdoll()
    {
        TurnRagdollOnOff(true);
        RagdollCreator.CreateRagdoll(animController);
    }
}
