/*
 * Draws the text s in a centred GUI box, 80% of GlobalInformation.sw wide and 20% of sh high, and
 * removes this component after a nonzero duration or once show is false.
 */
using UnityEngine;

public class UI_Write : MonoBehaviour {
	public string s;
	public bool show;
	public float duration;
	public Vector3 position;

	// Use this for initialization
	void Start () {
		show=true;
		if (duration != 0) {
			Destroy (this,duration);	
		}

	}
	
	// Update is called once per frame
	void Update () {
		
		if (!show) {
			Destroy (this);		
		}
	}
	void OnGUI(){
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.skin.label.fontSize=20;
		float size = GlobalInformation.sw * 0.8f;
		float sizeH = GlobalInformation.sh * 0.2f;
		// position.x is the box's horizontal centre; position.y lifts its bottom edge up from the
		// screen's bottom.
		GUI.Box (new Rect (position.x -size*0.5f,GlobalInformation.sh - position.y - sizeH,size,sizeH), string.Empty);
		GUI.Label(new Rect (position.x -size*0.5f,GlobalInformation.sh - position.y - sizeH,size,sizeH), s);

	}
}
