/*
 * The final quest object: using it places the leg part and runs a scripted ending. The coroutine
 * raises a rumble while fading out the whispering and building camera shake, grows a blood pool
 * and lifts the entity. It then fades the rumble down while easing the colour filter to white,
 * plays a scream and starts a fade that loads level 0. isEndSequence locks player input from the
 * start of the sequence.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class RitualCircle : QuestObject
{
    [SerializeField] private float _bloodPoolSize = 6f;
    [SerializeField] private float _entityMaxHeight = 2f;
    [SerializeField] private float _entityMaxForward = -5.37f;
    [SerializeField] private GameObject _legPart;
    [SerializeField] private MeshRenderer _bloodPool;
    [SerializeField] private ParticleSystem _bloodParticles;
    [SerializeField] private AudioSource _source;
    [SerializeField] private AudioSource _whispering;
    [Space]
    [SerializeField] private Transform _entity;
    [SerializeField] private Transform _playerPosition;
    [Space]
    [SerializeField] private AudioClip _rumbleAudio;
    [SerializeField] private AudioClip _demonicScream;
    [Space]
    [SerializeField] private GameObject[] _goreParts;

    /// <summary>
    /// Static; GameManager.Awake clears it when a level starts. While true, player input is locked.
    /// </summary>
    public static bool isEndSequence = false;
    /// <summary>
    /// Read in Start, so changing it affects only circles that start afterward.
    /// </summary>
    public static bool allowGore = true;

    private void Start()
    {
        foreach (var obj in _goreParts)
        {
            obj.SetActive(allowGore);
        }
    }

    public override bool OnInteract(PlayerControlModule player)
    {
        _legPart.SetActive(true);
        // The leg leaves the player's UI as it appears on the circle.
        player.UIModule.playerLimbLeg.enabled = false;
        StartCoroutine(EndScene(player));
        return base.OnInteract(player);
    }

    private IEnumerator EndScene(PlayerControlModule player)
    {
        isEndSequence = true;
        GameManager.FadeToSong(1f);

        _source.clip = _rumbleAudio;
        _source.volume = 0f;
        _source.Play();

        // Passing a position target makes the player slide to _playerPosition while turning toward
        // the entity.
        player.SetLookAtTarget(_entity, _playerPosition);

        float amplitude = 0f;
        float maxAmplitude = 0.45f;

        // The rumble rises by 0.5 per second, so it goes from silence to full in about two
        // seconds; the particles start halfway and the shake climbs to its 0.45 cap.
        while (_source.volume < 1f)
        {
            _whispering.volume -= Time.deltaTime * 0.5f;
            _source.volume += Time.deltaTime * 0.5f;

            amplitude = Mathf.Clamp(amplitude + Time.deltaTime * 0.5f, 0f, maxAmplitude);
            player.SetShake(true, amplitude);

            if (_source.volume >= 0.5f && !_bloodParticles.isPlaying)
            {
                _bloodParticles.Play();
            }

            yield return null;
        }

        player.SetShake(true, maxAmplitude);

        // The pool scales by 1 per second on every axis, so from scale 1 it reaches the default
        // size of 6 in about five seconds.
        while (_bloodPool.transform.localScale.x < _bloodPoolSize)
        {
            _bloodPool.transform.localScale += Vector3.one * Time.deltaTime;
            yield return null;
        }

        while (_entity.localPosition.y < _entityMaxHeight)
        {
            _entity.localPosition = Vector3.MoveTowards(_entity.localPosition,
                new Vector3(_entity.localPosition.x, _entityMaxHeight, _entity.localPosition.z),
                6f * Time.deltaTime);
            yield return null;
        }

        var main = _bloodParticles.main;
        // Turning off looping lets the particles run out rather than stop abruptly.
        main.loop = false;

        player.ppVolume.profile.TryGet(out ColorAdjustments colAdjustment);

        while (_source.volume > 0f)
        {
            _whispering.volume += Time.deltaTime * 0.5f;
            _source.volume -= Time.deltaTime * 0.5f;

            // Each frame moves the filter toward white, using the whispering volume as the
            // fraction, so it nears white as the whispering nears full volume.
            colAdjustment.colorFilter.Override(Color.Lerp(colAdjustment.colorFilter, Color.white, _whispering.volume));
            // Shake amplitude drops by 1 per second from its current value and never goes below 0.
            player.SetShake(true, Mathf.Clamp(player.shakeAmplitude - Time.deltaTime, 0f, 100f));

            yield return null;
        }

        player.SetShake(false, 0f);

        _source.Stop();
        _whispering.Stop();

        yield return new WaitForSeconds(1f);

        _source.loop = false;
        _source.volume = 1f;
        _source.clip = _demonicScream;
        _source.Play();

        yield return new WaitForSeconds(0.1f);

        // The level reload runs in the fade callback, after the scream has started.
        GameManager.Fade(5f, 5f, 0.5f, null, false, () =>
        {
            GameManager.LoadLevel(0);
        }, null, 0f, false, false);

        while (_entity.localPosition.z < _entityMaxHeight)
        {
            _entity.localPosition = Vector3.MoveTowards(_entity.localPosition,
                new Vector3(_entity.localPosition.x, _entity.localPosition.y - Time.deltaTime * 4f, _entityMaxForward),
                30f * Time.deltaTime);
            yield return null;
        }
    }
}
