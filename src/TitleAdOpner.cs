/*
 * Plays the ad controller once, on the first frame AdManager reports a loaded ad; the static flag
 * blocks any repeat.
 */
using UnityEngine;
using Cross.Android.Ad;

public class TitleAdOpner : MonoBehaviour
{
    public AdController adController;

    public static bool ad = false;

    private void Update()
    {
        // 広告付けない時は動かさなくてOK
        if (adController == null) return;

        if(AdManager.IsLoaded)
        {
            if(ad == false)
            {
                ad = true;
                adController.Play();
            }
        }
    }
}
