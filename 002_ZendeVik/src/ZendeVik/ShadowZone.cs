/*
 * Sets the _ShadowMinRemap shader value when the player enters the zone. It applies either as a
 * global shader value or on the materials of the listed renderers.
 */
using UnityEngine;

namespace ZendeVik
{
    public class ShadowZone : Zone
    {
        [SerializeField] private bool _setGlobalShadowRemap = true;
        [SerializeField] private float _shadowRemapValue_LinearColour = 0.4f;
        [SerializeField] private float _shadowRemapValue_GammaColour = 0.4f;
        [Space]
        [SerializeField] private MeshRenderer[] renderers = new MeshRenderer[0];

        protected override void OnZoneEnter(PlayerControlModule player)
        {
            // The global path sets the linear value on every platform and returns, so the renderer
            // list is not touched.
            if (_setGlobalShadowRemap)
            {
                Shader.SetGlobalFloat("_ShadowMinRemap", _shadowRemapValue_LinearColour);
                return;
            }


            for (int i = 0; i < renderers.Length; i++)
            {
                for(int j = 0; j < renderers[i].materials.Length; j++)
                {
                    // Materials without the property are skipped; WebGL builds get the gamma value
                    // and other platforms get the linear one.
                    if (renderers[i].materials[j].HasFloat("_ShadowMinRemap"))
                    {
                        renderers[i].materials[j].SetFloat("_ShadowMinRemap", Application.platform == RuntimePlatform.WebGLPlayer ? _shadowRemapValue_GammaColour : _shadowRemapValue_LinearColour);
                    }
                }
            }
        }
    }
}
