// Stands in for Unity; not the engine. Animator keeps parameters, the last state played and its controller; nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        readonly string name;
        internal AnimatorStateInfo(string state) { name = state; }
        public bool IsName(string name) => this.name != null && (name == this.name || name.EndsWith("." + this.name));
    }

    public class Animator : Behaviour
    {
        List<string> trueBools = new List<string>();
        string state;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetBool(string name, bool value) { trueBools.Remove(name); if (value) trueBools.Add(name); }
        public bool GetBool(string name) => trueBools.Contains(name);
        public void Play(string stateName) => state = stateName;
        /// <summary>
        /// layerIndex is ignored in this stub.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
        /// <summary>
        /// This is empty here, whereas Unity's Animator.Update advances the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }
}
