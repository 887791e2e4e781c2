using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class AI_Enemy : MonoBehaviour
{	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	/// <summary>
	/// Runs the computer side's turn as a coroutine. Each pass picks one remaining enemy at random,
	/// tries attack, then move+attack, then a move toward the nearest player, and removes it once
	/// it has acted. The loop ends when action points reach 0 or no enemy or no player unit is left.
	/// </summary>
	public IEnumerator GetSolutions()
	{
		List<GameObject> enemies = new List<GameObject>();
		List<ActionAI> actions = new List<ActionAI>();
		
		int actionPoints = 5;
		
		//Get enemy list
		foreach(GameObject u in Game.allUnits)
		{
			if(u.GetComponent<Unit>().team == Unit.Team.enemy)
			{
				enemies.Add(u);
				// One ActionAI per enemy, kept at the same index so enemies[i] and actions[i]
				// always describe the same unit; every RemoveAt must drop from both lists
				// together.
				actions.Add(new ActionAI());
			}
		}
		
		while(actionPoints > 0)
		{
			// Pushes the remaining points to Game each pass, and once more after the loop, so its
			// count follows the AI's spending.
			GetComponent<Game>().actionPoints = actionPoints;
			if(enemies.Count == 0)
			{
				break;
			}
			
			//Select a random enemy
			int i = Random.Range(0, enemies.Count);
			GameObject e = enemies[i];
			
			e.GetComponent<Unit>().ColorRange();
			yield return new WaitForSeconds(2.0f);
			e.GetComponent<Unit>().UncolorRange();
			
			//Find all player units
			List<GameObject> player = new List<GameObject>();
			foreach(GameObject u in Game.allUnits)
			{
				if(u.GetComponent<Unit>().team == Unit.Team.player)
				{
					player.Add(u);
				}
			}
			if(player.Count == 0)
			{
				break;
			}
			
			//Check if enemy can attack or move/attack or move
			
			//If can attack (no move)
			List<Tile> rangeEA = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(e.GetComponent<Unit>().tile.cubeCoordinates, e.GetComponent<Unit>().range));
			
			//Object init
			ActionAI a = new ActionAI();
			actions.Add(a);
			
			foreach(GameObject p in player)
			{
				if(rangeEA.Contains(p.GetComponent<Unit>().tile))
				{
					// Only the first player unit found in plain attack range is targeted; the
					// break stops the scan there.
					actions[i].action1 = "AttackTo";
					actions[i].a1 = p;
					break;
				}
			}
			
			if(actions[i].action1 != string.Empty)
			{
				Debug.Log("player in range_"+i);
				yield return StartCoroutine(enemies[i].GetComponent<Unit>().StartAIC(actions[i].action1, actions[i].a1));
				
				// A plain attack costs no action point here; the unit is just removed from the
				// pool.
				enemies.RemoveAt(i);
				actions.RemoveAt(i);
					
				yield return null;
			}
			else
			{
				//If can't attack (no move) check move/attack
				
				List<Tile> rangeE = e.GetComponent<Unit>().GetRangeAction();
				
				foreach(GameObject p in player)
				{
					if(rangeE.Contains(p.GetComponent<Unit>().tile))
					{
						actions[i].action1 = "MoveTo";
						actions[i].action2 = "AttackTo";
						
						List<Tile> moveRange = HexagonalGrid.CheckObstacles(e.GetComponent<Unit>().tile.cubeCoordinates, e.GetComponent<Unit>().movement);
						
						List<Tile> victimeAttackRange = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(p.GetComponent<Unit>().tile.cubeCoordinates, e.GetComponent<Unit>().range));
						
						foreach(Tile t in moveRange)
						{
							if(victimeAttackRange.Contains(t))
							{
								// Keeps the last tile in moveRange that lies within attack range
								// of the victim, so when several qualify the later one in list
								// order wins.
								actions[i].a1 = t.gameObject;
							}	
						}
						
						actions[i].a2 = p;
						
						break;
					}
				}
				
				if(actions[i].action1 != string.Empty)
				{
					Debug.Log("player in move/range_"+i);
					yield return StartCoroutine(enemies[i].GetComponent<Unit>().StartAIC(actions[i].action1, actions[i].a1));
					// Move and attack each cost one point; the attack is skipped if the move spent
					// the last point.
					actionPoints--;
					
					if(actionPoints> 0 && actions[i].action2 != string.Empty)
					{
						yield return StartCoroutine(enemies[i].GetComponent<Unit>().StartAIC(actions[i].action2, actions[i].a2));
						actionPoints--;
					}
					
					enemies.RemoveAt(i);
					actions.RemoveAt(i);
						
					yield return null;
				}
				else
				{
					//If player NOT in range (no move/attack)
					//Look for nearest player
					
					int nearestP = 0;
					// 100 acts as "none found": a player at distance 0 or 100 or more is never
					// chosen, and if nearNb stays 100 the enemy does nothing and stays in the
					// list.
					int nearNb = 100;
					
					Tile et = e.GetComponent<Unit>().tile;
					for(int j = 0; j < player.Count; j++)
					{
						Tile pt = player[j].GetComponent<Unit>().tile;
						int d = HexagonalGrid.GetDistance(et, pt);
						if(d != 0 && d < nearNb)
						{
							nearNb = d;
							nearestP = j;
						}
					}
					
					//Look for nearest tile (to nearest player) who can move (not on an obstacle)
					
					List<Tile> r = HexagonalGrid.GetRingObstacles(et.cubeCoordinates, e.GetComponent<Unit>().movement);
					
					Tile nearestPT = player[nearestP].GetComponent<Unit>().tile;
					int nearestT = 0;
					int nearTNb = 100;
					
					for(int k = 0; k < r.Count; k++)
					{
						int d = HexagonalGrid.GetDistance(r[k], nearestPT);
						if(d != 0 && d < nearTNb)
						{
							nearTNb = d;
							nearestT = k;
						}
					}
					
					GameObject nearestTile = null;
					// An empty ring (every tile at that distance blocked) leaves no tile, and the
					// enemy is then dropped from the pool without moving.
					if(r.Count > 0)
					{
						nearestTile = r[nearestT].gameObject;
					}
					
					//If there is a player (not only obstacles on the map) 
					if(nearNb != 100 && nearestTile != null)
					{
						//Move to this tile
						
						actions[i].action1 = "MoveTo";
						actions[i].a1 = nearestTile;
						
						Debug.Log("player in move_"+i);
						yield return StartCoroutine(enemies[i].GetComponent<Unit>().StartAIC(actions[i].action1, actions[i].a1));
						actionPoints--;

						if(actionPoints> 0 && actions[i].action2 != string.Empty)
						{
							yield return StartCoroutine(enemies[i].GetComponent<Unit>().StartAIC(actions[i].action2, actions[i].a2));
							actionPoints--;
						}
						
						enemies.RemoveAt(i);
						actions.RemoveAt(i);
						
						yield return null;
					}
					else if(nearestTile == null)
					{
						enemies.RemoveAt(i);
						actions.RemoveAt(i);
					}
					yield return null;
				}
				yield return null;
			}
			yield return null;
		}
		GetComponent<Game>().actionPoints = actionPoints;
		yield return null;
	}
	
	/// <summary>
	/// Planned steps for one enemy: action1/a1 then optional action2/a2. An empty action string
	/// means the step is not set.
	/// </summary>
	public class ActionAI
	{
		public string action1 = string.Empty;
		public GameObject a1 = null;
		
		public string action2 = string.Empty;
		public GameObject a2 = null;
	}
}
