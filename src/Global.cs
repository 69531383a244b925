/*
 * Static fields hold shared references and strings that other code assigns.
 */
using UnityEngine;

public class Global : MonoBehaviour {
	public static MonoBehaviour mono;
	public static SceneManager scene;
	public static string deviceId;
	public static string country;
}
