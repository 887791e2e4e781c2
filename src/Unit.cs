/*
 * Holds the shared state of a board unit: health, action flags, combat numbers, team and the tile
 * it stands on, plus coroutines that move, highlight and remove it. On Start it finds its tile by
 * casting a ray downward and marks that tile occupied, and Update starts the death sequence once
 * life falls to zero. Tile occupancy is kept by setting tile.tile to unit or none whenever the
 * unit arrives, leaves or dies. Turn logic starts named coroutines through StartC and StartAIC,
 * which wait a frame first, and the range helpers recolor tiles on the hex grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Unit : MonoBehaviour
{
    public enum Team {player, enemy};
    public int life;
    public int maxLife;
    /// <summary>
    /// Life display objects; Dead destroys them and empties the list.
    /// </summary>
    public List<GameObject> hLife = new List<GameObject>();
    public bool dead;
    public AnimationClip death;

    public bool canMove;

    public bool canAttack;

    public bool cancelAction;

    public List<GameObject> actions = new List<GameObject>();

    public int damage;

    public int range;

    public Team team;

    public int movement;

    /// <summary>
    /// Returns a new two-element array, index 0 canMove and 1 canAttack; changing it does not touch
    /// the unit.
    /// </summary>
    public bool[] GetActions()
    {
        bool[] a = new bool[2];
        a[0] = canMove;
        a[1] = canAttack;
        return a;
    }

    /// <summary>
    /// Returns a new array, index 0 life and 1 maxLife.
    /// </summary>
    public int[] GetLife()
    {
        int[] a = new int[2];
        a[0] = life;
        a[1] = maxLife;
        return a;
    }

    #region Battle

    /// <summary>
    /// life can drop to zero or below here; Update notices on the next frame and starts Dead.
    /// </summary>
    public void TakeDamage(int d)
    {
		PartList.Instance.PartDamage(d, transform.position);
        life -= d;
    }

    /// <summary>
    /// Starting by name lets callers run IEnumerator methods such as a subclass's Move or Attack;
    /// the first yield puts the named coroutine one frame later, so a click from the calling frame
    /// is not also read by its own GetMouseButtonDown check.
    /// </summary>
    public IEnumerator StartC(string c)
    {
        yield return null;
        yield return StartCoroutine(c);
    }


    /// <summary>
    /// Union of the movement tiles and every tile within range of any of them; a fringe tile near
    /// several movement tiles is appended once for each, so the list can hold duplicates.
    /// </summary>
    public List<Tile> GetRangeAction()
    {
        List<Tile> all = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);
        List<Tile> allR = new List<Tile>();
        foreach (Tile t in all)
        {
            List<Tile> cT = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(t.cubeCoordinates, range));
            foreach (Tile t2 in cT)
            {
                if (!all.Contains(t2))
                {
                    allR.Add(t2);
                }
            }
        }
        all.AddRange(allR);
        return all;
    }

    /// <summary>
    /// Paints the same two sets as GetRangeAction every frame until a click, then resets them to
    /// white; the unit's own tile is never repainted.
    /// </summary>
    IEnumerator ShowRange()
    {
        bool showRange = false;
        List<Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);
        List<Tile> lt2 = new List<Tile>();
        foreach (Tile t in lt)
        {
            List<Tile> cT = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(t.cubeCoordinates, range));
            foreach (Tile t2 in cT)
            {
                if (!lt.Contains(t2))
                {
                    lt2.Add(t2);
                }
            }
        }

        while (!showRange)
        {
            foreach (Tile t in lt)
            {
                if (t != tile)
                {
                    t.gameObject.GetComponent<MeshRenderer>().material.color = new Color(0.55f, 0.25f, 0.25f, 1);
                }
            }
            foreach (Tile t2 in lt2)
            {
                if (t2 != tile)
                {
                    t2.gameObject.GetComponent<MeshRenderer>().material.color = new Color(0.85f, 0.55f, 0.55f, 1);
                }
            }
            if (Input.GetMouseButtonDown(0))
            {
                foreach (Tile t in lt)
                {
                    if (t != tile)
                    {
                        t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
                    }
                }
                foreach (Tile t2 in lt2)
                {
                    if (t2 != tile)
                    {
                        t2.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
                    }
                }
                showRange = true;
            }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// One-shot form of the painting in ShowRange: movement tiles dark red, the attack fringe light
    /// red.
    /// </summary>
    public void ColorRange()
    {
        List<Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);
        List<Tile> lt2 = new List<Tile>();
        foreach (Tile t in lt)
        {
            List<Tile> cT = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(t.cubeCoordinates, range));
            foreach (Tile t2 in cT)
            {
                if (!lt.Contains(t2))
                {
                    lt2.Add(t2);
                }
            }
        }
        foreach (Tile t in lt)
        {
            if (t != tile)
            {
                t.gameObject.GetComponent<MeshRenderer>().material.color = new Color(0.55f, 0.25f, 0.25f, 1);
            }
        }
        foreach (Tile t2 in lt2)
        {
            if (t2 != tile)
            {
                t2.gameObject.GetComponent<MeshRenderer>().material.color = new Color(0.85f, 0.55f, 0.55f, 1);
            }
        }
    }

    /// <summary>
    /// Recomputes the sets from the current tile, movement and range, so it clears exactly what
    /// ColorRange painted only if none of these changed in between.
    /// </summary>
    public void UncolorRange()
    {
        List<Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);
        List<Tile> lt2 = new List<Tile>();
        foreach (Tile t in lt)
        {
            List<Tile> cT = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(t.cubeCoordinates, range));
            foreach (Tile t2 in cT)
            {
                if (!lt.Contains(t2))
                {
                    lt2.Add(t2);
                }
            }
        }
        foreach (Tile t in lt)
        {
            if (t != tile)
            {
                t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
            }
        }
        foreach (Tile t2 in lt2)
        {
            if (t2 != tile)
            {
                t2.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
            }
        }
    }


    /// <summary>
    /// StopCoroutine with a string stops coroutines started by name, as StartC and StartAIC start
    /// theirs.
    /// </summary>
    public void StopC(string c)
    {
        StopCoroutine(c);
    }

    #endregion

    #region Position

	/// <summary>
	/// World units per second in the slide coroutines.
	/// </summary>
	public int moveSpeed;
    public Tile tile; // On quel case est ce personnage ? 
	void Start()
	{	
        GetTile();
	}
    
    /// <summary>
    /// If several tiles are hit below the unit, the last in the hit array wins; the unit is then
    /// lifted localScale.x + 0.5 above it, and with no hit tile stays unchanged.
    /// </summary>
    void GetTile()
    {
        RaycastHit[] hits;
        hits = Physics.RaycastAll(transform.position, Vector3.down);
        for (int i = 0; i < hits.Length; i++)
        {
            // check if it is a tile
            if (hits[i].collider.tag == "tile")
            {
                tile = hits[i].collider.gameObject.GetComponent<Tile>();
                tile.tile = Tile.onTile.unit;
                transform.position = tile.transform.position + new Vector3(0, transform.localScale.x + 0.5f, 0);
            }
        }
    }
    #endregion

    #region Logics

    /// <summary>
    /// The dead flag makes the death sequence start once only, even though life stays at or below
    /// zero.
    /// </summary>
    void Update()
    {
        if (!dead)
        {
            if (life <= 0)
            {
                dead = true;
                StartCoroutine(Dead());
            }
        }
    }


    /// <summary>
    /// Runs one second after death is detected, removes the unit from Game.allUnits and frees its
    /// tile.
    /// </summary>
    IEnumerator Dead()
    {
        yield return new WaitForSeconds(1);

        // Dont print life
        foreach (GameObject h in hLife)
        {
            Destroy(h);
        }
        hLife = new List<GameObject>();

        // Remove from unit list
        Game.allUnits.Remove(this.gameObject);
        tile.tile = Tile.onTile.none;

        // Make object go down
        GameObject parent = new GameObject();
        // A new pivot 0.9 * localScale.x below the unit becomes its parent, so the death clip's
        // transform curves play relative to that pivot.
        parent.transform.position = transform.position;
        parent.transform.position += new Vector3(0, -transform.localScale.x + (transform.localScale.x * 0.1f), 0);
        parent.transform.rotation = transform.rotation;
        transform.parent = parent.transform;

        // Launch Dead Animation
        gameObject.AddComponent<Animation>();
        animation.clip = death;
        animation.AddClip(death, "death");
        animation.Play("death");
        yield return null;
    }


    /// <summary>
    /// Same one-frame delay as StartC, passing o as the coroutine's argument.
    /// </summary>
    public IEnumerator StartAIC(string c, GameObject o)
    {
        yield return null;
        yield return StartCoroutine(c, o);
    }

    /// <summary>
    /// Slides to o, which must carry a Tile, in distance / moveSpeed seconds and moves tile
    /// occupancy; unlike Knight.Move it leaves canMove unchanged.
    /// </summary>
    IEnumerator MoveTo(GameObject o)
    {
        bool pointReach = false;
        Vector3 lookAt = new Vector3(o.transform.position.x, transform.position.y, o.transform.position.z);
        transform.LookAt(lookAt);
        Vector3 beginning = new Vector3(transform.position.x, transform.position.y, transform.position.z);
        float tl = 0.0f;
        while (!pointReach)
        {
            tl += Time.deltaTime * (moveSpeed / Vector3.Distance(beginning, lookAt));
            if (tl < 1)
            {
                transform.position = Vector3.Lerp(beginning, lookAt, tl);
            }
            else
            {
                tl = 1;
                transform.position = Vector3.Lerp(beginning, lookAt, tl);
                tile.tile = Tile.onTile.none;
                tile = o.GetComponent<Tile>();
                tile.tile = Tile.onTile.unit;
                pointReach = true;
            }
            yield return null;
        }
        yield return null;
    }

	#endregion
}
