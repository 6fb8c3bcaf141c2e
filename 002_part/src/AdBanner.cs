/*
 * Chooses between an in-house banner object and the advert manager's banner when showing. Hiding
 * turns both off, and destruction triggers the same hide.
 */
using VelraVel.Common.Runtime.Ads.InHouse;
using UnityEngine;

public class AdBanner : MonoBehaviour
{
    [SerializeField]
    private InHouseBanner _inHouseBanner;
    
    private void OnDestroy()
    {
        Hide();
    }

    public void Show()
    {
        // The in-house banner is used only when the remote flag is on and one is assigned.
        // Otherwise the advert manager shows its banner instead.
        var useInHouseAds = FirebaseRemoteSettings.EnableInHouseAds && _inHouseBanner != null;
        if (_inHouseBanner != null)
        {
            _inHouseBanner.gameObject.SetActive(useInHouseAds);
        }
        
        if (!useInHouseAds)
        {
            AdvertManager.Instance.ShowBanner();    
        }
    }

    public void Hide()
    {
        if (_inHouseBanner != null)
        {
            _inHouseBanner.gameObject.SetActive(false);
        }

        AdvertManager.Instance.HideBanner();
    }
}
