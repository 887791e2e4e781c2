/*
 * Static helpers on cube hex coordinates (x + y + z = 0) over Grid.listTiles. They convert offset
 * cells to cube coordinates, step to neighbors, list rings and filled ranges, measure distance,
 * and flood-fill through free tiles. A separate helper samples tiles under a world-space circle
 * with raycasts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class HexagonalGrid : MonoBehaviour {

    public HexagonalGrid () {
        
    }

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Looks up each coordinate in order and drops those with no tile, so off-grid results of
    /// GetRing or GetRange can be passed in.
    /// </summary>
    public static List<Tile> GetTilesGrid(List<Vector3> lv)
    {
        List<Tile> lt = new List<Tile>();
        for (int i = 0; i < lv.Count; i++)
        {
            Tile t;
            Grid.listTiles.TryGetValue(lv[i], out t);
            if (t != null)
            {
                lt.Add(t);
            }
        }
        return lt;
    }

    public static Tile GetTileGrid(Vector3 v)
    {
        Tile t;
        Grid.listTiles.TryGetValue(v, out t);
        // TryGetValue leaves t null when the key is absent, so callers get null for off-grid
        // coordinates.
        return t;
    }

    /// <summary>
    /// Column v.x and row v.y become cube coordinates, with the row as x. For (3,5): x = 5, z = 3 -
    /// (5 - 1) / 2 = 1, y = -6.
    /// </summary>
    public static Vector3 GetCubeCoordinates(Vector2 v)
    { 
            Vector3 cubeCoordinates;
            cubeCoordinates = new Vector3();
            cubeCoordinates.x = (int)v.y;
            cubeCoordinates.z = (int)v.x - ((int)cubeCoordinates.x - ((int)cubeCoordinates.x & 1)) / 2;
            cubeCoordinates.y = -cubeCoordinates.x - cubeCoordinates.z;
            return cubeCoordinates;
    }

    /// <summary>
    /// Breadth-first search out to range steps that enters only tiles in the none state. It returns
    /// the start tile first, whatever its state, then each layer in order of distance. pos must be
    /// a key in Grid.listTiles, because the start tile's coordinates are read at 694.
    /// </summary>
    public static List<Tile> CheckObstacles(Vector3 pos, int range)
    {
        List<Tile> tiles = new List<Tile>();
        List<List<Tile>> collectionTiles = new List<List<Tile>>();

        tiles.Add(GetTileGrid(pos));
        for (int i = 0; i <= range; i++)
        {
            collectionTiles.Add(new List<Tile>());
        }
        collectionTiles[0].Add(GetTileGrid(pos));

        for (int i = 1; i <= range; i++)
        {
            foreach(Tile t in collectionTiles[i-1])
            {
                for (int j = 0; j < 6; j++)
                {
                    Vector3 v = GetNeighbor(t.cubeCoordinates,j);
                    Tile neighbor = GetTileGrid(v);
                    // The tiles list holds every tile already seen, so each tile enters at most
                    // one layer, the one for its shortest free path.
                    if (neighbor != null && !tiles.Contains(neighbor) && neighbor.tile == Tile.onTile.none)
                    {
                        tiles.Add(neighbor);
                        collectionTiles[i].Add(neighbor);
                    }
                }
            }
        }

        List<Tile> results = new List<Tile>();
        foreach(List<Tile> lt in collectionTiles)
        {
            foreach(Tile t in lt)
            {
                results.Add(t);
            }
        }
        return results;
    }

    /// <summary>
    /// Same search as CheckObstacles, but it returns only the last layer: the free tiles whose
    /// shortest free path is exactly range steps. Range 0 gives the start tile.
    /// </summary>
    public static List<Tile> GetRingObstacles(Vector3 pos, int range)
    {
        List<Tile> tiles = new List<Tile>();
        List<List<Tile>> collectionTiles = new List<List<Tile>>();

        tiles.Add(GetTileGrid(pos));
        for (int i = 0; i <= range; i++)
        {
            collectionTiles.Add(new List<Tile>());
        }
        collectionTiles[0].Add(GetTileGrid(pos));

        for (int i = 1; i <= range; i++)
        {
            foreach (Tile t in collectionTiles[i - 1])
            {
                for (int j = 0; j < 6; j++)
                {
                    Vector3 v = GetNeighbor(t.cubeCoordinates, j);
                    Tile neighbor = GetTileGrid(v);
                    if (neighbor != null && !tiles.Contains(neighbor) && neighbor.tile == Tile.onTile.none)
                    {
                        tiles.Add(neighbor);
                        collectionTiles[i].Add(neighbor);
                    }
                }
            }
        }
        return collectionTiles[range];
    }

    /// <summary>
    /// The six cube directions, in order. dir must be 0 to 5, or the list indexer throws.
    /// </summary>
    public static Vector3 GetNeighbor(Vector3 pos, int dir)
    {
        List<Vector3> neighbors = new List<Vector3>();
        neighbors.Add(new Vector3(1, -1, 0));
        neighbors.Add(new Vector3(1, 0, -1));
        neighbors.Add(new Vector3(0, 1, -1));
        neighbors.Add(new Vector3(-1, 1, 0));
        neighbors.Add(new Vector3(-1, 0, 1));
        neighbors.Add(new Vector3(0, -1, 1));
        Vector3 pos_neighbor = pos + neighbors[dir];
        return pos_neighbor;
    }

    /// <summary>
    /// Starts range steps away along direction 4, at offset (-range, 0, +range), then walks range
    /// steps along each of the six directions. This gives 6 * range coordinates, none for range 0,
    /// and some may lie off the grid.
    /// </summary>
    public static List<Vector3> GetRing(Vector3 pos, int range)
    {
        int x;
        int y;
        int z;
        x = -range + (int)pos.x;
        y = (int)pos.y;
        z = (int)pos.z + range;
        Vector3 pos_currentRing = new Vector3(x, y, z);
        List<Vector3> tiles = new List<Vector3>();
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < range; j++)
            {
                tiles.Add(pos_currentRing);
                pos_currentRing = GetNeighbor(pos_currentRing, i);
            }
        }
        return tiles;
    }

    /// <summary>
    /// Samples 180 bearings 2 degrees apart around pos, at range world units rather than grid
    /// steps. Each bearing casts a ray down from height 5, and the first new tile hit is kept, so
    /// each tile appears at most once.
    /// </summary>
    public static List<Tile> GetTrueRing(Vector3 pos, int range)
    {
        Quaternion rotation = Quaternion.identity;
        List<Tile> tiles = new List<Tile>();
        for (int i = 0; i < 180; i++)
        {
            Vector3 v = new Vector3(0, i * 2, 0);
            rotation.eulerAngles = v;
            Vector3 checkPos = pos + rotation * Vector3.forward * range;
            checkPos.y = 5;
            RaycastHit[] hits = Physics.RaycastAll(checkPos, Vector3.down);
            for (int j = 0; j < hits.Length; j++)
            {
                if (hits[j].collider.tag == "tile" && !tiles.Contains(hits[j].collider.gameObject.GetComponent<Tile>()))
                {
                    tiles.Add(hits[j].collider.gameObject.GetComponent<Tile>());
                    break;
                }
            }
        }
        return tiles;
    }

    public static int GetDistance(Tile start, Tile end)
    {
        Vector3 start_coord = start.cubeCoordinates;
        Vector3 end_coord = end.cubeCoordinates;
        // Cube distance is half the summed axis differences. From (0,0,0) to (2,-1,-1) it is (2 +
        // 1 + 1) / 2 = 2.
        int distance = (int)(Mathf.Abs(start_coord.x - end_coord.x) + Mathf.Abs(start_coord.y - end_coord.y) + Mathf.Abs(start_coord.z - end_coord.z))/2;
        return distance;
    }

    /// <summary>
    /// Every cube coordinate within range of pos, found by keeping the points of the surrounding
    /// cube that sum to zero. For pos on the grid this gives 3r(r+1) + 1 coordinates, 7 for range
    /// 1. Components are truncated to int first.
    /// </summary>
    public static List<Vector3> GetRange(Vector3 pos, int range)
    {
        int x;
        int y;
        int z;
        x = (int)pos.x;
        y = (int)pos.y;
        z = (int)pos.z;
        List<Vector3> tiles = new List<Vector3>();
        for (int i = x - range; i <= x + range; i++)
        {
            for (int j = y - range; j <= y + range; j++)
            {
                for (int k = z - range; k <= z + range; k++)
                {
                    if (i + j + k == 0)
                    {
                        Vector3 tile = new Vector3(i, j, k);
                        tiles.Add(tile);
                    }
                }
            }
        }
        return tiles;
    }


	
}
