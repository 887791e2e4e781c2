/*
 * Runs an archer unit's turn as coroutines: Move lights up the tiles that
 * HexagonalGrid.CheckObstacles reports as reachable, waits for a click on one, slides the unit
 * there and moves the tile occupancy marker. Attack puts a circle over the unit and waits for a
 * click on the unit itself; a click elsewhere cancels and gives an action point back to Game. A
 * confirming click runs FireArrow, which aims in two steps with a drag and release, then builds a
 * cubic Bézier arc, cuts it short at the first unit or obstacle in its later half, flies an arrow
 * along it and applies damage. AttackTo shoots the same kind of arc at a given object, with no
 * input and a random damage roll. The static tuto flag, which MainMenu also sets, decides whether
 * FireArrow shows its hint texts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Archer_TUTO : Unit 
{
	/// <summary>
	/// Marker created over the unit in Attack; in FireArrow it also serves as the aiming cursor.
	/// </summary>
	public GameObject circle;
	public GameObject Arrow;
	public GameObject targetPrefab;
	/// <summary>
	/// Static, so every instance shares it; while false FireArrow shows hints, and the first
	/// finished aim sets it to true.
	/// </summary>
	public static bool tuto = false;

	/// <summary>
	/// Move clears canMove after arriving and Attack clears canAttack after firing; this restores
	/// both.
	/// </summary>
	public void ResetActions()
	{
		canMove = true;
		canAttack = true;
	}

	IEnumerator Attack()
	{
		bool selectAttack = false;
		bool cancel = false;

		GameObject c1 = (GameObject)Instantiate(circle);

		c1.transform.position = transform.position + new Vector3(0,0.5f,0);

		// Waiting one frame keeps a mouse-down from the frame that started the coroutine from
		// being read as the selection click.
		yield return null;

		while(selectAttack == false)
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);

			bool onIt = false;

			Debug.DrawRay(ray.origin, ray.direction * 1000, Color.green);

			// The loop stops at the first "unit" hit that is this object, leaving onIt true; other
			// hits leave it false.
			for (int i =0; i < hits.Length; i++)
			{
				if(hits[i].collider.tag == "unit")
				{
					if(hits[i].collider.gameObject == this.gameObject)
					{
						onIt = true;
						break;
					}
				}
				else
				{
					onIt = false;
				}
			}

			if(Input.GetMouseButtonDown(0))
			{
				if(onIt == false)
				{
					cancel = true;
					break;
				}
				else
					selectAttack = true;
			}

			yield return null;
		}

		Destroy (c1);

		// Cancelling refunds the action point and leaves canAttack true.
		if(cancel)
		{
			Game g = FindObjectOfType<Game>();
			g.actionPoints ++;
			yield return null;
		}
		else
		{
			// canAttack is cleared only once the whole aim and flight sequence has finished.
			yield return StartCoroutine(FireArrow());
			canAttack = false;
		}
	}

	IEnumerator Move()
	{

		bool getRange = false;
		// Reachable tiles, worked out from the unit's cube coordinates and its movement value.
		List<Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);
		Tile moveSelected = null;

		bool cancel = false;

		// The outer loop runs at most once: it breaks either on cancel or after one move.
		while(cancel == false)
		{
			while(getRange == false)
			{
				// Re-tinting cyan every frame turns the previously hovered green tile back unless
				// it is still under the cursor.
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

				for (int i = 0; i < hits.Length; i++)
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
					// This reset runs after every hit that doesn't match, while a match breaks out
					// first, so moveSelected ends up as the first hit that is a reachable tile
					// other than the current one.
					moveSelected = null;
				}

				// Clicking a valid tile ends selection; clicking anywhere else cancels and refunds
				// an action point. Both paths clear the highlight.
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
						foreach(Tile t in lt)
						{
							t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
						}
						cancel = true;
						Game g = FindObjectOfType<Game>();
						g.actionPoints ++;
						break;
					}
				}

				yield return null;
			}
			
			if(cancel)
			{
				Debug.Log("cancel");
				break;
			}

			bool makeMove = false;
			
			// The destination is kept at the unit's own height, so LookAt only turns the unit
			// around the vertical axis and the slide stays level.
			Vector3 lookAt = new Vector3(moveSelected.transform.position.x, transform.position.y, moveSelected.transform.position.z);
			transform.LookAt(lookAt); 
			
			Vector3 origin = new Vector3(transform.position.x, transform.position.y, transform.position.z);
			float time = 0;
			
			while(makeMove == false)
			{
				// time grows by moveSpeed/distance per second, so the trip takes
				// distance/moveSpeed seconds; for example, 3 units at moveSpeed 1.5 takes 2
				// seconds.
				time += Time.deltaTime * (moveSpeed / Vector3.Distance(origin, lookAt));
				
				if(time < 1)
				{
					transform.position = Vector3.Lerp(origin, lookAt, time);
				}
				else
				{
					// The last frame is clamped to land exactly on the tile, then occupancy passes
					// from the old tile to the new one.
					time = 1;
					transform.position = Vector3.Lerp(origin, lookAt, time);
					tile.tile = Tile.onTile.none;
					tile = moveSelected;
					tile.tile = Tile.onTile.unit;
					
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

	IEnumerator FireArrow()
	{
		GameObject c1 = (GameObject)Instantiate(circle);
		
		// The unit's position flattened to y=0; both the hold check and the aim are measured from
		// it.
		Vector3 pos = new Vector3(transform.position.x, 0, transform.position.z);
		c1.transform.position = transform.position + new Vector3(0,1,0);
		
		bool fireClick = false;

		UI_Write w1 = UI_Tools.Write (this.gameObject, "Click on the unit and hold to draw an arrow.", new Vector3 (GlobalInformation.sw / 2, GlobalInformation.sh / 2, 0));
		UI_Write w2 = UI_Tools.Write (this.gameObject, "Drag and aim for a target, then release to shoot the arrow.", new Vector3 (GlobalInformation.sw / 2, GlobalInformation.sh / 2, 0));
		w1.enabled = false;
		w2.enabled = false;

		if (tuto)
		{
			w1.show = false;
			w2.show = false;
		}

		// Holding the mouse on the level within 1.5 units of pos lowers the circle at 5 units/s.
		// Moving away or releasing raises it toward 2 at 10 units/s. The shot is armed only when
		// the circle reaches 0.
		while(fireClick == false)
		{
			if(tuto == false)
				w1.enabled = true;

			CameraMove.zoomCam = true;


			if(Input.GetMouseButton (0))
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit[] hits = Physics.RaycastAll(ray);
				
				Debug.DrawRay(ray.origin, ray.direction * 1000, Color.green);


				for (int i =0; i< hits.Length; i++)
				{
					if(hits[i].collider.tag == "level")
					{
						if(Vector3.Distance(hits[i].point, pos) < 1.5f)
						{
							if(c1.transform.position.y > 0)
							{
								Vector3 v1 = c1.transform.position;
								v1.y -= Time.deltaTime * 5;
								c1.transform.position = v1;
							}
							else
							{
								Vector3 v1 = c1.transform.position;
								v1.y = 0;
								c1.transform.position = v1;
								fireClick = true;
							}
						}
						else
						{
							if(c1.transform.position.y < 2)
							{
								Vector3 v1 = c1.transform.position;
								v1.y += Time.deltaTime * 10;
								c1.transform.position = v1;
							}
							else
							{
								Vector3 v1 = c1.transform.position;
								v1.y = 2;
								c1.transform.position = v1;
							}
						}
					}
				}
			}
			else
			{
				if(c1.transform.position.y < 2)
				{
					Vector3 v1 = c1.transform.position;
					v1.y += Time.deltaTime * 10;
					c1.transform.position = v1;
				}
				else
				{
					Vector3 v1 = c1.transform.position;
					v1.y = 2;
					c1.transform.position = v1;
				}
			}
			
			yield return null;
		}

		if (tuto == false) {
			w1.enabled = false;
		}

		bool firing = false;
		
		GameObject target = (GameObject) Instantiate(targetPrefab);
		target.transform.position = new Vector3(transform.position.x, 0,transform.position.z);

		List<Vector3> arrowPoints = new List<Vector3>();
		
		GameObject targetHit = null;
		
		List<Tile> ltr = new List<Tile>();

		// Runs until the mouse button is released; the arc from the last frame before release is
		// the one fired.
		while(firing == false)
		{
			if(tuto == false)
				w2.enabled = true;

			if(Input.GetMouseButtonUp(0))
				firing = true;
			
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);
			
			Debug.DrawRay(ray.origin, ray.direction * 1000, Color.green);

		
			for (int i =0; i< hits.Length; i++)
			{
				if(hits[i].collider.tag == "level")
				{
					if(Vector3.Distance(hits[i].point, pos) < range)
					{
						c1.transform.position = hits[i].point;
					}
					else
					{
						// Clamps the cursor to range: with range 4 and the cursor 8 units away, d2
						// is 0.5 and the circle sits 4 units out in the same direction.
						float d2 = range / Vector3.Distance(hits[i].point, pos);
						Vector3 newPos = Vector3.Lerp(pos, hits[i].point, d2);
						c1.transform.position = newPos;
					}
				}
			}
			
			// Ring radius is range*2.5 rounded; for example, range 4 gives 10, which matches the
			// furthest the target can be placed.
			ltr = HexagonalGrid.GetTrueRing(tile.transform.position, Mathf.RoundToInt(range * 2.5f) );
			
			Color c = new Color(0.9f,0.7f,0.6f, 1);
			
			foreach(Tile t in ltr)
			{
				t.gameObject.GetComponent<MeshRenderer>().material.color = c;
			}

			// The target mirrors the circle through pos and scales it by 2.5, so pulling back aims
			// forward like drawing a bow: a circle 2 units west puts the target 5 units east.
			Vector3 tPos = pos + new Vector3((pos.x - c1.transform.position.x), 0, (pos.z - c1.transform.position.z)) * 2.5f;
			
			Debug.DrawLine (pos, c1.transform.position, Color.blue);
			Debug.DrawLine (pos, tPos, Color.magenta);
			
			target.transform.position = tPos;
			
			
			// The arc starts half a unit to the archer's right, and its two inner control points
			// are lifted 5 units above the 30% and 60% points toward the target.
			Vector3 p0 = transform.position + transform.right * .5f;
			Vector3 p1 = new Vector3(0, 5, 0) + Vector3.Lerp(p0,tPos,0.3f);
			Vector3 p2 = new Vector3(0, 5, 0) + Vector3.Lerp(p0,tPos,0.6f);
			Vector3 p3 = tPos;
			
			arrowPoints = DrawBezierCurve(p0,p1,p2,p3, 20);
			
			for (int i = 0; i < arrowPoints.Count; i++)
			{
				if(i+1 < arrowPoints.Count)
				{
					Debug.DrawLine(arrowPoints[i], arrowPoints[i+1], Color.red);
					
					// Only segments past the halfway index are tested; with 21 points that means i
					// from 11 to 19, so nothing near the launch point can cut the path.
					if(i > arrowPoints.Count * 0.5f)
					{
						RaycastHit hit;
						if (Physics.Linecast(arrowPoints[i], arrowPoints[i+1], out hit))
						{
							if(hit.collider.tag == "unit" || hit.collider.tag == "obstacle")
							{
								// Drops everything after point i, ends the path at the hit point
								// and records what was hit.
								arrowPoints.RemoveRange(i+1, arrowPoints.Count - (i+1));
								arrowPoints.Add(hit.point);
								targetHit = hit.transform.gameObject;
								break;
							}
						}
						else
							targetHit = null;
					}
				}
			}
			
			yield return null;
		}

		// After the first finished shot, both hints are hidden for good and the static flag is
		// set, so later shots skip them.
		if (tuto == false) {
			w2.enabled = false;
			w1.show = false;
			w2.show = false;
			tuto = true;
		}

		foreach(Tile t in ltr)
		{
			t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
		}
		
		bool fire = false;

		GameObject arrow = (GameObject) Instantiate(Arrow);
		arrow.name = "arrow";
		
		int indexA = 0;
		Vector3 a1 = arrowPoints[indexA];
		Vector3 a2 = arrowPoints[indexA+1];
		float timeA = 0;
		
		Destroy (c1);
		Destroy (target);

		// Hides the preview curve that DrawBezierCurve turned on.
		LineRenderer lr = this.gameObject.GetComponent<LineRenderer>();
		lr.enabled = false;

		while(fire == false)
		{
						
			float d = Vector3.Distance(a1, a2);
			// Dividing by the segment length gives a steady 10 units per second whatever the
			// segment's length. The rotation uses the same timeA, so the arrow faces along the
			// segment by its end.
			timeA += (Time.deltaTime * 10) / d;
			
			arrow.transform.position = Vector3.Lerp(a1, a2, timeA);
			arrow.transform.rotation = Quaternion.Lerp(arrow.transform.rotation, Quaternion.LookRotation(a2 - a1), timeA);
			
			if(timeA >= 1)
			{
				indexA ++;
				
				// Stops when indexA reaches the last point; 21 points give 20 segments.
				if(indexA+1 > arrowPoints.Count - 1)
				{
					fire = true;
				}
				else
				{
					timeA = 0;
					a1 = arrowPoints[indexA];
					a2 = arrowPoints[indexA+1];
				}
			}
			
			yield return null;
		}
		
		// The arrow is parented to the hit object so it stays stuck in it; damage applies only if
		// that object has a Unit.
		if(targetHit != null)
		{
			arrow.transform.parent = targetHit.transform;
			
			if(targetHit.GetComponent<Unit>() != null)
			{
				Unit tu = targetHit.GetComponent<Unit>();
				tu.TakeDamage(damage);
			}
		}

		CameraMove.zoomCam = false;

		yield return null;
	}

	IEnumerator AttackTo(GameObject o)
	{
		Vector3 lookAt = new Vector3(o.transform.position.x, transform.position.y, o.transform.position.z);
		transform.LookAt(lookAt);

		
		GameObject targetHit = null;


		Vector3 tPos = o.transform.position;
		
		
		Vector3 p0 = transform.position + transform.right * .5f;
		Vector3 p1 = new Vector3(0, 5, 0) + Vector3.Lerp(p0,tPos,0.3f);
		Vector3 p2 = new Vector3(0, 5, 0) + Vector3.Lerp(p0,tPos,0.6f);
		Vector3 p3 = tPos;
		
		List<Vector3> arrowPoints = DrawBezierCurve(p0,p1,p2,p3, 20);
		
		for (int i = 0; i < arrowPoints.Count; i++)
		{
			if(i+1 < arrowPoints.Count)
			{
				Debug.DrawLine(arrowPoints[i], arrowPoints[i+1], Color.red);
				
				if(i > arrowPoints.Count * 0.5f)
				{
					RaycastHit hit;
					if (Physics.Linecast(arrowPoints[i], arrowPoints[i+1], out hit))
					{
						if(hit.collider.tag == "unit" || hit.collider.tag == "obstacle")
						{
							arrowPoints.RemoveRange(i+1, arrowPoints.Count - (i+1));
							arrowPoints.Add(hit.point);
							targetHit = hit.transform.gameObject;
							break;
						}
					}
					else
						targetHit = null;
				}
			}
		}
		
		bool fire = false;
		
		GameObject arrow = (GameObject)Instantiate(Arrow);
		arrow.name = "arrow";
		
		int indexA = 0;
		Vector3 a1 = arrowPoints[indexA];
		Vector3 a2 = arrowPoints[indexA+1];
		float timeA = 0;
		this.gameObject.GetComponent<LineRenderer>().enabled = false;
		
		
		while(fire == false)
		{
			
			float d = Vector3.Distance(a1, a2);
			timeA += (Time.deltaTime * 10) / d;
			
			arrow.transform.position = Vector3.Lerp(a1, a2, timeA);
			arrow.transform.rotation = Quaternion.Lerp(arrow.transform.rotation, Quaternion.LookRotation(a2 - a1), timeA);
			
			if(timeA >= 1)
			{
				indexA ++;
				
				if(indexA+1 > arrowPoints.Count - 1)
				{
					fire = true;
				}
				else
				{
					timeA = 0;
					a1 = arrowPoints[indexA];
					a2 = arrowPoints[indexA+1];
				}
			}
			
			yield return null;
		}
		
		if(targetHit != null)
		{
			arrow.transform.parent = targetHit.transform;
			
			if(targetHit.GetComponent<Unit>() != null)
			{
				Unit tu = targetHit.GetComponent<Unit>();

				// The integer Random.Range excludes its maximum, so d lies between 1 and damage;
				// for example, damage 5 deals 1 to 5.
				int randDamage = Random.Range(0, damage);
				int d = damage - randDamage;

				tu.TakeDamage(d);
			}
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Samples seg+1 points at t = i/seg and also writes them into the LineRenderer as a preview.
	/// The renderer's position count must cover indices 0 to seg.
	/// </summary>
	List<Vector3> DrawBezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,int seg)
	{
		List<Vector3> point = new List<Vector3>();
		LineRenderer lr = this.gameObject.GetComponent<LineRenderer>();
		lr.enabled = true;
		
		for (int i = 0; i <= seg; i++)
		{
			float t0 = (float) i/seg;
			Vector3 pos = CalculateBezierPoint(t0, p0, p1, p2, p3);
			
			point.Add (pos);
			lr.SetPosition(i, pos);
		}
		
		return point;
	}
	
	/// <summary>
	/// Bernstein form of the cubic Bézier: t=0 gives p0 and t=1 gives p3, and p1 and p2 only pull
	/// the curve toward themselves.
	/// </summary>
	Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		Vector3 pos;
		
		float u = 1 - t;
		float tt = t * t;
		float uu = u * u;
		float uuu = uu * u;
		float ttt = tt * t;
		
		pos = (uuu * p0);
		pos += (3 * uu * t * p1);
		pos += (3 * u * tt * p2);
		pos += (ttt * p3);
		
		return pos;
	}
}
