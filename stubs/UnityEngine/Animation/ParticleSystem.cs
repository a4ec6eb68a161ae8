// Stands in for Unity; not the engine. ParticleSystem: playing state and the main module's loop flag; nothing is emitted.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool playing, looping = true;

        public bool isPlaying => playing;
        public MainModule main => new MainModule(this);
        public void Play() { foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.playing = true; }
        public void Stop() { foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.playing = false; }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem ps) { system = ps; }
            public bool loop { get => system.looping; set => system.looping = value; }
        }
    }
}
