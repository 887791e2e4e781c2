/*
 * Keeps the static tile lookup that other scripts share, keyed by cube coordinates. On Awake it is
 * rebuilt from every Tile in the scene. Setting generate or using the context menu builds a fresh
 * x by y hex grid from the tile prefab instead, under a new container object, and fills the lookup
 * as it goes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Grid : MonoBehaviour {

    /// <summary>
    /// Keyed by Tile.cubeCoordinates. Dictionary.Add throws on a duplicate key, so two tiles with
    /// equal coordinates fail during either build.
    /// </summary>
    public static IDictionary<Vector3, Tile> listTiles = new Dictionary<Vector3, Tile>();

    public GameObject tile;
    public Vector3 startPosition;
    public bool centered;
    public int x;

    public int y;
    public bool generate = false;

    void Awake() {
        GetGridValue();
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Runs in edit mode too, because of ExecuteInEditMode. The flag is cleared so that one
        // request builds one grid.
        if (generate)
        {
            GenerateEditor();
            generate = false;
        }
	}

    void GetGridValue()
    {
        listTiles = new Dictionary<Vector3, Tile>();
        Tile[] tiles = FindObjectsOfType<Tile>();
        foreach(Tile t in tiles)
        {
            listTiles.Add(t.cubeCoordinates, t);
        }
    }

    [ContextMenu("GenerateGrid")]
    void GenerateEditor()
    {
        IEnumerator generation = GenerateGrid(x, y, startPosition);
        // Coroutines do not resume in edit mode, so there the grid is built in one go.
        if (Application.isPlaying)
        {
            StartCoroutine(generation);
        }
        else
        {
            // The yielded WaitForEndOfFrame objects are only returned here, so the loop simply
            // runs the generator to its end.
            while (generation.MoveNext())
            {
            }
        }
    }

    public IEnumerator GenerateGrid(int x, int y, Vector3 startPos)
    {
        listTiles = new Dictionary<Vector3, Tile>();
        GameObject container = new GameObject("Grid_Container");
        container.transform.position = startPos;
        Vector3 pos = default(Vector3);
        float h = 2;
        // Hexagons of height 2 are about 1.732 wide, and rows sit 1.5 apart so that they
        // interlock.
        float w = (Mathf.Sqrt(3) / 2f) * h;
        float dv = 0.75f * h;
        int refresh = 0;
        if (!centered)
        {
            pos = startPos;
        }
        else
        {
            // x/2 and y/2 are integer divisions. With x = 5 the grid starts 2 widths left of
            // startPos.
            pos.x = startPos.x - ((x / 2) * w);
            pos.z = (h / 4) + startPos.z - (y / 2) * dv;
            pos.y = startPos.y;
        }
        for (int i = 0; i < x; i++)
        {
            for (int j = 0; j < y; j++)
            {
                GameObject tileCreated = (GameObject)Instantiate(tile);
                Vector3 tilePos;
                if (j % 2 == 0)
                {
                    tilePos = new Vector3(pos.x + i * w, pos.y, pos.z + j * dv);
                }
                else
                {
                    // Odd rows are shifted half a width to the right.
                    tilePos = new Vector3(pos.x + (0.5f * w) + i * w, pos.y, pos.z + j * dv);
                }
                tileCreated.transform.position = tilePos;
                tileCreated.transform.parent = container.transform;
                Tile tileCreatedT = tileCreated.GetComponent<Tile>();
                tileCreatedT.offsetCoordinates = new Vector2(i, j);
                tileCreatedT.cubeCoordinates = HexagonalGrid.GetCubeCoordinates(new Vector2(i, j));
                tileCreated.name = i + ";" + j;
                listTiles.Add(tileCreatedT.cubeCoordinates, tileCreatedT);
                refresh++;
                // Yields after every 11 tiles and at the end of each column, so play-mode
                // generation is spread over frames.
                if (refresh > 10)
                {
                    refresh = 0;
                    yield return new WaitForEndOfFrame();
                }

            }
            yield return new WaitForEndOfFrame();

        }

    }
}
