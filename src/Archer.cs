/*
 * Runs an archer's turn actions as Unity coroutines that poll the mouse every frame. Move
 * highlights the tiles returned by HexagonalGrid.CheckObstacles, slides the archer to a clicked
 * tile and moves tile occupancy. Attack waits for a click on the archer and then hands over to
 * FireArrow, where the player presses near the archer, drags to aim and releases to shoot.
 * FireArrow and AttackTo both build a cubic Bezier path through DrawBezierCurve, cut it at the
 * first unit or obstacle in its second half, fly an arrow along it and damage any Unit it hits.
 * Cancelling Move or Attack gives one action point back to Game.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class Archer : Unit {
	public GameObject circle;
	public GameObject targetPrefab;
	public GameObject Arrow;
	
	/// <summary>
	/// Re-enables both actions for a new turn; Move and Attack clear their own flag only when they
	/// complete, not when cancelled.
	/// </summary>
	public void ResetActions(){
		canMove = true;
		canAttack = true;
	}
	
	/// <summary>
	/// Waits for a confirming click: a click on this archer's own collider starts FireArrow, and a
	/// click anywhere else cancels.
	/// </summary>
	IEnumerator Attack(){
		bool selectAttack = false;
		bool cancel = false;
		
		GameObject circle2 = (GameObject)Instantiate(circle);
		circle2.transform.position = transform.position + new Vector3(0,1,0);
		
		// Skipping one frame means a button press from the frame in which the coroutine began is
		// not read as the choice.
		yield return null;
		
		while(!selectAttack){
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit[] hits;
			hits = Physics.RaycastAll(ray);

			bool onIt = false;

			Debug.DrawRay(ray.origin,ray.direction*1000,Color.green);
			// Looks for this archer's own object among everything under the cursor that is tagged
			// unit.
			for(int h = 0; h<hits.Length;h++){
				if(hits[h].collider.tag=="unit"){
					if(hits[h].collider.gameObject==gameObject){
						onIt = true;
						break;
					}
				}else{
					onIt=false;
				}
			}
			if(Input.GetMouseButtonDown(0)){
				if(!onIt){
					cancel = true;
					break;
				}else{
					selectAttack=true;
				}
				
				
			}
			
			yield return null;
		}
		
		Destroy(circle2);
		if(cancel){
			// A cancelled attack refunds one action point to Game.
			FindObjectOfType<Game>().actionPoints+=1;
			yield return null;
		}else{
			
			// canAttack is cleared only after the whole shot, including the arrow's flight and
			// damage, has finished.
			yield return StartCoroutine(FireArrow());
			
			canAttack = false;
		}
	}
	
	
	/// <summary>
	/// Lets the player pick one reachable tile and slides the archer there; a click outside the
	/// highlighted tiles cancels and refunds the action point.
	/// </summary>
	IEnumerator Move(){
		
		bool getRange = false;
		
		// Reachable tiles within movement steps of the current tile; they are tinted cyan every
		// frame and the hovered one is then turned green.
		List <Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates,movement);
		
		Tile moveSelected = null;
		bool cancel = false;
		while(!cancel){
			
			while(!getRange){
				foreach(Tile t in lt){
					if(t!=tile){
						t.gameObject.GetComponent<MeshRenderer>().material.color=Color.cyan;
					}
				}
				
				Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
				RaycastHit[] hits;
				hits = Physics.RaycastAll(ray);
				// Reset each frame, so a tile counts as selected only while the cursor is over a
				// tile in range other than the archer's own.
				moveSelected = null;

				for(int h = 0; h<hits.Length;h++){
					if(hits[h].collider.tag=="tile"){
						if(hits[h].collider.gameObject.GetComponent<Tile>() != tile){
							if (lt.Contains(hits[h].collider.gameObject.GetComponent<Tile>())){
								moveSelected = hits[h].collider.gameObject.GetComponent<Tile>();
								hits[h].collider.gameObject.GetComponent<MeshRenderer>().material.color=Color.green;
								break;
							}
						}
					}
					moveSelected = null;
				}

				// Both branches reset every reachable tile to white before leaving the selection
				// loop.
				if(Input.GetMouseButtonDown(0)){
					if(moveSelected!=null){
						getRange=true;
						foreach(Tile t in lt){
							t.gameObject.GetComponent<MeshRenderer>().material.color=Color.white;
						}
					}else{
						foreach(Tile t in lt){
							t.gameObject.GetComponent<MeshRenderer>().material.color=Color.white;
						}
						cancel = true;
						FindObjectOfType<Game>().actionPoints+=1;
						break;
					}
					
				}

				yield return null;
			}
			if(cancel){break;}
			bool makeMove = false;
			// The destination keeps the archer's own height, so facing and sliding stay
			// horizontal.
			Vector3 lookAt = new Vector3(moveSelected.transform.position.x,transform.position.y,moveSelected.transform.position.z);
			transform.LookAt(lookAt);
			
			Vector3 start = new Vector3(transform.position.x,transform.position.y,transform.position.z);
			float tl = 0;
			while(!makeMove){
				// Progress grows by moveSpeed divided by the path length each second, so the slide
				// takes distance/moveSpeed seconds: 4 units at moveSpeed 2 take 2 seconds.
				tl+=Time.deltaTime*(moveSpeed/Vector3.Distance(start,lookAt));
				if(tl<1){
					transform.position = Vector3.Lerp(start,lookAt,tl);
				}else{
					// On arrival progress is clamped to 1 to land exactly on the tile, then
					// occupancy moves: the old tile is marked empty and the new one as holding a
					// unit.
					tl = 1;
					transform.position = Vector3.Lerp(start,lookAt,tl);		
					tile.tile = Tile.onTile.none;
					tile = moveSelected;
					tile.tile = Tile.onTile.unit;
					canMove = false;
					makeMove = true;
				}
				
				
				yield return null;	
			}
			// One move per call; after arriving the outer loop exits.
			break;
		}
		yield return null;
	}
	
	/// <summary>
	/// Interactive shot in three phases: charge by pressing near the archer, aim by dragging until
	/// release, then fly the arrow and apply damage.
	/// </summary>
	IEnumerator FireArrow(){
		GameObject circle2 = (GameObject)Instantiate(circle);
		Vector3 pos = new Vector3();
		pos.x = transform.position.x;
		pos.z = transform.position.z;
		// pos is the archer's footprint at height 0, the reference point for both the press check
		// and the aim range.
		pos.y = 0;
		circle2.transform.position = transform.position + new Vector3(0,1,0);
		
		bool fireClick = false;
		
		// Holding the button on level ground within 1.5 units of pos lowers the circle at 5 units
		// a second; otherwise it rises back toward 2 at 10 a second. Reaching height 0 arms the
		// shot.
		while(!fireClick){
			CameraMove.zoomCam = true;
			if(Input.GetMouseButton(0)){
				Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
				RaycastHit[] hits = Physics.RaycastAll(ray);
				Debug.DrawRay(ray.origin,ray.direction*1000,Color.green);
				for(int i = 0; i<hits.Length;i++){
					if(hits[i].collider.tag =="level"){
						if(Vector3.Distance(hits[i].point,pos)<1.5f){
							if(circle2.transform.position.y>0){
								Vector3 newHeight = circle2.transform.position;
								newHeight.y-=Time.deltaTime*5;
								circle2.transform.position = newHeight;
							}else{
								Vector3 newHeight = circle2.transform.position;
								newHeight.y=0;
								circle2.transform.position = newHeight;
								fireClick = true;
							}
						}else{
							if(circle2.transform.position.y<2){
								Vector3 newHeight = circle2.transform.position;
								newHeight.y+=Time.deltaTime*10;
								circle2.transform.position = newHeight;
							}else{
								Vector3 newHeight = circle2.transform.position;
								newHeight.y=2;
								circle2.transform.position = newHeight;
							}
						}
					}
				}
			}else{
				if(circle2.transform.position.y<2){
					Vector3 newHeight = circle2.transform.position;
					newHeight.y+=Time.deltaTime*10;
					circle2.transform.position = newHeight;
				}else{
					Vector3 newHeight = circle2.transform.position;
					newHeight.y=2;
					circle2.transform.position = newHeight;
				}
			}
			
			
			yield return null;
		}
		
		
		bool firing = false;
		GameObject target = (GameObject)Instantiate(targetPrefab);
		target.transform.position = new Vector3(transform.position.x,0,transform.position.z);
		
		List <Vector3> arrowPoints = new List<Vector3>();
		GameObject targetHit = null;
		List <Tile> ltr = new List<Tile>();
		// Runs until the button is released; the release frame still updates the aim once before
		// the loop ends.
		while(!firing){
			if(Input.GetMouseButtonUp(0)){
				firing = true;
			}
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);
			Debug.DrawRay(ray.origin,ray.direction*1000,Color.green);
			for(int i = 0; i<hits.Length;i++){
				if(hits[i].collider.tag =="level"){
					if(Vector3.Distance(hits[i].point,pos)<range){
						circle2.transform.position = hits[i].point;
					}else{
						// Clamps the circle to range from pos: with range 3 and the cursor 6 units
						// away, t is 0.5 and the circle sits 3 units out in that direction.
						float t = range/Vector3.Distance(hits[i].point,pos);
						Vector3 newPos = Vector3.Lerp(pos,hits[i].point,t);
						circle2.transform.position = newPos;
					}
				}
			}
			
			// With range 2 the tinted ring has radius RoundToInt(5), that is 5.
			ltr = HexagonalGrid.GetTrueRing(tile.transform.position,Mathf.RoundToInt(range*2.5f));
			
			Color c = new Color(0.9f,0.7f,0.6f,1);
			
			foreach(Tile tr in ltr){
				tr.gameObject.GetComponent<MeshRenderer>().material.color = c;
			}
			
			// Mirrors the drag like a slingshot: a circle 2 units east of pos puts the target 5
			// units west.
			Vector3 targetPos = pos+ new Vector3(pos.x-circle2.transform.position.x, 
				0, 
				pos.z-circle2.transform.position.z)*2.5f;
			
			Debug.DrawLine(pos,circle2.transform.position,Color.blue);
			Debug.DrawLine(pos,targetPos,Color.magenta);
			
			target.transform.position = targetPos;
			
			// The path starts half a unit to the archer's right; the two inner control points sit
			// 5 units above the points 30% and 60% of the way to the target, giving the arc its
			// height.
			Vector3 p0 = transform.position + transform.right*0.5f;
			Vector3 p1 = new Vector3(0,5,0) + Vector3.Lerp (p0,targetPos,0.3f);
			Vector3 p2 = new Vector3(0,5,0) + Vector3.Lerp (p0,targetPos,0.6f);
			
			Vector3 p3 = targetPos;
			
			// Recomputed every frame, which also redraws the preview in the LineRenderer.
			arrowPoints = DrawBezierCurve(p0,p1,p2,p3,20);
			
			for(int i = 0; i <arrowPoints.Count; i++){
				if(i+1<arrowPoints.Count){
					Debug.DrawLine(arrowPoints[i],arrowPoints[i+1],Color.red);
					// Only segments past the midpoint are tested (i of 11 or more with 21 points),
					// so the first half of the arc, which starts at the archer, never stops the
					// arrow.
					if(i>arrowPoints.Count*0.5f){
						RaycastHit rhit;
						if(Physics.Linecast(arrowPoints[i],arrowPoints[i+1],out rhit)){
							if (rhit.collider.tag=="unit" || rhit.collider.tag=="obstacle"){
							
								// Truncates the path after the hit segment, ends it at the impact
								// point and remembers the object struck.
								arrowPoints.RemoveRange(i+1,arrowPoints.Count-(i+1));
								arrowPoints.Add(rhit.point);
								targetHit = rhit.transform.gameObject;
								break;
							}
						}else{
							targetHit=null;
						}
					}
				}
			}
			
			
			yield return null;
		}
		
		foreach(Tile tr in ltr){
			tr.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
		}
		
		bool fire = false;
		
		GameObject arrow = (GameObject)Instantiate(Arrow);
		arrow.name="arrow";
		
		// The arrow flies segment by segment from the first point; a1 and a2 are the ends of the
		// current segment.
		int indexA = 0;
		
		Vector3 a1 = arrowPoints[indexA];
		Vector3 a2 = arrowPoints[indexA+1];
		
		float at = 0;
		
		Destroy(circle2);
		Destroy(target);
		
		LineRenderer lr = gameObject.GetComponent<LineRenderer>();
		lr.enabled=false;
		
		while(!fire){
			float dA = Vector3.Distance(a1,a2);
			// Progress advances 10 units a second along the current segment whatever its length;
			// when it reaches 1 the next segment starts from 0 and any overshoot is dropped.
			at+=(Time.deltaTime*10)/dA;
			
			arrow.transform.position = Vector3.Lerp(a1,a2,at);
			
			arrow.transform.rotation = Quaternion.Lerp(arrow.transform.rotation,Quaternion.LookRotation(a2-a1),at);
			
			if(at>=1){
				
				indexA++;
				
				// Stops once indexA reaches the last point, after Count-1 segments.
				if(indexA+1>arrowPoints.Count-1){
					fire = true;
				}else{
					at=0;
					a1 = arrowPoints[indexA];
					a2 = arrowPoints[indexA+1];
				}
			}
			
			yield return null;
		}
		if(targetHit!=null){
			// Parenting keeps the arrow stuck in the object it hit; damage is applied only if that
			// object has a Unit component.
			arrow.transform.parent=targetHit.transform;
			
			if(targetHit.GetComponent<Unit>()!=null){
				Unit tu = targetHit.GetComponent<Unit>();
				tu.TakeDamage(damage);
			}
		}
		CameraMove.zoomCam=false;
		yield return null;
	}
	
	/// <summary>
	/// Shoots at a given object without player input: faces it, builds the same trimmed Bezier
	/// path, flies the arrow and deals randomised damage; CameraMove.zoomCam is left untouched.
	/// </summary>
	IEnumerator AttackTo(GameObject o){
		Vector3 lookAt = new Vector3(o.transform.position.x,transform.position.y,o.transform.position.z);
		transform.LookAt(lookAt);
		
		GameObject targetHit = null;
		
		Vector3 targetPos = o.transform.position;
		
		Vector3 p0 = transform.position + transform.right*0.5f;
		Vector3 p1 = new Vector3(0,5,0) + Vector3.Lerp (p0,targetPos,0.3f);
		Vector3 p2 = new Vector3(0,5,0) + Vector3.Lerp (p0,targetPos,0.6f);
		Vector3 p3 = targetPos;
		
		List <Vector3> arrowPoints = DrawBezierCurve(p0,p1,p2,p3,20);
		
		for(int i = 0; i <arrowPoints.Count; i++){
			if(i+1<arrowPoints.Count){
				Debug.DrawLine(arrowPoints[i],arrowPoints[i+1],Color.red);
				if(i>arrowPoints.Count*0.5f){
					RaycastHit rhit;
					if(Physics.Linecast(arrowPoints[i],arrowPoints[i+1],out rhit)){
						
						if (rhit.collider.tag=="unit" || rhit.collider.tag=="obstacle"){
						
							arrowPoints.RemoveRange(i+1,arrowPoints.Count-(i+1));
							arrowPoints.Add(rhit.point);
							targetHit = rhit.transform.gameObject;
							break;
						}
					}else{
						targetHit=null;
					}
				}
			}
		}
			
			
		bool fire = false;
		
		GameObject arrow = (GameObject)Instantiate(Arrow);
		arrow.name="arrow";
		int indexA = 0;
		
		Vector3 a1 = arrowPoints[indexA];
		Vector3 a2 = arrowPoints[indexA+1];
		
		float at = 0;
		gameObject.GetComponent<LineRenderer>().enabled=false;
			
		while(!fire){
			float dA = Vector3.Distance(a1,a2);
			at+=(Time.deltaTime*10)/dA;
			
			arrow.transform.position = Vector3.Lerp(a1,a2,at);
			
			arrow.transform.rotation = Quaternion.Lerp(arrow.transform.rotation,Quaternion.LookRotation(a2-a1),at);
			
			if(at>=1){
				
				indexA++;
				
				if(indexA+1>arrowPoints.Count-1){
					fire = true;
				}else{
					at=0;
					a1 = arrowPoints[indexA];
					a2 = arrowPoints[indexA+1];
				}
			}
			
			yield return null;
		}
		if(targetHit!=null){
			arrow.transform.parent=targetHit.transform;
			
			if(targetHit.GetComponent<Unit>()!=null){
				Unit tu = targetHit.GetComponent<Unit>();
				// The integer Random.Range excludes its upper bound, so with damage 4 randDamage
				// is 0 to 3 and the hit deals 1 to 4.
				int randDamage = Random.Range(0,damage);
				int validDamage=damage-randDamage;
				tu.TakeDamage(validDamage);
			}
		}
		yield return null;
	}
	
	/// <summary>
	/// Samples seg+1 evenly spaced points (t = 0, 1/seg, ..., 1), 21 for the seg of 20 used here,
	/// and writes each into this object's LineRenderer, enabling it so the curve shows.
	/// </summary>
	List <Vector3> DrawBezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int seg){
		List <Vector3> points = new List <Vector3>();
		
		LineRenderer lr = gameObject.GetComponent<LineRenderer>();
		lr.enabled=true;
		for(int j=0;j<=seg;j++){
			float t=(float)j/seg;
			Vector3 p = CalculateBezierPoint(t,p0,p1,p2,p3);
			points.Add(p);
			lr.SetPosition(j,p);
		}
		
		return points;
	}
	/// <summary>
	/// Cubic Bezier in Bernstein form, (1-t)^3 p0 + 3(1-t)^2 t p1 + 3(1-t) t^2 p2 + t^3 p3; t 0
	/// gives p0, t 1 gives p3, and t 0.5 weights the points 1/8, 3/8, 3/8, 1/8.
	/// </summary>
	Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3){
		float u = 1-t;
		float tt = t*t;
		float uu = u*u;
		float uuu = u*u*u;
		float ttt = t*t*t;
		
		Vector3 p=uuu*p0;
		p+=3*uu*t*p1;
		p+=3*u*tt*p2;
		p+=ttt*p3;
		
		return p;
	}
}
