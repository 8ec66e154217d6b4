/*
 * Opens the app's store user-review page in the system browser by putting AppSettings.AppID into
 * the URL template.
 */
using UnityEngine;
using Singletonhood;

public class AppStoreRating : MonoBehaviour 
{
    const string c_templateURL = "http://ax.itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id={0}";

    public void OpenAppStoreRatingLink()
    {
        string fullURL = string.Format(c_templateURL, AppSettings.AppID);
        Application.OpenURL(fullURL);
    }

}
