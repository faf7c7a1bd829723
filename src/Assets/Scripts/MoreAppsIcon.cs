/*
 * Shows a promoted-app icon fetched from the app server and slides its panel into view only once
 * an icon is ready. Start parks the panel 600 units to the right and starts LoadJSON, which reads
 * the spotlight JSON's game image and url. A changed image URL is downloaded by LoadImage and
 * cached as MoreApps.png, with the URL saved in PlayerPrefs. An unchanged one is read back from
 * that file. On a request error the panel stays off-screen, and a tap opens the stored url only
 * after MenuEquation succeeds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using System.IO;

public class MoreAppsIcon : MonoBehaviour 
{
    public GameObject parentPanel;

    public MenuEquation menuEquation;

	private Vector3 parentPos;
	private string appStoreUrl;

	// Use this for initialization
	void Start () 
	{	
        // The on-screen position is saved before the move so both loading paths can tween back to
        // it.
        parentPos = parentPanel.transform.position;

        // Temporarily move this off-screen
        parentPanel.transform.Translate(new Vector2(600, 0));

        StartCoroutine(LoadJSON());        
	}

    private void StartLoadJSON()
    {
        Invoke("StartLoadJSON", 2f);
    }

    IEnumerator LoadJSON()
    {
        string server = AppSettings.serverHost;

        // The platform path segment is replaced for Android.
        string urlSpotlight = server + "/embed/spot/en/ipad-hd/" + AppSettings.appName;

        if(Application.platform == RuntimePlatform.Android)
        {
            urlSpotlight = server + "/embed/spot/en/android/" + AppSettings.appName;
        }

        WWW www = new WWW(urlSpotlight);
        yield return www;
        if (www.error == null)
        {
            string newResponse = www.text;
            JSONObject spotlightData = new JSONObject(newResponse);

            JSONObject gameObj = spotlightData["game"];

            string image = gameObj["image"].str;
            appStoreUrl = gameObj["url"].str;

            string prevIconUrl = PlayerPrefs.GetString("MoreAppsIcon", string.Empty);
            
            // On a first run the saved value is empty, so any non-empty image URL is downloaded.
            if (prevIconUrl != image)
            {
                StartCoroutine(LoadImage(image));
            }
            else
            {
                // The cached file is cut as a 100-pixel square on Android and 200 elsewhere.
                // LoadImage instead uses the downloaded texture's full size.
                Texture2D iconTex;
                if (Application.platform == RuntimePlatform.Android)
                {
                    iconTex = new Texture2D(100,100);
                }
                else
                {
                    iconTex = new Texture2D(200, 200);
                }

                iconTex.LoadImage(File.ReadAllBytes(Application.persistentDataPath + "/MoreApps.png"));
                
                if (Application.platform == RuntimePlatform.Android)
                {
                    GetComponent<Image>().sprite = Sprite.Create(iconTex, new Rect(0f, 0f, 100, 100), Vector2.zero);
                }
                else
                {
                    GetComponent<Image>().sprite = Sprite.Create(iconTex, new Rect(0f, 0f, 200, 200), Vector2.zero);
                }
                iTween.MoveTo(parentPanel, parentPos, 1f);
            }
        }
    }

    IEnumerator LoadImage(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (www.error == null) 
        {
            Texture2D iconTex = www.texture;
            GetComponent<Image>().sprite = Sprite.Create(iconTex, new Rect(0, 0, iconTex.width, iconTex.height), new Vector2(0, 0));

            iTween.MoveTo(parentPanel, parentPos, 1f);

            // The file and URL are saved only after a successful download, so a failed download is
            // tried again on the next start.
            byte[] iconBytes = iconTex.EncodeToPNG();
            File.WriteAllBytes(Application.persistentDataPath + "/MoreApps.png", iconBytes);

            PlayerPrefs.SetString("MoreAppsIcon", url);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// The equation must be solved before the store page opens, and appStoreUrl is set only once
    /// LoadJSON has succeeded.
    /// </summary>
    public void OpenAppStoreUrl()
    {              
        menuEquation.Show(new MenuEquation.StatusUpdateSuccess(OnEquationPopupSuccess));              
	}

    public void OnEquationPopupSuccess()
    {
        Application.OpenURL(appStoreUrl);
    }
}
