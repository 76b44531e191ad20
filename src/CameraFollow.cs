/*
 * Third-person camera for the player handed to SetUp. Update adds yaw and pitch input from the
 * Control Freak axes and, on non-mobile platforms, the mouse. LateUpdate then eases the camera to
 * a point behind and above the player, with the player's yaw and the input pitch. When GameManager
 * raises OnGameEnd, the camera backs away for two seconds while facing the player, then becomes a
 * free-fly camera steered by the move axes. animating halts both updates during that move.
 */
using UnityEngine;
using MyBox;
using ControlFreak2;
using System.Collections;

public class CameraFollow : MonoBehaviour
{
    [ReadOnlyAttribute]
    private Transform target;
    private Vector3 lookOffset;
    public float rotationMultipler = 180f;
    public float smoothSpeed = 10f;
    public float rotSpeed = 10f;
    public float smoothDampSpeed = 0.3f;
    [ReadOnlyAttribute]
    public float aimY;
    [ReadOnlyAttribute]
    public float aimX;
    [ReadOnlyAttribute]
    public Camera cam;
    [ReadOnlyAttribute]
    public PlayerController playerController;
    [ReadOnlyAttribute]
    public Transform playerTransform;
    [ReadOnlyAttribute]
    public Transform m_transform;
    private Vector3 rotationVelocity;
    private Vector3 positionVelocity;
    private bool deathCam;
    private bool animating;

    void Awake()
    {
        if (GameSettings.isDemon)
        {
            // The offset is in the player's local axes: 4 up and 4 back in demon mode, otherwise 3
            // and 3.
            lookOffset = new Vector3(0, 4f, -4f);
        }
        else
        {
            lookOffset = new Vector3(0, 3f, -3f);
        }
        cam = GetComponent<Camera>();
        m_transform = transform;
    }

    public void SetUp(PlayerController player)
    {
        playerController = player;
        playerTransform = player.transform;
        target = playerTransform;
    }

    // Update is called once per frame
    void Update()
    {
        if (animating) return;
        // Nothing runs until SetUp has supplied a player.
        if (!playerController) return;
        if (playerController.IsDead) return;
        var horizontal = CF2Input.GetAxis("Horizontal");
        var vertical = CF2Input.GetAxis("Vertical");
        aimX += CF2Input.GetAxis("Mouse X") * rotationMultipler;
        aimY += CF2Input.GetAxis("Mouse Y") * rotationMultipler;
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
        {
            aimX += Input.GetAxis("Mouse X") * rotationMultipler;
            aimY += Input.GetAxis("Mouse Y") * rotationMultipler;
        }
        // Pitch is kept between -40 and 60. It is negated in LateUpdate, so a positive aimY tilts
        // the camera up.
        aimY = Mathf.Clamp(aimY, -40, 60);
    }

    void LateUpdate()
    {
        if (!playerController) return;
        if (animating) return;
        if (target && !deathCam)
        {
            // With offset (0,3,-3), the target sits 3 units behind and 3 above the player in
            // whatever direction it faces.
            Vector3 fwdPos = playerTransform.position + (lookOffset.z * playerTransform.forward) + (lookOffset.y * playerTransform.up) + (lookOffset.x * playerTransform.right);
            m_transform.position = Vector3.SmoothDamp(m_transform.position, fwdPos, ref positionVelocity, smoothDampSpeed);
            // Slerp by smoothSpeed × deltaTime closes part of the gap each frame, e.g. 10 × 0.016
            // covers about 16% of the remaining angle.
            m_transform.rotation = Quaternion.Slerp(m_transform.rotation, Quaternion.Euler(-aimY, playerTransform.eulerAngles.y, 0), smoothSpeed * Time.deltaTime);
        }
        else if (deathCam)
        {
            float horizontal = CF2Input.GetAxis("Horizontal");
            float vertical = CF2Input.GetAxis("Vertical");
            // The move axes fly the camera along its own forward and right, lerped at 5 ×
            // deltaTime.
            m_transform.position = Vector3.Lerp(m_transform.position, m_transform.position + (m_transform.forward * vertical) + (m_transform.right * horizontal), Time.deltaTime * 5);
        }
    }

    void OnEnable()
    {
        // The subscription is removed in OnDisable, so a disabled camera gets no game-end events.
        GameManager.OnGameEnd += OnGameEnd;
    }

    // The followed player dies when the game ends: drained to 0 health, or ragdolled.
    void OnGameEnd(bool isWin)
    {
        OnTargetDie();
    }

    void OnTargetDie()
    {
        StartCoroutine(MoveBack());
    }

    IEnumerator MoveBack()
    {
        animating = true;
        // Steps 0.3 back at once, then tweens 2 more units back over 2 seconds; the look rotation
        // is set only once.
        m_transform.position += m_transform.forward * -0.3f;
        LeanTween.move(gameObject, m_transform.position - m_transform.forward * 2, 2f).setEaseInOutSine();
        m_transform.rotation = Quaternion.LookRotation(target.position - m_transform.position);
        yield return new WaitForSeconds(2);
        deathCam = true;
        animating = false;
    }

    void OnDisable()
    {
        GameManager.OnGameEnd -= OnGameEnd;
    }
}
