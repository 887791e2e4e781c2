/*
 * Drives the Assassin's player-controlled actions on the hex grid. Move and Attack are coroutines
 * that highlight tiles, find the hovered tile by raycast each frame and act on a left click, while
 * a click off any valid tile cancels and gives one action point back to Game. Move stores the
 * movement it did not use in moveLeft, and a later Attack passes that to MoveAfterHit once the hit
 * is resolved. A hit on an occupied tile runs GetPoints, a timed click game whose score becomes
 * the damage. ResetActions sets both action flags back to true and clears moveLeft.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class Assassin : Unit {
	
	/// <summary>
	/// Marker faces for GetPoints: tt1 to tt5 appear on the marker to click next, in that order,
	/// ttFull is the face of markers not yet live, and ttbar is the timing bar.
	/// </summary>
	public Texture2D tt1;
	public Texture2D tt2;
	public Texture2D tt3;
	public Texture2D tt4;
	public Texture2D tt5;
	public Texture2D ttFull;
	public Texture2D ttbar;
	
	/// <summary>
	/// Movement left over after Move, computed as movement minus the distance moved and kept at
	/// zero or above; Attack hands it to MoveAfterHit, and MoveAfterHit and ResetActions set it
	/// back to zero.
	/// </summary>
	public int moveLeft = 0;
	/// <summary>
	/// Seconds the GetPoints click game lasts before its grace period: the bar crosses one screen
	/// width in this time, and clicks still count until timer * 1.1.
	/// </summary>
	public float timer = 0.0f;
	
	public void ResetActions()
	{
		canMove = true;
		canAttack = true;
		moveLeft = 0;
	}
	
	/// <summary>
	/// Faces the target without tilting, because the look point keeps the unit's own height, then
	/// deals damage at once with no click game.
	/// </summary>
	IEnumerator AttackTo(GameObject o)
	{
		Vector3 lookAt = new Vector3(o.transform.position.x, transform.position.y, o.transform.position.z);
		transform.LookAt(lookAt);
		
		// Random.Range with ints excludes the upper bound, so for damage 4 randDamage is 0 to 3
		// and the damage dealt is 4 down to 1.
		int randDamage = Random.Range(0, damage);
		int d = damage - randDamage;
		o.GetComponent<Unit>().TakeDamage(d);
		
		yield return null;
	}
	
	IEnumerator Attack()
	{
		//Get attack range
		bool getRange = false;
		// The range is computed once, so the highlighted area stays fixed while this coroutine
		// waits for input.
		List<Tile> lt = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(tile.cubeCoordinates, range));
		
		bool cancel = false;
		
		while(!cancel)
		{		
			while(!getRange)
			{
				//Color the attack range
				foreach(Tile t in lt)
				{
					if(t != tile)
					{
						// Repainting every tile in range each frame also clears last frame's red
						// hover mark from a tile the cursor has left.
						t.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1.0f, 0.5f, 0.5f, 1.0f);
					}
						
				}
				
				Tile choosen = null;
				
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit[] hits = Physics.RaycastAll(ray);
				
				// Takes the first hit that is a range tile other than the unit's own; any hit that
				// doesn't qualify resets choosen, so only the break keeps a selection.
				for(int i=0; i<hits.Length;i++)
				{
					if(hits[i].collider.tag == "tile")
					{
						if(hits[i].collider.gameObject.GetComponent<Tile>() != tile)
						{
							if(lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
							{
								hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.red;
								choosen = hits[i].collider.gameObject.GetComponent<Tile>();
								break;
							}
						}
					}
					choosen = null;
				}
				
				if(Input.GetMouseButtonDown(0))
				{	
					if(choosen != null)
					{
						getRange = true;
					
						foreach(Tile t in lt)
						{
							t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
						}
					
						// A click on an empty tile in range still ends the attack and sets
						// canAttack false, with no damage and no refund.
						GameObject targetHit = Game.CheckIfUnitOnTile(choosen);
						if(targetHit != null)
						{
							yield return StartCoroutine(GetPoints(targetHit));
						}
						
						yield return null;
						// Movement left over from a Move earlier in the turn lets the unit
						// reposition after striking; moveLeft is 0 if it has not moved or used all
						// its movement.
						if(moveLeft > 0)
						{
							yield return StartCoroutine(MoveAfterHit());
						}
					
						canAttack = false;
					}
					else
					{
						foreach(Tile t in lt)
						{
							t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
						}
						
						// A click on no valid tile cancels: the colours are restored, the action
						// point goes back to Game and canAttack stays true.
						FindObjectOfType<Game>().actionPoints += 1;
						
						cancel = true;
						
						break;
					}
				}
				yield return null;
			}
			
			// The outer loop never repeats: the confirm path and the cancel path both leave it
			// here.
			break;
		}
		yield return null;
	}
	
	/// <summary>
	/// Runs the timed click game against target. Five markers at shuffled screen spots must be
	/// clicked in numbered order before time runs out; each hit spawns a "good" effect and each
	/// counted miss a "bad" one.
	/// </summary>
	IEnumerator GetPoints(GameObject target)
	{

		GameObject c1 = new GameObject();
		GUITexture t1 = c1.AddComponent<GUITexture>();
		GameObject c2 = new GameObject();
		GUITexture t2 = c2.AddComponent<GUITexture>();
		GameObject c3 = new GameObject();
		GUITexture t3 = c3.AddComponent<GUITexture>();
		GameObject c4 = new GameObject();
		GUITexture t4 = c4.AddComponent<GUITexture>();
		GameObject c5 = new GameObject();
		GUITexture t5 = c5.AddComponent<GUITexture>();
		
		t1.texture = ttFull;
		t2.texture = ttFull;
		t3.texture = ttFull;
		t4.texture = ttFull;
		t5.texture = ttFull;
		
		List<Texture2D> n = new List<Texture2D>();
		n.Add(tt1);
		n.Add(tt2);
		n.Add(tt3);
		n.Add(tt4);
		n.Add(tt5);
		
		// GUITexture objects are placed and scaled in screen fractions, so each marker's x scale
		// is multiplied by GlobalInformation.ratio while its height stays 0.1.
		c1.transform.localScale = new Vector3((0.1f * GlobalInformation.ratio), 0.1f, 1.0f);
		c2.transform.localScale = new Vector3((0.1f * GlobalInformation.ratio), 0.1f, 1.0f);
		c3.transform.localScale = new Vector3((0.1f * GlobalInformation.ratio), 0.1f, 1.0f);
		c4.transform.localScale = new Vector3((0.1f * GlobalInformation.ratio), 0.1f, 1.0f);
		c5.transform.localScale = new Vector3((0.1f * GlobalInformation.ratio), 0.1f, 1.0f);
		
		Vector3 pos1 = new Vector3(0.5f, 0.8f, 0.0f);
		Vector3 pos2 = new Vector3(0.2f, 0.6f, 0.0f);
		Vector3 pos3 = new Vector3(0.8f, 0.6f, 0.0f);
		Vector3 pos4 = new Vector3(0.3f, 0.35f, 0.0f);
		Vector3 pos5 = new Vector3(0.7f, 0.35f, 0.0f);
		
		List<Vector3> v = new List<Vector3>();
		v.Add(pos1);
		v.Add(pos2);
		v.Add(pos3);
		v.Add(pos4);
		v.Add(pos5);
		
		List<Vector3> pos = new List<Vector3>();
		
		// Draws without replacement, so the five markers take the five positions in random order.
		for(int i=0;i<5;i++)
		{
			int index = Random.Range(0, v.Count);
			pos.Add(v[index]);
			v.RemoveAt(index);
		}
		
		c1.transform.position = pos[0];
		c2.transform.position = pos[1];
		c3.transform.position = pos[2];
		c4.transform.position = pos[3];
		c5.transform.position = pos[4];
		
		bool attackOver = false;
		
		// Marker height as a fraction of screen height; a click counts as a hit when it lands
		// within 1.2 times this distance of the live marker's centre.
		float size = t1.texture.height * 0.1f / GlobalInformation.sh;
		
		// j counts markers hit in order and selects which one is live, t is elapsed time, and
		// attackD counts misses.
		int j=0;
		float t=0;
		int attackD=0;
		// Only the live marker shows its numbered face; each hit hides it and swaps the next
		// marker's face from ttFull to its number.
		t1.texture = n[j];
		
		GameObject bar = new GameObject();
		GUITexture tbar = bar.AddComponent<GUITexture>();
		tbar.texture = ttbar;
		bar.transform.localScale = new Vector3(1.0f, 0.1f, 0.0f);
		bar.transform.position = new Vector3(0.5f, 0.2f, 0.0f);
		Vector3 bpos = bar.transform.position;
		
		while(!attackOver)
		{
			t += Time.deltaTime;
			
			// The bar starts at the screen centre and drifts right: with timer 2 it moves 0.5
			// screen widths per second.
			bpos.x += (1.0f / timer) * Time.deltaTime;
			bar.transform.position = bpos;
			
			// Clicks are accepted until 110% of timer, so with timer 2 the game ends after 2.2
			// seconds even if markers remain.
			if(t < timer + (timer * 0.1f))
			{
				if(j == 0)
				{
					// On the first marker a click that misses is ignored; misses add to attackD
					// only from the second marker on.
					if(Input.GetMouseButtonDown(0) && Vector3.Distance(GlobalInformation.mousePosition, c1.transform.position) < size + (size * 0.2f))
					{
						t1.enabled = false;
						
						// Effects spawn at the click point, converted to a world point 3 units in
						// front of the camera.
						Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
						PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));
						++j;
						t2.texture = n[j];
					}
				}
				else if(j == 1)
				{
					if(Input.GetMouseButtonDown(0))
					{
						if(Vector3.Distance(GlobalInformation.mousePosition, c2.transform.position) < size + (size * 0.2f))
						{
							t2.enabled = false;
							
							Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));
							
							++j;
							t3.texture = n[j];
						}
						else
						{
							Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
							++attackD;
						}
					}
				}
				else if(j == 2)
				{
					if(Input.GetMouseButtonDown(0))
					{
						if(Vector3.Distance(GlobalInformation.mousePosition, c3.transform.position) < size + (size * 0.2f))
						{
							t3.enabled = false;
							
							Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));
							
							++j;
							t4.texture = n[j];
						}
						else
						{
							Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
							++attackD;
						}
					}
				}
				else if(j == 3)
				{
					if(Input.GetMouseButtonDown(0))
					{
						if(Vector3.Distance(GlobalInformation.mousePosition, c4.transform.position) < size + (size * 0.2f))
						{
							t4.enabled = false;
							
							Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));
							
							++j;
							t5.texture = n[j];
						}
						else
						{
							Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
							++attackD;
						}
					}
				}
				else if(j == 4)
				{
					if(Input.GetMouseButtonDown(0))
					{
						if(Vector3.Distance(GlobalInformation.mousePosition, c5.transform.position) < size + (size * 0.2f))
						{
							t5.enabled = false;
							
							Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));
							
							++j;
							attackOver = true;
						}
						else
						{
							Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3.0f);
							PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
							++attackD;
						}
					}
				}
			}
			else
			{
				attackOver = true;
			}
			yield return null;
		}
		
		//If perfect
		if(j == 5)
		{
			// Only when all five markers are hit: after a one-second pause a "perfect" effect
			// spawns at the screen centre.
			yield return new WaitForSeconds(1.0f);
			Vector3 pPos = new Vector3(GlobalInformation.sw/2.0f, GlobalInformation.sh/2.0f, 3.0f);
			PartList.Instance.CreatePart("perfect", Camera.main.ScreenToWorldPoint(pPos));
		}
		
		// Damage is hits minus misses. All five hit with two misses gives 5 - 2 = 3, and time
		// running out after two hits with no misses gives 2.
		int a = j - attackD;
		
		// The target is checked again, since it may no longer exist or carry a Unit once the click
		// game has ended.
		if(target != null && target.GetComponent<Unit>() != null)
		{
			target.GetComponent<Unit>().TakeDamage(a);
		}
		
		// The markers and the bar are destroyed here, and each click game builds new ones.
		Destroy(c1);
		Destroy(c2);
		Destroy(c3);
		Destroy(c4);
		Destroy(c5);
		Destroy(bar);
		
		yield return null;
	}
	
	/// <summary>
	/// Lets the unit spend leftover movement after attacking. It cannot be cancelled: only a click
	/// on a valid tile ends the choice, and with no free tile in reach it ends at once.
	/// </summary>
	IEnumerator MoveAfterHit()
	{
		bool getRange = false;
		// Reach is moveLeft rather than movement, so only the steps Move left unused are offered.
		List<Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, moveLeft);
		// lt always holds the unit's own tile first.
		if(lt.Count == 1)
		{
			yield break;
		}
		Tile moveSelected = null;
		
		while(!getRange)
		{
			foreach(Tile t in lt)
			{
				if(t != tile)
				{
					t.gameObject.GetComponent<MeshRenderer>().material.color = Color.cyan;
				}
			}
			
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);
			moveSelected = null;
				
			for(int i=0; i<hits.Length;i++)
			{
				if(hits[i].collider.tag == "tile")
				{
					if(hits[i].collider.gameObject.GetComponent<Tile>() != tile)
					{
						if(lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
						{
							moveSelected = hits[i].collider.gameObject.GetComponent<Tile>();
							hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
							break;
						}
					}
				}
				moveSelected = null;
			}
							
			if(Input.GetMouseButtonDown(0) && moveSelected != null)
			{
				getRange = true;
					
				foreach(Tile t in lt)
				{
					t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
				}
			}
			
			yield return null;
		}

		bool makeMove = false;
		
		Vector3 lookAt = new Vector3(moveSelected.transform.position.x, transform.position.y, moveSelected.transform.position.z);
		transform.LookAt(lookAt);
			
		Vector3 lFrom = new Vector3(transform.position.x, transform.position.y, transform.position.z);
		float t1=0;
		// Cleared before the move, so a later Attack in the same turn finds no movement left to
		// offer.
		moveLeft = 0;
		
		while(!makeMove)
		{
			// Progress grows each second by moveSpeed divided by the path length, so the unit
			// travels at moveSpeed units per second: 3 units at moveSpeed 6 take 0.5 s.
			t1 += Time.deltaTime * (moveSpeed/Vector3.Distance(lFrom, lookAt));
			
			//Smooth out the transition 0 - 1
			if(t1 < 1)
			{
				transform.position = Vector3.Lerp(lFrom, lookAt, t1);
			}
			//When the transition is greater then 1, set the player in position to the destination tile
			else
			{
				t1 = 1;
				transform.position = Vector3.Lerp(lFrom, lookAt, t1);
				// Tile occupancy changes only on arrival, with the old tile marked empty and the
				// new one holding the unit; unlike Move, canMove is left as it is.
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
		bool getRange = false;
		// Tiles reachable within movement with obstacles taken into account; the unit's own tile
		// is skipped when painting and picking.
		List<Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);
		Tile moveSelected = null;
		
		bool cancel = false;
		
		while(!cancel)
		{
			while(!getRange)
			{
				// Colors tiles that will be target
				foreach(Tile t in lt)
				{
					if(t != tile)
					{
						t.gameObject.GetComponent<MeshRenderer>().material.color = Color.cyan;
					}
				}
				
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit[] hits = Physics.RaycastAll(ray);
				moveSelected = null;
					
				for(int i=0; i<hits.Length;i++)
				{
					if(hits[i].collider.tag == "tile")
					{
						if(hits[i].collider.gameObject.GetComponent<Tile>() != tile)
						{
							if(lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
							{
								moveSelected = hits[i].collider.gameObject.GetComponent<Tile>();
								hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
								break;
							}
						}
					}
					moveSelected = null;
				}
								
				if(Input.GetMouseButtonDown(0))
				{
					if(moveSelected != null)
					{
						getRange = true;
						
						foreach(Tile t in lt)
						{
							t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
						}
					}
					else
					{
						// A click with no valid tile under the cursor cancels: the colours are
						// restored, the action point goes back to Game and canMove stays true.
						foreach(Tile t in lt)
						{
							t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
						}
						cancel = true;
						FindObjectOfType<Game>().actionPoints += 1;
						break;
					}
				}
				
				yield return null;
			}
			
			if(cancel)
			{
				break;
			}
			
			bool makeMove = false;
			
			Vector3 lookAt = new Vector3(moveSelected.transform.position.x, transform.position.y, moveSelected.transform.position.z);
			transform.LookAt(lookAt);
			
			Vector3 lFrom = new Vector3(transform.position.x, transform.position.y, transform.position.z);
			float t1=0;
			// Measured before tile is updated, so this is the distance just travelled: movement 4
			// and a target 3 away leave moveLeft 1 for a later Attack.
			moveLeft = movement - HexagonalGrid.GetDistance(tile, moveSelected);
			if(moveLeft < 0)
			{
				moveLeft = 0;
			}
			
			while(!makeMove)
			{
				t1 += Time.deltaTime * (moveSpeed/Vector3.Distance(lFrom, lookAt));
				
				//Smooth out the transition 0 - 1
				if(t1 < 1)
				{
					transform.position = Vector3.Lerp(lFrom, lookAt, t1);
				}
				//When the transition is greater then 1, set the player in position to the destination tile and say can't move
				else
				{
					t1 = 1;
					transform.position = Vector3.Lerp(lFrom, lookAt, t1);
					tile.tile = Tile.onTile.none;
					tile = moveSelected;
					tile.tile = Tile.onTile.unit;
					// Only a completed move sets canMove false; a cancelled one leaves it true.
					canMove = false;
					makeMove = true;
				}
				
				yield return null;
			}
			
			
			
			yield return null;
			// The outer loop never repeats: a cancel leaves it by the break above, and a finished
			// move leaves it here.
			break;
		}

		yield return null;
	}
}
