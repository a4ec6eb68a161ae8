/*
 * Parameterless delegate types for advert ready, failed, skipped, started and finished events,
 * plus three advert kinds: banner, regular and reward.
 */
namespace ZendeVik.Mobile.Monetization
{
    public delegate void AdvertisementReady();
    public delegate void AdvertisementFailed();
    public delegate void AdvertisementSkipped();
    public delegate void AdvertisementStart();
    public delegate void AdvertisementFinished();

    public enum AdvertisementType
    {
        Banner,
        Regular,
        Reward
    }
}
