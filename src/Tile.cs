using UnityEngine;

// This is a tile of our grid
public class Tile : MonoBehaviour {

	// All possible state of the tile
	public enum onTile {none, unit, obstacle, wall, spawnZone};

	// Coordinates on the grid
	public Vector3 cubeCoordinates = new Vector3();
	/// <summary>
	/// Kept beside the cube coordinates; only cubeCoordinates are used here.
	/// </summary>
	public Vector2 offsetCoordinates = new Vector2();

	// Store our state
	public onTile tile;

	// Only one variable to store our state the last time we had change
	private onTile lastTile;

	// Use this for initialization
	void Start () {
		// Taking the starting state here means an obstacle state set in the Inspector gets no
		// black colour until the state changes.
		lastTile = tile; // State is the same, so init the lastTile variable
	}
	
	// Update is called once per frame
	void Update () {

		// If my state changes I change my color
		if(lastTile != tile)
		{
			// Only obstacle is shown black; every other state is painted white, which also clears
			// a highlight colour.
			if(tile == onTile.obstacle)
			{
				gameObject.GetComponent<MeshRenderer>().material.color = Color.black;
			}
			else
			{
				gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
			}
			
			lastTile = tile; // *state changed* so set variable to last state
		}
	}
}
