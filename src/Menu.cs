/*
 * Loads the CityDay scene with the chosen side stored in GameSettings. On WebGL and Android the
 * demon side needs three successful rewarded ads, with each press showing one. The human side, and
 * either side on other platforms, starts at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// Instance field, so the count restarts at zero whenever the menu component is created again.
    /// </summary>
    private int adsWatched;
    public Text adCountText;

    public void StartGame(bool isDemon)
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer || Application.platform == RuntimePlatform.Android)
        {
            if (isDemon)
            {
                AdManager.instance.ShowRewarded(success =>
                {
                    // Only a successful ad counts; the text below then shows what remains, such as
                    // 2X after the first success.
                    if (success)
                    {
                        adsWatched++;
                    }
                    // The count is read once the ad reports its result, so the third watched ad
                    // starts the game.
                    adCountText.text = string.Format("{0}X", 3 - adsWatched);
                    if (adsWatched >= 3)
                    {
                        GameSettings.isDemon = true;
                        SceneManager.LoadScene("CityDay");
                    }
                });
            }
            else
            {
                GameSettings.isDemon = false;
                SceneManager.LoadScene("CityDay");
            }
        }
        else
        {
            GameSettings.isDemon = isDemon;
            SceneManager.LoadScene("CityDay");
        }
    }
}
