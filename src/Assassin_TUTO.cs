/*
 * Runs one unit's turn actions as coroutines: moving across the hex grid, attacking, and an extra
 * move after a hit. Move lets the player click a reachable tile, slides the unit there and stores
 * the unused range in moveLeft. Attack lets the player click a tile in range; if a unit stands
 * there, GetPoints runs a timed tap-the-circles minigame whose score becomes the damage. If
 * moveLeft is still above zero afterwards, MoveAfterHit spends it. The static tuto flag, shared by
 * every instance, stops the one-time tips once MoveAfterHit has shown its own.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Assassin_TUTO : Unit {

	/// <summary>
	/// tt1 to tt5 go on the circles one at a time, in that order, as each becomes the next to tap.
	/// ttFull is what every circle shows before its turn, and ttbar is the timing bar.
	/// </summary>
	public Texture2D tt1, tt2, tt3, tt4, tt5, ttFull, ttbar;
	/// <summary>
	/// Seconds the minigame allows before its 10% grace. During the tutorial tips it is doubled for
	/// that attack only.
	/// </summary>
	public float timer;
	/// <summary>
	/// Range left over from Move. Attack reads it to decide whether MoveAfterHit runs, and
	/// MoveAfterHit uses it as its range; ResetActions and MoveAfterHit set it back to 0.
	/// </summary>
	public int moveLeft;

	/// <summary>
	/// Static, so once any instance sets it, no instance shows the tips again.
	/// </summary>
	public static bool tuto = false;
	/// <summary>
	/// Clearing moveLeft here keeps a later attack from granting an extra move left over from an
	/// earlier Move.
	/// </summary>
	public void	ResetActions()
	{
		canMove = true;
		canAttack = true;
		moveLeft = 0;
	}

	IEnumerator AttackTo(GameObject o)
	{
		Vector3 lookAt = new Vector3(o.transform.position.x, transform.position.y, o.transform.position.z);
		transform.LookAt(lookAt);
		// Integer Random.Range excludes its maximum, so randDamage is 0 to damage-1 and d lies
		// from 1 to damage; with damage 4, d is 1 to 4.
		int randDamage = Random.Range(0, damage);
		int d = damage - randDamage;
		o.GetComponent<Unit>().TakeDamage(d);
		yield return null;
	}

	IEnumerator Attack()
	{
		bool getRange = false;
		List<Tile>	lt = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(tile.cubeCoordinates, range));

		bool	cancel = false;
		// Every path through this loop ends in a break, so it runs at most once.
		while (!cancel)
		{
		while (getRange == false)
		{
			// Repainting every frame wipes the previous frame's red hover before the current hover
			// is marked.
			foreach (Tile t in lt)
			{
				if (t != tile)
					t.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 0.5f, 0.5f);
			}
			Tile	choosen = null;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits;
			hits = Physics.RaycastAll(ray);
			for (int i = 0; i < hits.Length; i++)
			{
				// The first tile hit that lies in range becomes choosen. A tile out of range
				// leaves it null, so clicking there cancels.
				if (hits[i].collider.tag == "tile" && hits[i].collider.gameObject.GetComponent<Tile>() != tile)
				{
					if (lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
					{
						hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.red;
						choosen = hits[i].collider.gameObject.GetComponent<Tile>();
						break;
					}
					else
						choosen = null;
				}
			}
			if (Input.GetMouseButtonDown(0))
			{
				if (choosen != null)
				{
					getRange = true;
					foreach (Tile t in lt)
					{
						t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
					}
					// Clicking an empty tile in range still uses up the attack: canAttack becomes
					// false and no minigame runs.
					GameObject targetHit = Game.CheckIfUnitOnTile(choosen);
					if (targetHit != null)
					{
						yield return StartCoroutine(GetPoints(targetHit));
					}
					yield return null;
					// Checked only after GetPoints has finished, so the extra move always follows
					// the resolved hit.
					if (moveLeft > 0)
					{
						yield return StartCoroutine(MoveAfterHit());
					}
					canAttack = false;
				}
				else
				{
					foreach (Tile t in lt)
					{
						t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
					}
					cancel = true;
					// Only a cancel adds an action point to Game; a completed attack does not.
					FindObjectOfType<Game>().actionPoints ++;
					break;
				}
			}
			yield return null;
		}
		if (cancel)
			break;
		yield return null;
		break;
		}
		yield return null;
	}

	IEnumerator GetPoints(GameObject target)
	{
		// The circles and the bar are created fresh for each attack and destroyed at the end.
		GameObject c1 = new GameObject();
		GameObject c2 = new GameObject();
		GameObject c3 = new GameObject();
		GameObject c4 = new GameObject();
		GameObject	c5 = new GameObject();
		GUITexture t1 = c1.AddComponent<GUITexture> ();
		GUITexture t2 = c2.AddComponent<GUITexture> ();
		GUITexture t3 = c3.AddComponent<GUITexture> ();
		GUITexture t4 = c4.AddComponent<GUITexture> ();
		GUITexture t5 = c5.AddComponent<GUITexture> ();
		t1.texture = ttFull;
		t2.texture = ttFull;
		t3.texture = ttFull;
		t4.texture = ttFull;
		t5.texture = ttFull;

		List<Texture2D> n = new List<Texture2D> ();
		n.Add (tt1);
		n.Add (tt2);
		n.Add (tt3);
		n.Add (tt4);
		n.Add (tt5);

		c1.transform.localScale = new Vector3 (0.1f * GlobalInformation.ratio, 0.1F, 1.0f);
		c2.transform.localScale = new Vector3 (0.1f * GlobalInformation.ratio, 0.1F, 1.0f);
		c3.transform.localScale = new Vector3 (0.1f * GlobalInformation.ratio, 0.1F, 1.0f);
		c4.transform.localScale = new Vector3 (0.1f * GlobalInformation.ratio, 0.1F, 1.0f);
		c5.transform.localScale = new Vector3 (0.1f * GlobalInformation.ratio, 0.1F, 1.0f);

		// GUITexture places objects by screen fractions, so these points lie between 0 and 1
		// across the screen.
		Vector3 pos1 = new Vector3 (0.5f, 0.8f, 0.0f);
		Vector3 pos2 = new Vector3 (0.2f, 0.6f, 0.0f);
		Vector3 pos3 = new Vector3 (0.8f, 0.6f, 0.0f);
		Vector3 pos4 = new Vector3 (0.3f, 0.35f, 0.0f);
		Vector3 pos5 = new Vector3 (0.7f, 0.35f, 0.0f);
		List<Vector3> v = new List<Vector3> ();
		v.Add (pos1);
		v.Add (pos2);
		v.Add (pos3);
		v.Add (pos4);
		v.Add (pos5);



		List<Vector3> pos = new List<Vector3> ();
		// This draws without replacement, so pos is a random ordering of the five points. For
		// example, picking index 3 first gives pos[0] = (0.3, 0.35) and leaves four in v.
		for (int i = 0; i < 5; i++)
		{
			int index = Random.Range (0, v.Count);
			pos.Add (v [index]);
			v.RemoveAt (index);
		}



		c1.transform.position = pos [0];
		c2.transform.position = pos [1];
		c3.transform.position = pos [2];
		c4.transform.position = pos [3];
		c5.transform.position = pos [4];

		bool	attackOver = false;
		// Taps count within 1.2 times this radius of a circle's centre.
		float size = t1.texture.height * 0.1f / GlobalInformation.sh;
		// j is the index of the next circle to tap and, at the end, the number of circles hit;
		// attackD counts misses.
		int j = 0;
		float t = 0;
		float limit = timer;
		int	attackD = 0;

		// Only the first circle shows its mark at the start. Each hit reveals the next circle's
		// mark.
		t1.texture = n [j];
		GameObject bar = new GameObject ();
		GUITexture tbar = bar.AddComponent<GUITexture> ();
		tbar.texture = ttbar;
		bar.transform.localScale = new Vector3 (1.0f, 0.1f, 0.0f);
		bar.transform.position = new Vector3 (0.5f, 0.2f, 0.0f);
		Vector3 bpos = bar.transform.position;

		// The tips and the doubled time limit show only until tuto is set, and tuto is set only
		// after MoveAfterHit. The doubling changes only this attack's limit.
		if (!tuto)
		{
			UI_Tools.Write (gameObject, "5 circles will appear, you have to tap them following the order, to complete the attack.", new Vector3 (GlobalInformation.sw / 2, GlobalInformation.sh / 2, 0), 9f);
			yield return new WaitForSeconds (10.0f);
			UI_Tools.Write (gameObject, "For this time, I'll give you a little time bonus!", new Vector3 (GlobalInformation.sw / 2, GlobalInformation.sh / 2, 0), 6f);
			yield return new WaitForSeconds (6.0f);
			limit = timer * 2;
		}

		while (attackOver == false)
		{
			// t starts counting only after the tutorial waits, so the tips do not use up the time
			// limit.
			t += Time.deltaTime;
			// The bar starts at x 0.5 and slides right at 1/limit per second, so it moves one
			// screen width over the time limit.
			bpos.x += Time.deltaTime * (1 / limit);
			bar.transform.position = bpos;
			// Taps are accepted for 10% past the limit; with limit 3 the window is 3.3 seconds.
			if (t < limit + limit * 0.1f)
			{
				// A miss before the first circle is hit is ignored; attackD counts misses only
				// from j 1 on.
				if (j == 0)
				{
					if (Input.GetMouseButtonDown (0) && Vector3.Distance (GlobalInformation.mousePosition, c1.transform.position) < size + size*0.2f)
					{
						t1.enabled = false;
						Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
						PartList.Instance.CreatePart ("good", Camera.main.ScreenToWorldPoint(pPos));
						j++;
						t2.texture = n [j];
					}
				}
				else if (j == 1)
				{
					if (Input.GetMouseButtonDown (0))
					{
						if (Vector3.Distance (GlobalInformation.mousePosition, c2.transform.position) < size + size*0.2f)
						{
							t2.enabled = false;
							Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart ("good", Camera.main.ScreenToWorldPoint(pPos));
							j++;
							t3.texture = n [j];
						}
						else
						{
							Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart ("bad", Camera.main.ScreenToWorldPoint(pPos));
							attackD ++;
						}
					}
				}
				else if (j == 2)
				{
					if (Input.GetMouseButtonDown (0))
					{
						if (Vector3.Distance (GlobalInformation.mousePosition, c3.transform.position) < size + size*0.2f)
						{
							t3.enabled = false;
							Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart ("good", Camera.main.ScreenToWorldPoint(pPos));
							j++;
							t4.texture = n [j];
						}
						else
						{
							Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart ("bad", Camera.main.ScreenToWorldPoint(pPos));
							attackD ++;
						}
					}
				}
				else if (j == 3)
				{
					if (Input.GetMouseButtonDown (0))
					{
						if (Vector3.Distance (GlobalInformation.mousePosition, c4.transform.position) < size + size*0.2f)
						{
							t4.enabled = false;
							Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart ("good", Camera.main.ScreenToWorldPoint(pPos));
							j++;
							t5.texture = n [j];
						}
						else
						{
							Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart ("bad", Camera.main.ScreenToWorldPoint(pPos));
							attackD ++;
						}
					}
				}
				else if (j == 4)
				{
					if (Input.GetMouseButtonDown (0))
					{
						if (Vector3.Distance (GlobalInformation.mousePosition, c5.transform.position) < size + size*0.2f)
						{
							t5.enabled = false;
							Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart ("good", Camera.main.ScreenToWorldPoint(pPos));
							j++;
							// The fifth hit ends the loop at once, without waiting for the time to
							// run out.
							attackOver = true;
						}
						else
						{
							Vector3 pPos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart ("bad", Camera.main.ScreenToWorldPoint(pPos));
							attackD ++;
						}
					}
				}
			}
			else
			{
				// On timeout j keeps the number of circles hit so far, which feeds the damage
				// below.
				attackOver = true;
			}
			yield return null;
		}
		// j reaches 5 only when all circles were hit in order.
		if (j == 5)
		{
			yield return new WaitForSeconds (1.0f);
			Vector3 pPos = new Vector3 (GlobalInformation.sw / 2, GlobalInformation.sh / 2, 3.0f);
			PartList.Instance.CreatePart ("perfect", Camera.main.ScreenToWorldPoint(pPos));
		}
		// Damage is hits minus misses. Five hits and one miss give 4; two hits and three misses
		// give -1, which is passed to TakeDamage unchanged.
		int a = j - attackD;
		// Unity's null test also catches a target destroyed during the frames the minigame ran.
		if (target != null && target.GetComponent<Unit>() != null)
			target.GetComponent<Unit>().TakeDamage(a);
			

		Destroy (c1);
		Destroy (c2);
		Destroy (c3);
		Destroy (c4);
		Destroy (c5);
		Destroy (bar);
		yield return null;
	}



	/// <summary>
	/// Moves once within moveLeft tiles and offers no cancel: the player has to pick a tile before
	/// the coroutine ends, unless no free tile is in reach.
	/// </summary>
	IEnumerator	MoveAfterHit()
	{
		if (!tuto)
		{
			UI_Tools.Write (gameObject, "Great! This unit is special, after an attack, he can move again using the movement he didn't use from his previous deplacement.", new Vector3 (GlobalInformation.sw / 2, GlobalInformation.sh / 2, 0), 8f);
			yield return new WaitForSeconds (8.0f);
			tuto = true;
		}

		bool	getRange = false;
		// Reachable tiles within the leftover range, from the unit's current tile.
		List<Tile>	lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, moveLeft);
		// lt always holds the unit's own tile first.
		if (lt.Count == 1)
			yield break;

		Tile	moveSelected = null;
		// Unlike Move, a click on no valid tile does nothing here, so the loop waits until a tile
		// is chosen.
		while (!getRange)
		{
			foreach (Tile t in lt)
			{
				if (t != tile)
				t.gameObject.GetComponent<MeshRenderer>().material.color = Color.cyan;
			}
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits;
			hits = Physics.RaycastAll(ray);
			moveSelected = null;
			for (int i = 0; i < hits.Length; i++)
			{
				if (hits[i].collider.tag == "tile" && hits[i].collider.gameObject.GetComponent<Tile>() != tile && lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
				{
					moveSelected = hits[i].collider.gameObject.GetComponent<Tile>();
					hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
					break;
				}
				else
					moveSelected = null;
			}
			if (Input.GetMouseButtonDown(0) && moveSelected != null)
			{
				getRange = true;
				foreach (Tile t in lt)
				{
					t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
				}
			}
			yield return null;
		}
		bool	makeMove = false;
		Vector3 lookAt = new Vector3 (moveSelected.transform.position.x, transform.position.y, moveSelected.transform.position.z);
		transform.LookAt (lookAt);
		Vector3 lFrom = new Vector3 (transform.position.x, transform.position.y, transform.position.z);
				float tl = 0;

		// Zeroed before moving, so the leftover range is spent only once.
		moveLeft = 0;
		while (makeMove == false)
		{
			// tl grows by moveSpeed/distance per second, so the trip takes distance/moveSpeed
			// seconds; distance 3 at speed 6 takes 0.5 s.
			tl += Time.deltaTime * (moveSpeed / Vector3.Distance (lFrom, lookAt));
			if (tl < 1)
			{
				transform.position = Vector3.Lerp (lFrom, lookAt, tl);
			}
			else
			{
				// Clamping to 1 lands the unit exactly on the target.
				tl = 1;
				transform.position = Vector3.Lerp (lFrom, lookAt, tl);
				// Occupancy moves to the new tile only on arrival. canMove is left unchanged here.
				tile.tile = Tile.onTile.none;
				tile = moveSelected;
				tile.tile = Tile.onTile.unit;
				makeMove = true;
			}
			yield return null;
		}
		yield return null;
	}

	IEnumerator Move()
	{
		bool	getRange = false;
		List<Tile>	lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);

		Tile	moveSelected = null;
		bool	cancel = false;
		// Every path through this loop ends in a break, so it runs at most once.
		while (!cancel)
		{
		while (!getRange)
		{
			foreach (Tile t in lt)
			{
				if (t != tile)
				t.gameObject.GetComponent<MeshRenderer>().material.color = Color.cyan;
			}
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits;
			hits = Physics.RaycastAll(ray);
			moveSelected = null;
			for (int i = 0; i < hits.Length; i++)
			{
				if (hits[i].collider.tag == "tile" && hits[i].collider.gameObject.GetComponent<Tile>() != tile && lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
				{
					moveSelected = hits[i].collider.gameObject.GetComponent<Tile>();
					hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
					break;
				}
				else
					moveSelected = null;
			}
			if (Input.GetMouseButtonDown(0))
			{
				if (moveSelected != null)
				{
					getRange = true;
					foreach (Tile t in lt)
					{
						t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
					}
				}
				else
				{
					foreach (Tile t in lt)
					{
						t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
					}
					cancel = true;
					// A click outside the highlighted tiles cancels and adds an action point to
					// Game.
					FindObjectOfType<Game>().actionPoints ++;
					break;
				}
			}
			yield return null;
		}
		if (cancel)
			break;
		//Set LookAt Direction
		bool			makeMove = false;
		Vector3 lookAt = new Vector3 (moveSelected.transform.position.x, transform.position.y, moveSelected.transform.position.z);
		transform.LookAt (lookAt);
		Vector3 lFrom = new Vector3 (transform.position.x, transform.position.y, transform.position.z);
		float tl = 0;
		// Computed while tile is still the origin, because after the swap below the distance would
		// be 0. Movement 3 and distance 2 leave 1.
		moveLeft = movement - HexagonalGrid.GetDistance (tile, moveSelected);
		// The clamp keeps moveLeft from going negative if the distance exceeds movement.
		if (moveLeft < 0)
			moveLeft = 0;
		while (makeMove == false)
		{
			tl += Time.deltaTime * (moveSpeed / Vector3.Distance (lFrom, lookAt));
			if (tl < 1)
			{
				transform.position = Vector3.Lerp (lFrom, lookAt, tl);
			}
			else
			{
				tl = 1;
				transform.position = Vector3.Lerp (lFrom, lookAt, tl);
				tile.tile = Tile.onTile.none;
				tile = moveSelected;
				tile.tile = Tile.onTile.unit;
				// canMove clears only once the unit arrives. A cancelled Move leaves it true.
				canMove = false;
				makeMove = true;
			}
			yield return null;
		}
		yield return null;
		break;
		}
		yield return null;
	}
}
