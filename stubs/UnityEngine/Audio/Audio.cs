// Stands in for Unity; not the engine. Audio: clips have a name and a length; sources track play time on game time; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioReverbPreset { Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar, CarpetedHallway, Hallway, StoneCorridor, Alley, Forest, City, Mountains, Quarry, Plain, ParkingLot, SewerPipe, Underwater, Drugged, Dizzy, Psychotic, User }

    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        /// <summary>
        /// The stream flag is ignored and no sample data is kept, unlike Unity's Create, which
        /// allocates the clip's samples.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { objectName = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip clipField;
        float pitchField = 1f, volumeField = 1f, offset, startedAt;
        bool playing, loopField;

        public float volume { get => volumeField; set => volumeField = Mathf.Clamp01(value); }
        public bool playOnAwake { get; set; } = true;
        public AudioClip clip { get => clipField; set { if (value != clipField) Stop(); clipField = value; } }
        public float pitch { get => pitchField; set { Rebase(); pitchField = value; } }
        public bool loop { get => loopField; set { Rebase(); loopField = value; } }
        public bool isPlaying { get { Check(); return playing; } }
        public float time
        {
            get
            {
                Check();
                if (!playing) return offset;
                float t = offset + (Time.time - startedAt) * pitchField, length = clipField.length;
                return loopField && length > 0f ? t % length : t;
            }
            set { offset = value; startedAt = Time.time; }
        }

        public void Play()
        {
            if (clipField == null) return;
            if (isPlaying) offset = 0f;
            playing = true;
            startedAt = Time.time;
        }
        public void Stop() { playing = false; offset = 0f; }

        void Rebase() { offset = time; startedAt = Time.time; }
        void Check()
        {
            if (playing && !loopField && (clipField == null || offset + (Time.time - startedAt) * pitchField >= clipField.length)) Stop();
        }
        void OnEnable() { if (playOnAwake && clipField != null) Play(); }
        void OnDisable() => Stop();
    }

    public sealed class AudioReverbZone : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.Generic;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
        internal AudioMixer(params string[] exposedParameters) { foreach (var p in exposedParameters) exposed[p] = 0f; }
        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}
