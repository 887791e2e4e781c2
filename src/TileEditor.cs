using UnityEngine;

// This script is used to add a wall or other obstacle, it's just like a debug mode
public class TileEditor : MonoBehaviour {

	public GameObject wall;
	public GameObject obstacle;
	public GameObject obstacleM;

	/// <summary>
	/// Every object placed by this editor is parented here.
	/// </summary>
	private GameObject container;

	// Use this for initialization
	void Start () {
		container = new GameObject();
		container.name = "container";
	}
	
	// Update is called once per frame
	void Update () {

		// Wall on tile you're hovering
		if(Input.GetKey(KeyCode.A))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);

			// If there is more than two hit, there is an error
			if(hits.Length <= 2)
			{
				for(int i = 0; i < hits.Length; i++)
				{
					if(hits[i].collider.tag == "tile")
					{
						GameObject w = (GameObject) Instantiate(wall, new Vector3(hits[i].collider.transform.position.x, 0.0f, hits[i].collider.transform.position.z), Quaternion.identity);
						// Tile must be set before the obstacle's Start runs, which flags the tile
						// as an obstacle.
						w.GetComponent<Obstacle>().tile = hits[i].collider.gameObject.GetComponent<Tile>();
						w.transform.parent = container.transform;
						break;
					}
				}
			}
		}

		// Same for normal obstacle
		if(Input.GetKey(KeyCode.Z))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);
			
			
			if(hits.Length <= 2)
			{
				for(int i = 0; i < hits.Length; i++)
				{
					if(hits[i].collider.tag == "tile")
					{
						GameObject w = (GameObject) Instantiate(obstacle, new Vector3(hits[i].collider.transform.position.x, 0.0f, hits[i].collider.transform.position.z), Quaternion.identity);
						w.GetComponent<Obstacle>().tile = hits[i].collider.gameObject.GetComponent<Tile>();
						w.transform.parent = container.transform;
						break;
					}
				}
			}
		}

		// Same, but this obstacle does not block the FOV
		if(Input.GetKey(KeyCode.E))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);


			if(hits.Length <= 2)
			{
				for(int i = 0; i < hits.Length; i++)
				{
					if(hits[i].collider.tag == "tile")
					{
						GameObject w = (GameObject) Instantiate(obstacleM, new Vector3(hits[i].collider.transform.position.x, 0.0f, hits[i].collider.transform.position.z), Quaternion.identity);
						w.GetComponent<Obstacle>().tile = hits[i].collider.gameObject.GetComponent<Tile>();
						w.transform.parent = container.transform;
						break;
					}
				}
			}
		}
		
		// You can delete all obstacle
		if(Input.GetKey(KeyCode.X))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);


			for(int i = 0; i < hits.Length; i++)
			{
				if(hits[i].collider.tag == "obstacle")
				{
					// Immediate destruction takes the collider away this frame, so the next
					// frame's ray hits what lies below; the tile is freed first.
					hits[i].collider.gameObject.GetComponent<Obstacle>().tile.tile = Tile.onTile.none;
					DestroyImmediate(hits[i].collider.gameObject);
					break;
				}
			}

		}

		// Same, but you can't delete a wall
		if(Input.GetKey(KeyCode.C))
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);

			// Only stacks of more than three hits qualify for removal with this key.
			if(hits.Length > 3)
			{
				for(int i = 0; i < hits.Length; i++)
				{
					if(hits[i].collider.tag == "obstacle")
					{
						hits[i].collider.gameObject.GetComponent<Obstacle>().tile.tile = Tile.onTile.none;
						DestroyImmediate(hits[i].collider.gameObject);
						break;
					}
				}
			}
			
		}
	}
}
