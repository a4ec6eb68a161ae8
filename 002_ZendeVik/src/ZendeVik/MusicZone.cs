/*
 * Fades to a new song over 1 second when the player enters the zone. It picks one of four clips by
 * GameManager's interior stage index, with indices 0 to 3 mapping to stages 1 to 4.
 */
using UnityEngine;

namespace ZendeVik
{
    [RequireComponent(typeof(Rigidbody))]
    public class MusicZone : Zone
    {
        [SerializeField] private AudioClip musicStage1;
        [SerializeField] private AudioClip musicStage2;
        [SerializeField] private AudioClip musicStage3;
        [SerializeField] private AudioClip musicStage4;
        protected override void OnZoneEnter(PlayerControlModule player)
        {
            // Any other stage index matches no case, and entering the zone changes nothing.
            switch (GameManager.instance.interiorStageIndex)
            {
                case 0:
                    GameManager.FadeToSong(1f, musicStage1);
                    break;

                case 1:
                    GameManager.FadeToSong(1f, musicStage2);
                    break;

                case 2:
                    GameManager.FadeToSong(1f, musicStage3);
                    break;

                case 3:
                    GameManager.FadeToSong(1f, musicStage4);
                    break;
            }
        }
    }
}
