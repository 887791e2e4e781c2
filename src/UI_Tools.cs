using UnityEngine;

// Dedicated class to create UI GUI

public class UI_Tools : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Timed message; it returns no handle, so the text cannot be hidden early.
	/// </summary>
	public static void Write(GameObject o, string s, Vector3 pos, float d)
	{
		UI_Write w = o.AddComponent<UI_Write>();
		w.s = s;
		w.position = pos;
		w.duration = d;
	}

	/// <summary>
	/// Untimed message; keep the returned handle and set show to false to remove it.
	/// </summary>
	public static UI_Write Write(GameObject o, string s, Vector3 pos)
	{
		UI_Write w = o.AddComponent<UI_Write>();
		w.s = s;
		w.position = pos;
		return w;
	}
}
