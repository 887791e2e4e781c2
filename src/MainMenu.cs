/*
 * A menu object that survives scene loads and draws three textures as buttons, hit-testing them
 * against the mouse. Before the tutorial is done, Attack loads "tuto" and Fortress only shows a
 * message; afterwards Fortress loads "pimp" and Attack shows a message. R destroys the object and
 * reloads "menu", and T marks the tutorial as done and sets the static tuto flags of the four
 * tutorial classes.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{

	public Texture2D Attack_t;
	public Texture2D MyFortress_t;
	public Texture2D Quit_t;
	public bool showMenu = true;
	public bool tutoDone;

	public float sw, sh;

	/// <summary>
	/// Assigned to the main camera's culling mask while the menu is showing.
	/// </summary>
	public LayerMask nothing;

	// Use this for initialization
	void Start ()
	{
		sw = Screen.width;
		sh = Screen.height;
	}

	void Awake ()
	{
		DontDestroyOnLoad (this.gameObject);
	}

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.R)) {
			// Destroying the object first keeps this persistent object from carrying into the
			// reloaded scene.
			DestroyImmediate (this.gameObject);
			Application.LoadLevel ("menu");
		}

		if (Input.GetKeyDown (KeyCode.T)) {
			tutoDone = true;
			Archer_TUTO.tuto = true;
			Assassin_TUTO.tuto = true;
			Knight_TUTO.tuto = true;
			Game_TUTO.tuto = true;
		}
	}

	void OnGUI ()
	{
		GUI.skin.box.fontSize = 20;
		GUI.backgroundColor = Color.black;
		GUI.skin.box.fontStyle = FontStyle.Bold;

			if (showMenu) {

			Camera.main.cullingMask = nothing;
			Camera.main.backgroundColor = Color.black;

			float bw, bh;
			bw = 200;
			bh = 50;

			// Each button is 200 wide, centred on x=200, at 30%, 40% and 80% of the screen height.
			Rect bAttack = new Rect (200 - bw / 2, sh * 0.3f, bw, bh);
			Rect bFortress = new Rect (200 - bw / 2, sh * 0.4f, bw, bh);
			Rect bQuit = new Rect (200 - bw / 2, sh * 0.8f, bw, bh);

			GUI.Label (bAttack, Attack_t);
			GUI.Label (bFortress, MyFortress_t);
			GUI.Label (bQuit, Quit_t);

			if (!tutoDone) {
					
				// Input.mousePosition counts y from the bottom while GUI rects count from the top,
				// hence sh - y. With sh 600, a mouse y of 330 becomes 270, which is inside the
				// Fortress rect (240 to 290).
				if (bFortress.Contains (new Vector2 (Input.mousePosition.x, sh - Input.mousePosition.y))) {
					GUI.Box (new Rect (0, sh * 0.4f, sw, bh), "You don't have a fortress yet!");	
				}

				if (Input.GetMouseButtonDown (0)) {

					if (bAttack.Contains (new Vector2 (Input.mousePosition.x, sh - Input.mousePosition.y))) {
						showMenu = false;
						Application.LoadLevel ("tuto");
					}

					if (bQuit.Contains (new Vector2 (Input.mousePosition.x, sh - Input.mousePosition.y))) {
						Application.Quit ();
					}
				}
			}
			else
			{
				if (bAttack.Contains (new Vector2 (Input.mousePosition.x, sh - Input.mousePosition.y))) {
					GUI.Box (new Rect (0, sh * 0.3f, sw, bh), "You already attack a fortress today!");	
				}
				
				if (Input.GetMouseButtonDown (0)) {
					
					if (bFortress.Contains (new Vector2 (Input.mousePosition.x, sh - Input.mousePosition.y))) {
						showMenu = false;
						Application.LoadLevel("pimp");
					}
					
					if (bQuit.Contains (new Vector2 (Input.mousePosition.x, sh - Input.mousePosition.y))) {
						Application.Quit ();
					}
				}
			}
		}
	}
}
