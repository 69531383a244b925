// Stand-in for the ad service: nothing is fetched or shown. IsLoaded turns true when the host
// says so, as the ad network's callback would; Play counts the plays and says so on the console.
using UnityEngine;

namespace Cross.Android.Ad
{
	public static class AdManager
	{
		public static bool IsLoaded { get; set; }
	}

	public class AdController : Component
	{
		public int playCount;

		public void Play()
		{
			++playCount;
			Debug.Log("ad: the title advert was shown");
		}
	}
}
