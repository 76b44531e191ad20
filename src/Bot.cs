/*
 * Drives a wandering pedestrian on a NavMesh. A coroutine started on enable picks a nearby
 * destination at random intervals, and SetScared switches the bot to fleeing at full speed. Strong
 * hits from OnGetHit knock it down for ten seconds before it gets up. DrainLife lowers health and,
 * at zero, takes the bot out of TargetSelector, turns on its ragdoll and destroys it. isDead and
 * knockedOut gate the per-frame and hit logic, and ragdollDisabler holds the running knock-out so
 * that a new hit restarts it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using Gardelix;
using Random = UnityEngine.Random;

public class Bot : MonoBehaviour
{
    public float health = 100f;
    public Animator animController;
    public float speed = 5f;
    /// <summary> The minimum time in seconds to wait before choosing a new heading.</summary>
    public float minDirectionChangeInterval = 1f;
    /// <summary> The maximum time in seconds to wait before choosing a new heading.</summary>
    public float maxDirectionChangeInterval = 5f;
    /// <summary> The maximum amount the heading can change at each direction change interval.</summary>
    public float maxHeadingChange = 30f;
    public bool isDead { get; private set; }
    private float currentDirectionChangeInterval;
    private NavMeshAgent agent;
    private float heading;
    private Quaternion targetRotation;
    private Transform m_transform;
    private Renderer m_Renderer;
    private float velmag;
    private bool isVisible;
    private int verticalID;
    private bool scared;
    public bool knockedOut;
    private Transform attacker;
    public Transform mark;
    /// <summary>
    /// Only MarkAsTarget sets this and only DrainLife clears it; outside demon mode it becomes true
    /// without any mark object.
    /// </summary>
    public bool marked { get; private set; }
    private void Awake()
    {
        m_transform = transform;
        agent = GetComponent<NavMeshAgent>();
        animController = GetComponent<Animator>();
        m_Renderer = GetComponentInChildren<SkinnedMeshRenderer>();
        verticalID = Animator.StringToHash("Vertical");
        // Starts animated, with every child rigidbody object except the root hidden.
        TurnRagdollOnOff(false);
        animController.GetBoneTransform(HumanBodyBones.Head).GetComponent<SphereCollider>().radius = 0.3f;
        heading = Random.Range(0, 360);
        m_transform.eulerAngles = new Vector3(0, heading, 0);
        // scared is still false here, so Vertical starts at 0.5, the same value SetScared(false)
        // uses with half speed.
        animController.SetFloat(verticalID, scared ? 1 : 0.5f);
        agent.speed = speed / 2;
        camTransform = Camera.main.transform;
    }

    // Deactivating the object stops the wander loop, so it starts again each time the bot is shown.
    private void OnEnable()
    {
        StartCoroutine(NewHeading());
    }

    public Transform camTransform;
    // Start is called before the first frame update
    void Start()
    {
    }

    void TurnRagdollOnOff(bool isOn)
    {
        animController.enabled = !isOn;
        Rigidbody[] ragdolls = GetComponentsInChildren<Rigidbody>(true);
        foreach (Rigidbody r in ragdolls)
        {
            // The root rigidbody stays active because ReDisableRagdoll pushes it with AddForce.
            if (r.transform != m_transform)
            {
                r.gameObject.SetActive(isOn);
            }
        }
    }
    // Update is called once per frame
    Vector3 away;
    void Update()
    {
        if (isDead) return;
        if (knockedOut) return;
        // The mark scales with camera distance: at 50 units the scale is 5, below 10 units it
        // stays 1, and beyond 150 it caps at 15.
        if (marked && GameSettings.isDemon)
        {
            float dst = camTransform.position.FastDistance(m_transform.position);
            mark.localScale = Vector3.one * Mathf.Clamp(dst * 0.1f, 1, 15);
        }
    }

    public void MarkAsTarget()
    {
        marked = true;
        if (!GameSettings.isDemon) return;
        mark = Instantiate(TargetSelector.Instance.markPrefab, m_transform.position, Quaternion.identity, m_transform).transform;
        mark.forward = Vector3.up;
    }

    IEnumerator NewHeading()
    {
        while (true)
        {
            currentDirectionChangeInterval = Random.Range(minDirectionChangeInterval, maxDirectionChangeInterval);
            NewHeadingRoutine();
            yield return new WaitForSeconds(currentDirectionChangeInterval);
        }
    }

    Coroutine ragdollDisabler;
    private void NewHeadingRoutine()
    {
        // The new heading lies within maxHeadingChange of the current yaw, e.g. yaw 90 with change
        // 30 gives 60 to 120.
        float floor = m_transform.eulerAngles.y - maxHeadingChange;
        float ceil = m_transform.eulerAngles.y + maxHeadingChange;
        heading = Random.Range(floor, ceil);
        targetRotation = Quaternion.Euler(0, heading, 0);

        // Paths are only set while the agent is enabled, so a knocked-out or dead bot gets no new
        // destination.
        if (agent.isActiveAndEnabled)
            agent.SetDestination(RandomNavmeshLocationAroundPoint(m_transform.position, 5f, 20f));
    }

    public Vector3 RandomNavmeshLocationAroundPoint(Vector3 center, float minRadius, float maxRadius)
    {
        Vector3 randomDirection = Random.insideUnitSphere * maxRadius;
        randomDirection.y = 0;
        randomDirection = MathExtensions.ClampMagnitude(randomDirection, minRadius, maxRadius);

        randomDirection += center;

        NavMeshHit hit;
        // Snaps to the NavMesh within 3 units; if that fails, the unsnapped point is returned as
        // is.
        if (NavMesh.SamplePosition(randomDirection, out hit, 3f, NavMesh.AllAreas))
        {
            randomDirection = hit.position;
        }
        return randomDirection;
    }

    public void SetScared(bool scare, Transform attacker)
    {
        this.attacker = attacker;
        scared = scare;
        if (scared)
        {
            agent.speed = speed;
            // away points from the attacker to the bot. With the attacker at the origin and the
            // bot at (10,0,0), the destination is (30,0,0), 20 units past the bot.
            away = (m_transform.position - attacker.position).normalized;
            away.y = 0;
            targetRotation = Quaternion.LookRotation(away);
            if (agent.isActiveAndEnabled)
                agent.SetDestination(attacker.position + (away * 30));
        }
        else
        {
            agent.speed = speed / 2;
        }
        animController.SetFloat(verticalID, scared ? 1 : 0.5f);
    }

    public void OnGetHit(Vector3 impulse)
    {
        // A hit on a dead body only replays the Death cross-fade.
        if (isDead)
        {
            animController.CrossFade("Death", .3f);
            return;
        }
        // Only impulses above 10 knock the bot down, and a new one restarts the full ten-second
        // sequence.
        if (impulse.magnitude > 10f)
        {
            if (ragdollDisabler != null)
                StopCoroutine(ragdollDisabler);
            ragdollDisabler = StartCoroutine(ReDisableRagdoll(impulse));
        }
    }

    public void DrainLife(float value)
    {
        if (isDead) return;
        health -= value;
        // Health floors at zero, so 150 damage on 100 health lands exactly on 0 and triggers
        // death.
        health = Mathf.Clamp(health, 0, Mathf.Infinity);
        if (health == 0f)
        {
            // A marked bot loses its mark and leaves through RemoveMePlease; an unmarked one is
            // removed from notMarkedBots.
            if (marked)
            {
                if (mark) Destroy(mark.gameObject);
                marked = false;
                TargetSelector.Instance.RemoveMePlease(this);
            }
            else
            {
                TargetSelector.Instance.notMarkedBots.Remove(this);
            }
            isDead = true;
            // The dead body is no longer moved by its agent, and a knock-out does not get it up.
            if (ragdollDisabler != null)
                StopCoroutine(ragdollDisabler);
            agent.enabled = false;
            TurnRagdollOnOff(true);
            Destroy(gameObject, 10);
        }
    }

    IEnumerator ReDisableRagdoll(Vector3 addImpulse)
    {
        // Waits one frame after disabling the agent before pushing the root with the impulse
        // clamped to length 50. It then lies down for 9 seconds and takes 1 second to get up, and
        // knockedOut keeps Update idle throughout.
        animController.CrossFade("Death", .3f);
        knockedOut = true;
        agent.enabled = false;
        yield return null;
        GetComponent<Rigidbody>().AddForce(Vector3.ClampMagnitude(addImpulse, 50), ForceMode.Impulse);
        yield return new WaitForSeconds(9f);
        animController.CrossFade("GetUpFromBack", .3f);
        yield return new WaitForSeconds(1f);
        agent.enabled = true;
        animController.CrossFade("Unarmed", .3f);
        knockedOut = false;
    }
}
