using UnityEngine;

public class Obstacle : MonoBehaviour {

	// The tile of this obstacle
	public Tile tile;

	// Use this for initialization
	void Start () {
		// Just say the tile that is hit this tile is an obstacle
		tile.tile = Tile.onTile.obstacle;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
