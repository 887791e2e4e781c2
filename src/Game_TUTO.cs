/*
 * Runs a tutorial version of the turn-based loop. Update watches the playerTurn and enemyTurn
 * flags from Game. Each set flag starts one coroutine and is cleared at once, so the coroutine
 * starts only once. The first player turn (turnNumber 0) runs Spawn for unit placement, later
 * player turns run StartPlayerTurn with scripted hints, and enemy turns wait on
 * AI_Enemy.GetSolutions. Each turn coroutine raises the other side's flag, then counts units by
 * team, and the first time no enemies remain LoadSecondTuto brings in backup units and hands the
 * turn back to the player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Game_TUTO : Game {

/// <summary>
/// Set on the first clearing of enemies, so the next clearing opens the menu instead of loading the
/// backup wave again.
/// </summary>
public bool secondWave = false;
/// <summary>
/// LoadSecondTuto activates these and adds them to allUnits, so they only take part from the second
/// wave on.
/// </summary>
public List<GameObject> enemiesBackup = new List<GameObject>();
public List<GameObject> alliesBackup = new List<GameObject>();
/// <summary>
/// Static, so it is shared by all instances; once set, later player turns skip the hints and keep
/// the End Turn button.
/// </summary>
public static bool tuto = false;

void Start()
{
	// Only objects tagged "unit" at start are collected; units spawned or activated later are
	// added to allUnits by Spawn and LoadSecondTuto.
	GetUnits();
}

void GetUnits()
{
	allUnits = GameObject.FindGameObjectsWithTag("unit").ToList();
}

void Update()
{
	if(playerTurn)
	{
		whoTurn = "PLAYER";
		// turnNumber 0 means placement has not happened yet; Spawn increments it and raises
		// playerTurn, so on a later frame this branch starts a normal turn.
		if(turnNumber > 0)
		{
			foreach(GameObject u in allUnits)
			{
				u.SendMessage("ResetActions");
			}
			StartCoroutine(StartPlayerTurn());
		}
		else
		{
			StartCoroutine(Spawn());
		}
		// Cleared right after starting the coroutine so it is not started again next frame; the
		// turn coroutines set the flags again when a turn ends.
		playerTurn = false;
	}
	if(enemyTurn)
	{
		whoTurn = "ENEMY";
		enemyTurnOver = false;
		StartCoroutine(StartEnemyTurn());
		enemyTurn = false;
	}
	// ut lists the teams whose life is shown; each coroutine replaces it to suit the current
	// phase.
	ShowUnitsLife(ut);
}

IEnumerator Spawn()
{
	List<Tile> spawnT = new List<Tile>();

	List<Tile> allT = Grid.listTiles.Values.ToList ();

	int count = 0;
	// Yields one frame after every 101 tiles, e.g. 250 tiles give two yields, spreading the scan
	// over several frames.
	for(int i = 0; i < allT.Count; i++)
	{
		if(allT[i].tile == Tile.onTile.spawnZone)
		{
			spawnT.Add(allT[i]);
		}
		count++;
		if(count > 100)
		{
			count = 0;
			yield return null;
		}
	}

	List<GameObject> spawned = new List<GameObject>();
	// Prefab i is placed on spawn tile i, so spawnT needs at least as many tiles as spawn has
	// entries; tile order follows the order of Grid.listTiles.Values.
	for(int i = 0; i < spawn.Count; i++)
	{
		GameObject s = Instantiate(spawn[i]) as GameObject;
		spawned.Add (s);
		allUnits.Add(s);
		// Units stay disabled while they are being placed and are enabled again after placement
		// ends.
		s.GetComponent<Unit>().enabled = false;
		s.transform.position = spawnT[i].transform.position + new Vector3(0,1,0);
	}

	bool placementDone = false;

	GameObject selectedObject = null;

	GameObject buttonFinish = new GameObject();
	GUITexture buttonFT = buttonFinish.AddComponent<GUITexture>();
	buttonFT.texture = buttonEndTurn;
	
	float bw = 200;
	float bh = 50;
	buttonFinish.transform.localScale = new Vector3(bw/GlobalInformation.sw,bh/GlobalInformation.sh,1);
	buttonFinish.transform.position = new Vector3(0.5f,1-bh/GlobalInformation.sh-20/GlobalInformation.sh,0);
	// The rect is in pixels with y measured from the top, matching the mouse test below, which
	// scales the normalized mouse position and flips y. With 1280x720, a mouse at (0.5, 0.9) maps
	// to (640, 72), inside x 540..740 and y 45..95.
	Rect buttonFinishRect = new Rect(0.5f*GlobalInformation.sw-0.5f*bw,45,bw,bh);

	UI_Write w = UI_Tools.Write(gameObject, "Select a unit and tap inside the spawn to place it. Once you have finished, press 'End Turn'.",new Vector3(GlobalInformation.sw/2,GlobalInformation.sh/2,0));

	// Each frame repaints the spawn tiles green, which clears the previous frame's hover tint,
	// checks the End Turn button, then either picks a unit or places the picked one.
	while(!placementDone)
	{
		ut = new List<Unit.Team>();
		ut.Add(Unit.Team.player);

		foreach(Tile t in spawnT)
		{
			t.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
		}

		if(buttonFinishRect.Contains(new Vector2(GlobalInformation.mousePosition.x*GlobalInformation.sw,(1-GlobalInformation.mousePosition.y)*GlobalInformation.sh)))
		{
			if(Input.GetMouseButtonDown(0))
			{
				placementDone = true;
			}
			buttonFT.color = Color.green;
		}
		else
		{
			buttonFT.color = Color.white;
		}

		if(selectedObject == null)
		{
			if(Input.GetMouseButtonDown(0))
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit[] hits = Physics.RaycastAll (ray);
				for(int i = 0; i < hits.Length; i++)
				{
					// Only units created by this Spawn can be picked; the picked unit is lifted by
					// one unit to show that it is selected.
					if((hits[i].collider.tag == "unit")&&(spawned.Contains(hits[i].collider.gameObject)))
					{
						selectedObject = hits[i].collider.gameObject;
						selectedObject.transform.position = selectedObject.transform.position + new Vector3(0,1,0);
						yield return null;
						break;
					}
				}
			}
		}
		else
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll (ray);
			for(int i = 0; i < hits.Length; i++)
			{
				// The hovered spawn tile is tinted light green, and a click drops the selected
				// unit one unit above that tile and clears the selection.
				if((hits[i].collider.tag == "tile")&&(spawnT.Contains(hits[i].collider.gameObject.GetComponent<Tile>())))
				{
					hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = new Color (0.5f,1,0.5f,1);
					if(Input.GetMouseButtonDown(0))
					{
						selectedObject.transform.position = hits[i].collider.gameObject.transform.position + new Vector3(0,1,0);
						selectedObject = null;
					}
					break;
				}
			}
		}

		yield return null;
	}
	w.show = false;
	if(selectedObject)
	{
		selectedObject.GetComponent<MeshRenderer>().material.color = Color.white;
	}

	Destroy(buttonFinish);

	foreach(Tile t in spawnT)
	{
		// Clearing the spawnZone marking keeps these tiles from counting as spawn tiles
		// afterwards.
		t.tile = Tile.onTile.none;
	}

	foreach(GameObject o in spawned)
	{
		o.GetComponent<Unit>().enabled = true;
	}

	turnNumber++;
	playerTurn = true;

	yield return null;
}

IEnumerator StartEnemyTurn()
{
	bool turnOver = false;
	ut = new List<Unit.Team>();
	ut.Add(Unit.Team.player);
	// Runs once: it waits for GetSolutions to finish, then ends.
	while(!turnOver)
	{
		Debug.Log ("enemyturn");
		yield return StartCoroutine(GetComponent<AI_Enemy>().GetSolutions());
		turnOver = true;
		yield return null;
	}
	ut = new List<Unit.Team>();
	ut.Add(Unit.Team.player);
	ut.Add(Unit.Team.enemy);

	yield return new WaitForSeconds(2);
	enemyTurnOver = true;
	// Action points are refilled here, before control returns to the player.
	actionPoints = maxActionPoints;
	turnNumber++;
	playerTurn = true;

	int nbE = 0;
	int nbP = 0;
	// Every unit not on the enemy team counts toward nbP; the dead flag is not read here.
	foreach(GameObject u in allUnits)
	{
		if(u.GetComponent<Unit>().team == Unit.Team.enemy)
		{
			nbE++;
		}
		else
		{
			nbP++;
		}
	}
	// The first clearing loads the backup wave, and the second clearing shows the menu with
	// tutoDone set.
	if(nbE == 0)
	{
		if(!secondWave)
		{
			secondWave = true;
			// Clears playerTurn, which was set above, so only LoadSecondTuto starts the next
			// player turn.
			playerTurn = false;
			yield return StartCoroutine(LoadSecondTuto());
		}
		else
		{
			FindObjectOfType<MainMenu>().showMenu = true;
			FindObjectOfType<MainMenu>().tutoDone = true;
		}
		Debug.Log ("PLAYER WIN!");
	}
	if(nbP == 0)
	{
		FindObjectOfType<MainMenu>().showMenu = true;
		playerTurn = false;
		Debug.Log ("PLAYER LOSE!");
	}
	
	yield return null;
}

IEnumerator StartPlayerTurn()
{
	bool turnOver = false;
	int step = 0;
	GameObject unitSelected = null;

	UI_Write w1 = null;
	UI_Write w2 = null;
	UI_Write w3 = null;
	Vector3 p = new Vector3(GlobalInformation.sw/2,GlobalInformation.sh/2,0);

	CameraMove.moveCam = false;

	// On the first pass, the hint w2 stays hidden until the player has looked at an enemy's range.
	if(!tuto)
	{
		w1 = UI_Tools.Write(gameObject, "Select an enemy to see its range.", p);
		w2 = UI_Tools.Write(gameObject, "Look, an enemy is low life! Select a Knight, move near him and attack it.", p);
		w2.enabled = false;
	}


	// tutoI is the hint stage: 1 means inspect an enemy, 2 means use a Knight, 3 means wait for a
	// click on the message, and 4 means done. The value 8 passes every stage check (above 2, never
	// 1, 2 or 3), so no hints apply.
	int tutoI = 0;
	if(tuto)
	{
		tutoI = 8;
	}
	else
	{
		tutoI = 1;
	}

	CameraMove.moveCam = true;

	GameObject buttonFinish = new GameObject();
	GUITexture buttonFT = buttonFinish.AddComponent<GUITexture>();
	buttonFT.texture = buttonEndTurn;
	
	float bw = 200;
	float bh = 50;
	buttonFinish.transform.localScale = new Vector3(bw/GlobalInformation.sw,bh/GlobalInformation.sh,1);
	buttonFinish.transform.position = new Vector3(0.5f,1-bh/GlobalInformation.sh-20/GlobalInformation.sh,0);
	Rect buttonFinishRect = new Rect(0.5f*GlobalInformation.sw-0.5f*bw,45,bw,bh);
	// The End Turn button only exists in free play; during the hints a turn ends only when
	// actionPoints reach 0.
	if(!tuto)
	{
		Destroy(buttonFinish);
	}

	while(!turnOver)
	{
		if(tuto)
		{
			if(buttonFinishRect.Contains(new Vector2(GlobalInformation.mousePosition.x*GlobalInformation.sw,(1-GlobalInformation.mousePosition.y)*GlobalInformation.sh)))
			{
				if(Input.GetMouseButtonDown(0))
				{
					turnOver = true;
				}
				buttonFT.color = Color.green;
			}
			else
			{
				buttonFT.color = Color.white;
			}
		}
		// step 0 is picking a unit, step 1 is a player unit's action menu, and step 2 is showing
		// an enemy's range.
		switch(step)
		{
		case 0:
			if(actionPoints == 0)
			{
				turnOver = true;
				CameraMove.moveCam = false;
			}
			else
			{
				ut = new List<Unit.Team>();
				ut.Add(Unit.Team.enemy);
				ut.Add(Unit.Team.player);
				CameraMove.moveCam = true;
				if(Input.GetMouseButtonDown(0))
				{
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
					RaycastHit[] hits = Physics.RaycastAll (ray);
					
					for(int i = 0; i < hits.Length; i++)
					{
						if((hits[i].collider.tag == "unit")&&(!hits[i].collider.gameObject.GetComponent<Unit>().dead))
						{

							if(hits[i].collider.gameObject.GetComponent<Unit>().team == Unit.Team.player)
							{
								// Up to stage 2 only Knight_TUTO units can be picked; hitting
								// another player unit breaks out of the hit loop and ignores the
								// remaining hits.
								if(tutoI <= 2)
								{
									if(hits[i].collider.gameObject.GetComponent<Knight_TUTO>())
									{
										unitSelected = hits[i].collider.gameObject;
										CameraMove.target = unitSelected.transform.position;
										CameraMove.moveTarget = true;

									}
									else
									{
										break;
									}
								}
								else
								{
									unitSelected = hits[i].collider.gameObject;
									CameraMove.target = unitSelected.transform.position;
									CameraMove.moveTarget = true;
								}
								step = 1;
							}
							else
							{
								unitSelected = hits[i].collider.gameObject;
								CameraMove.target = unitSelected.transform.position;
								CameraMove.moveTarget = true;
								step = 2;
							}
						}
					}
				}
			}
			break;
		case 1:
			// In stage 1, picking a player unit before any enemy range was shown (w2 still
			// disabled) returns to step 0. Otherwise the hints are hidden and stage 2 begins.
			if(tutoI == 1)
			{
				if(!w2.enabled)
				{
					step = 0;
					break;
				}
				w1.enabled = true;
				w1.show = false;
				w2.show = false;
				tutoI = 2;
			}
			ut = new List<Unit.Team>();
			ut.Add(Unit.Team.enemy);
			CameraMove.moveCam = false;
			// A returned 0 returns to picking, while 1 runs Move and 2 runs Attack. Each of these
			// last two costs one action point once the unit's coroutine finishes, and other values
			// are ignored.
			int actionSelected = ShowUnitAction(unitSelected);
			if(Input.GetMouseButtonDown(0))
			{
				if(actionSelected == 0)
				{
					StopShowAction();
					step = 0;
				}
				else if(actionSelected == 1)
				{
					StopShowAction();
					yield return StartCoroutine(unitSelected.GetComponent<Unit>().StartC("Move"));
					step = 0;
					actionPoints--;
				}
				else if(actionSelected == 2)
				{
					StopShowAction();
					yield return StartCoroutine(unitSelected.GetComponent<Unit>().StartC("Attack"));
					// The first attack in stage 2 shows the capture message, and the loop below
					// holds the turn until a click moves the stage to 4.
					if(tutoI == 2)
					{
						w3 = UI_Tools.Write(gameObject, "Kill all the enemies to capture the fortress! Click to continue",p);
						tutoI = 3;
					}
					while(tutoI == 3)
					{
						if(Input.GetMouseButtonDown(0))
						{
							w3.show = false;
							tutoI = 4;
						}
						yield return null;
					}
					step = 0;
					actionPoints--;
				}
			}
			break;
		case 2:
			CameraMove.moveCam = false;
			// Showing an enemy's range in stage 1 swaps w1 for w2, which lets step 1 proceed on
			// the next pick.
			if(tutoI == 1)
			{
				w1.enabled = false;
				w2.enabled = true;
			}
			yield return StartCoroutine(unitSelected.GetComponent<Unit>().StartC("ShowRange"));
			step = 0;
			break;
		default:
			break;
		}
		
		yield return null;
	}
	ShowUnitsLife(ut);

	// Reaching stage 4 turns the hints off for every later turn through the static tuto.
	if(tutoI == 4)
	{
		tuto = true;
	}

	if(tuto)
	{
		Destroy(buttonFinish);
	}

	
	yield return new WaitForSeconds(2);
	actionPoints = maxActionPoints;
	enemyTurn = true;
	CameraMove.moveCam = true;

	int nbE = 0;
	int nbP = 0;
	foreach(GameObject u in allUnits)
	{
		if(u.GetComponent<Unit>().team == Unit.Team.enemy)
		{
			nbE++;
		}
		else
		{
			nbP++;
		}
	}
	if(nbE == 0)
	{
		if(!secondWave)
		{
			secondWave = true;
			// Clearing enemyTurn keeps the enemy from moving during the wave intro; LoadSecondTuto
			// raises playerTurn itself.
			enemyTurn = false;
			yield return StartCoroutine(LoadSecondTuto());
		}
		else
		{
			FindObjectOfType<MainMenu>().showMenu = true;
			FindObjectOfType<MainMenu>().tutoDone = true;
		}
		Debug.Log ("PLAYER WIN!");
	}
	if(nbP == 0)
	{
		FindObjectOfType<MainMenu>().showMenu = true;
		enemyTurn = false;
		Debug.Log ("PLAYER LOSE!");
	}
	yield return null;
}

IEnumerator LoadSecondTuto()
{
	// Enemies appear first, then allies after 8 seconds, then the camera targets the first ally,
	// so 21 seconds pass before the player's turn. alliesBackup needs at least one entry.
	foreach(GameObject e in enemiesBackup)
	{
		e.SetActive(true);
		allUnits.Add(e);
	}
	UI_Tools.Write(gameObject, "We've made it to the fortress! Enemies got backup.", new Vector3(GlobalInformation.sw*0.5f,GlobalInformation.sh*0.5f,0), 6);
	yield return new WaitForSeconds(8);
	foreach(GameObject a in alliesBackup)
	{
		a.SetActive(true);
		allUnits.Add(a);
	}
	UI_Tools.Write(gameObject, "Don't worry, some prisonners in the fortress join your side!", new Vector3(GlobalInformation.sw*0.5f,GlobalInformation.sh*0.5f,0), 6);
	yield return new WaitForSeconds(7);
	CameraMove.target = alliesBackup[0].transform.position;
	CameraMove.moveTarget = true;
	UI_Tools.Write(gameObject, "Maybe you can try to attack the nearest enemy with that weird new unit.", new Vector3(GlobalInformation.sw*0.5f,GlobalInformation.sh*0.5f,0), 6);
	yield return new WaitForSeconds(6);
	playerTurn = true;
	yield return null;
}

void StopShowAction()
{
	// Zero alpha hides both action labels without destroying them.
	moveL.GetComponent<GUITexture>().color = new Color(0,0,0,0);
	attackL.GetComponent<GUITexture>().color = new Color(0,0,0,0);
}

void OnGUI()
{
	GUI.skin.box.fontSize = 20;
	GUI.skin.box.alignment = TextAnchor.MiddleCenter;

	// This gives for example "PLAYER|Actions=3", drawn in a 200-pixel box at the top center.
	string t = whoTurn+"|Actions="+actionPoints;

	GUI.Box(new Rect(GlobalInformation.sw/2-100,0,200,40), t);
}
}
