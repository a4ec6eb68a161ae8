/*
 * First-person player controller that other scripts reach through a static instance. Update reads
 * keys and mouse and drives footsteps, head bob and camera shake. While a look-at target is set,
 * it also turns the body and camera toward that target and slides the player toward a position.
 * FixedUpdate turns the stored movement input into Rigidbody force. IsLocked stops input in both,
 * and SetLookAtTarget, SetShake and PositionPlayer let quest scripts take over the camera.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Rigidbody))]
public class PlayerControlModule : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds the last player to wake.
    /// </summary>
    public static PlayerControlModule instance;

    public ControlScheme controlScheme;
    public UnityEngine.Rendering.Volume ppVolume;
    public AudioReverbZone reverbZone;
    [Space]
    [SerializeField] private float _speed = 2.0f;
    public float sensitivity = 5f;

    [Space]
    public Camera view;
    [SerializeField] private Transform _body;
    [Space]
    [SerializeField] private AudioSource footsteps;
    [Space]
    [SerializeField] Vector2 maxBobHeight = new Vector2(0.95f, 1.05f);
    [SerializeField] float normalBobSpeed = 0.3f;
    [SerializeField] AudioClip[] _footstepSounds = new AudioClip[0];
    [SerializeField] float timeBetweenFootsteps = 0.25f;
    [HideInInspector] public float shakeAmplitude = 0.7f;
    private bool isShaking;
    private float footstepTimer;
    /// <summary>
    /// -1 means the shake has no end time and lasts until SetShake turns it off.
    /// </summary>
    private float shakeTimer = -1f;
    [HideInInspector] public bool allowHeadbob = true;
    private bool isBobbingUp = true;

    #region Variables

    public UIModule UIModule { get; private set; }
    public ObjectiveHandler ObjectiveHandler { get; private set; }
    public DialogModule DialogModule { get; private set; }

    //Local variables
    private Transform _lookAtTarget, _positionTarget;
    private Rigidbody _physicsBody;

    /// <summary>
    /// _mPos is the normalized move direction from the keys; _lPos holds yaw in x and pitch in y,
    /// in degrees.
    /// </summary>
    private Vector3 _mPos, _lPos, _viewStartPosition;
    private Vector3 _previousPosition, _velocity;

    /// <summary>
    /// Reads DialogModule and UIModule, so it can only be used after Awake has fetched them.
    /// </summary>
    public bool IsLocked { get {
        return GameManager.IsFading || DialogModule.currentDialog != null 
            || RitualCircle.isEndSequence || UIModule.pauseMenu.activeInHierarchy;
    } }

    #endregion

    #region Start / Update
    private void Awake()
    {
        instance = this;

        _physicsBody = GetComponent<Rigidbody>();
        UIModule = GetComponent<UIModule>();
        ObjectiveHandler = GetComponent<ObjectiveHandler>();
        DialogModule = GetComponent<DialogModule>();
        _viewStartPosition = view.transform.localPosition;

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        view.GetComponent<UniversalAdditionalCameraData>().antialiasing = GameManager.SMAA ? AntialiasingMode.SubpixelMorphologicalAntiAliasing : AntialiasingMode.None;
    }

    void Start()
    {
        // Creates the GameManager if the scene has none, before its default control scheme is
        // read.
        if (GameManager.instance == null)
        {
            GameManager.Create();
        }

        controlScheme = GameManager.instance.defaultScheme;
    }

    void Update()
    {
        if (isShaking)
        {
            // Each frame the camera offset becomes a random point within shakeAmplitude of the
            // resting position.
            view.transform.localPosition = _viewStartPosition + Random.insideUnitSphere * shakeAmplitude;

            if (shakeTimer != -1f && Time.time > shakeTimer)
            {
                shakeTimer = -1f;
                SetShake(false, 0f, -1f);
            }
        }
        else if (!isShaking && _mPos.magnitude == 0)
        {
            view.transform.localPosition = Vector3.MoveTowards(view.transform.localPosition, _viewStartPosition, 8f * Time.deltaTime);
        }

        if (_lookAtTarget != null)
        {
            view.transform.rotation = Quaternion.RotateTowards(view.transform.rotation,
                Quaternion.LookRotation(_lookAtTarget.position - view.transform.position), 50f * Time.deltaTime);
            // Zeroing yaw and roll leaves the camera with pitch only; yaw is applied on the body.
            view.transform.localEulerAngles = new Vector3(view.transform.localEulerAngles.x, 0f, 0f);

            _body.rotation = Quaternion.RotateTowards(_body.rotation,
                Quaternion.LookRotation(_lookAtTarget.position - _body.position), 50f * Time.deltaTime);
            _body.localEulerAngles = new Vector3(0f, _body.localEulerAngles.y, 0f);

            // Local angles come back in the range 0 to 360, so a pitch above 180 is mapped to a
            // negative value, and 350 becomes -10. This keeps _lPos in step so control resumes
            // without a jump once the target is cleared.
            _lPos = new Vector3(_body.localEulerAngles.y, view.transform.localEulerAngles.x > 180f ?
                view.transform.localEulerAngles.x - 360f : view.transform.localEulerAngles.x, 0f);

            float constantY = transform.position.y;

            if (_positionTarget != null)
            {
                transform.position = Vector3.MoveTowards(transform.position,
                    _positionTarget.position, 15f * Time.deltaTime);
                transform.position = new Vector3(transform.position.x, constantY, transform.position.z);
            }
            else
            {
                // Without a position target the player moves to a point 4 units in front of the
                // look target, at the same height.
                transform.position = Vector3.MoveTowards(transform.position,
                    _lookAtTarget.position + _lookAtTarget.forward * 4f, 15f * Time.deltaTime);
                transform.position = new Vector3(transform.position.x, constantY, transform.position.z);
            }
        }

        // The look-at handling above still runs while locked; input, footsteps and mouse look
        // below do not.
        if (IsLocked) return;

        _mPos = GetMovementInput();
        // Velocity comes from the actual change in position, so it includes pushes and physics as
        // well as input.
        _velocity = (transform.position - _previousPosition) / Time.deltaTime;
        _previousPosition = transform.position;

        // Volume follows speed: 1 unit per second gives 0.5, and 2 or more gives full volume.
        footsteps.volume = Mathf.Clamp(_velocity.magnitude * 0.5f, 0f, 1f);

        if (_velocity.magnitude != 0)
        {
            DoHeadBob();

            // A random footstep clip starts at most once every timeBetweenFootsteps seconds, and
            // only after the previous one has finished.
            if (Time.time > footstepTimer)
            {
                footstepTimer = Time.time + timeBetweenFootsteps;

                if (!footsteps.isPlaying)
                {
                    footsteps.clip = _footstepSounds[Random.Range(0, _footstepSounds.Length)];
                    footsteps.Play();
                }
            }
        }
        else
        {
            // Pushing the timer forward while standing still makes the first step sound wait a
            // full interval after movement starts.
            footstepTimer = Time.time + timeBetweenFootsteps;
        }

        _lPos += GetMouseInput() * sensitivity;
        _lPos.y = Mathf.Clamp(_lPos.y, -90f, 90f);

        _body.localEulerAngles = new Vector3(0, _lPos.x, 0);
        view.transform.localEulerAngles = new Vector3(_lPos.y, 0, 0);
    }

    private void FixedUpdate()
	{
        if (IsLocked) return;

        if (_mPos.magnitude != 0)
        {
            // Converting through the body makes movement relative to the facing yaw; y is dropped
            // so the force stays level.
            Vector3 force = _body.TransformDirection(_mPos);
            force.y = 0;
            _physicsBody.angularVelocity = Vector3.zero;
            _physicsBody.AddForce(force * _speed, ForceMode.Force);
        }
    }
    #endregion

    #region Methods
    public void SetShake(bool active, float amplitude, float duration = -1f)
    {
        shakeTimer = duration != -1f ? Time.time + duration : -1f;
        isShaking = active;
        shakeAmplitude = amplitude;
    }

    public void SetLookAtTarget(Transform target, Transform positionTarget = null)
    {
        // The crosshair is shown only while no look target is set.
        UIModule.crosshair.enabled = target == null;
        _lookAtTarget = target;
        _positionTarget = positionTarget;
    }

    public void PositionPlayer(Vector3 position, Quaternion rotation)
    {
        _mPos = _lPos = Vector3.zero;
        _body.localEulerAngles = Vector3.zero;
        view.transform.localEulerAngles = Vector3.zero;
        transform.SetPositionAndRotation(position, rotation);
    }
    #endregion

    #region Get Input
    private Vector3 GetMovementInput()
    {
        float x = 0, z = 0;

        if (Input.GetKey(controlScheme.left))
        {
            x = -1;
        }
        else if (Input.GetKey(controlScheme.right))
        {
            x = 1;
        }

        if (Input.GetKey(controlScheme.forward))
        {
            z = 1;
        }
        else if (Input.GetKey(controlScheme.backward))
        {
            z = -1;
        }

        // Left wins over right and forward over backward when both are held; normalizing keeps
        // diagonal movement at length 1.
        return new Vector3(x, 0, z).normalized;
    }

    private Vector3 GetMouseInput()
    {
        // Mouse Y is negated so moving the mouse up lowers pitch, which tilts the camera upward.
        return new Vector3(Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y"), 0);
    }
    #endregion

    private void DoHeadBob()
    {
        // The bob moves the camera height between maxBobHeight.x and maxBobHeight.y and flips
        // direction at each end; it also sets the camera offset's x and z to 0.
        if (isShaking || !allowHeadbob) return;

        if (isBobbingUp)
        {
            if (view.transform.localPosition.y < maxBobHeight.y)
            {
                view.transform.localPosition = new Vector3(0, Mathf.MoveTowards(view.transform.localPosition.y,
                    maxBobHeight.y, GetBobSpeed() * Time.fixedDeltaTime), 0);
            }
            else isBobbingUp = false;
        }
        else if (view.transform.localPosition.y > maxBobHeight.x)
        {
            view.transform.localPosition = new Vector3(0, Mathf.MoveTowards(view.transform.localPosition.y,
                maxBobHeight.x, GetBobSpeed() * Time.fixedDeltaTime), 0);
        }
        else isBobbingUp = true;
    }

    private float GetBobSpeed()
    {
        return normalBobSpeed;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(view.transform.position, 0.25f);
        Gizmos.DrawWireCube(transform.position + Vector3.up, new Vector3(0.3f, 2, 0.3f));
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(transform.position, new Vector3(1, 0.01f, 1));
    }
}
