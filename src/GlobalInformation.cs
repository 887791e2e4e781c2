/*
 * Caches the screen width and height, their height-to-width ratio and the mouse position
 * normalized to 0..1, for other scripts' layout math.
 */
using UnityEngine;

public class GlobalInformation : MonoBehaviour {
    public static Vector3 mousePosition;
    public static float ratio;
    public static float sw;
    public static float sh;
	 void Awake () {
        sw = Screen.width;
        sh = Screen.height;
        ratio = sh / sw;
	}
	void Update () {
        sw = Screen.width;
        sh = Screen.height;
        mousePosition.x = Input.mousePosition.x / sw;
        mousePosition.y = Input.mousePosition.y / sh;

        ratio = sh / sw;
	}
}
