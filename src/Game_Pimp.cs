/*
 * Runs a hex-grid tactics match: a setup phase, then enemy and player turns that alternate, with
 * waves of spawned units. Update watches the inherited playerTurn and enemyTurn flags and clears
 * each one in the frame it is seen, so each raised flag starts exactly one coroutine. Turn 0 runs
 * PlaceElements, where the player moves units and obstacles. The first Spawn follows, then the
 * enemy moves first. StartEnemyTurn waits on AI_Enemy and then raises playerTurn. StartPlayerTurn
 * spends action points and then raises enemyTurn. After either side's turn, allUnits is counted by
 * team to decide whether the next wave spawns or the menu opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Game_Pimp : Game
{
    /// <summary>
    /// Texture for the finish button shown during PlaceElements.
    /// </summary>
    public Texture2D buttonTest;
    /// <summary>
    /// Current wave number. Spawn creates every spawn[i] whose spawnI[i] equals it. It is raised by
    /// one when a side's turn ends with no enemy left, up to 3.
    /// </summary>
    public int spawnIndex = 0;
    /// <summary>
    /// Wave number of each entry of spawn, matched by index. The same index also picks spawnT[i],
    /// so every entry spawned needs a spawn-zone tile at that index.
    /// </summary>
    public List<int> spawnI = new List<int>();
    // The spawn-zone tiles, gathered by the first Spawn and kept for the later waves.
    List<Tile> spawnT = new List<Tile>();
    void Start()
    {
        // Units that exist at start are collected here; Spawn appends the units it creates later.
        GetUnits();
    }

    void GetUnits()
    {
        // Replaces allUnits with every object tagged "unit" at the time of the call.
        allUnits = GameObject.FindGameObjectsWithTag("unit").ToList();
    }

    void Update()
    {
        if (playerTurn)
        {
            whoTurn = "PLAYER";
            // turnNumber is 0 only before setup ends, so the first player turn becomes the
            // placement phase instead of a normal turn.
            if (turnNumber > 0)
            {
                foreach (GameObject u in allUnits)
                {
                    // Each unit gets ResetActions before the player's turn starts, turnNumber
                    // above 0 only.
                    u.SendMessage("ResetActions");
                }
                StartCoroutine(StartPlayerTurn());
            }
            else
            {
                // An empty whoTurn hides the turn banner in OnGUI while placement runs.
                whoTurn = string.Empty;
                StartCoroutine(PlaceElements());

            }
            playerTurn = false;
        }

        if (enemyTurn)
        {
            whoTurn = "ENEMY";
            // Cleared here and set back to true by StartEnemyTurn once the AI and its 2-second
            // pause are done.
            enemyTurnOver = false;
            StartCoroutine(StartEnemyTurn());
            enemyTurn = false;
        }
        // Called every frame with ut, the team list that the turn coroutines swap as the phase
        // changes.
        ShowUnitsLife(ut);
    }

    /// <summary>
    /// Placement phase: gathers free tiles, shows a message, then lets the player click an object
    /// and then a free tile until the finish button is pressed. Spawn runs after that, then the
    /// enemy takes turn 1.
    /// </summary>
    IEnumerator PlaceElements()
    {
        List<Tile> freeT = new List<Tile>();
        List<Tile> allT = Grid.listTiles.Values.ToList();
        yield return allT;
        // Yields one frame each time the counter passes 100, so the scan is spread over frames.
        // With 250 tiles it pauses after tiles 101 and 202.
        int chargeBefore = 0;
        for (int i = 0; i < allT.Count; i++)
        {
            if (allT[i].tile == Tile.onTile.none)
            {
                freeT.Add(allT[i]);
            }
            chargeBefore++;
            if (chargeBefore > 100)
            {
                chargeBefore = 0;
                yield return null;
            }
        }

        UI_Tools.Write(this.gameObject, "You can move obstacles and units in order to prepare the defense of your fortress!", new Vector3(GlobalInformation.sw / 2f, GlobalInformation.sh / 2f, 0), 8);
        // The placement loop starts only after this 8-second wait.
        yield return new WaitForSeconds(8f);

        GameObject selectedObject = null;
        bool placeDone = false;
        GameObject buttonFinish = new GameObject();
        GUITexture buttonFT = buttonFinish.AddComponent<GUITexture>();
        buttonFT.texture = buttonTest;
        float bw = 200;
        float bh = 50;
        // The button is 200 by 50 pixels, given as a fraction of the screen so the GUITexture
        // scales with it.
        buttonFinish.transform.localScale = new Vector3(bw / GlobalInformation.sw, bh / GlobalInformation.sh, 1f);
        buttonFinish.transform.position = new Vector3(0.5f, 1 - bh / GlobalInformation.sh - 20 / GlobalInformation.sh, 0);
        // Hit area in pixels, measured from the top of the screen. On a 1920-wide screen it spans
        // x 860 to 1060 and y 45 to 95.
        Rect buttonFinishRect = new Rect(0.5f * GlobalInformation.sw - bw * 0.5f, 45, bw, bh);
        while (!placeDone)
        {
            // The stored mouse position is normalized with y from the bottom. It is scaled back to
            // pixels and y is flipped to match the Rect. At (0.5, 0.94) on 1920x1080 this gives
            // (960, 64.8), which is inside the button.
            if (buttonFinishRect.Contains(new Vector2(GlobalInformation.mousePosition.x * GlobalInformation.sw, (1 - GlobalInformation.mousePosition.y) * GlobalInformation.sh)))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    placeDone = true;
                }
                buttonFT.color = Color.green;
            }
            else
            {
                buttonFT.color = Color.white;
            }
            // Two-click selection: with nothing held, a click picks an object; with an object
            // held, a click on a free tile places it.
            if (!selectedObject)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit[] hits = Physics.RaycastAll(ray);
                    for (int i = 0; i < hits.Length; i++)
                    {
                        // The first hit in the returned array that is tagged unit or obstacle is
                        // taken. A unit is raised by 1 as a mark and an obstacle turns gray.
                        if (hits[i].collider.tag == "unit")
                        {
                            selectedObject = hits[i].collider.gameObject;
                            selectedObject.transform.position += new Vector3(0, 1, 0);
                            break;
                        }
                        else if (hits[i].collider.tag == "obstacle")
                        {
                            selectedObject = hits[i].collider.gameObject;
                            selectedObject.GetComponent<MeshRenderer>().material.color = Color.gray;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Free tiles are painted green every frame while an object is held.
                foreach (Tile t in freeT)
                {
                    t.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
                }
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit[] hits = Physics.RaycastAll(ray);
                for (int i = 0; i < hits.Length; i++)
                {
                    // Only tiles still in freeT are accepted. The break stops at the first such
                    // tile, so one click moves the object only once.
                    if (hits[i].collider.tag == "tile" && freeT.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
                    {
                        if (Input.GetMouseButtonDown(0))
                        {
                            if (selectedObject.GetComponent<Obstacle>())
                            {
                                // Swapping the lists keeps freeT equal to the set of free tiles:
                                // the vacated tile becomes a target and the new one stops being
                                // one.
                                freeT.Add(selectedObject.GetComponent<Obstacle>().tile);
                                freeT.Remove(hits[i].collider.gameObject.GetComponent<Tile>());

                                // Tile states change before the two-frame wait, and the colors
                                // change after it.
                                selectedObject.GetComponent<Obstacle>().tile.tile = Tile.onTile.none;
                                hits[i].collider.gameObject.GetComponent<Tile>().tile = Tile.onTile.obstacle;

                                yield return null;
                                yield return null;

                                // The old tile turns green as a free target again, and the new
                                // tile turns black as occupied.
                                selectedObject.GetComponent<Obstacle>().tile.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
                                hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.black;

                                // The obstacle's tile reference is moved only now, because the
                                // lines above still reach the old tile through it.
                                selectedObject.GetComponent<Obstacle>().tile = hits[i].collider.gameObject.GetComponent<Tile>();
                                selectedObject.transform.position = hits[i].collider.gameObject.transform.position;
                                selectedObject.GetComponent<MeshRenderer>().material.color = Color.black;
                                selectedObject = null;
                            }
                            else
                            {
                                // Units move without changing any tile state, so a unit's tile
                                // stays free in freeT.
                                selectedObject.transform.position = hits[i].collider.gameObject.transform.position + new Vector3(0, 1, 0);
                                selectedObject = null;
                            }
                        }
                        break;
                    }
                }
            }

            yield return null;
        }

        // Placement colors are cleared on the free tiles. Tiles holding obstacles stay black.
        foreach (Tile t in freeT)
        {
            t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
        }
        // Restores the color of an object still held when the finish button was pressed.
        if (selectedObject)
        {
            if (selectedObject.GetComponent<Obstacle>())
            {
                selectedObject.GetComponent<MeshRenderer>().material.color = Color.black;
            }
            else
            {
                selectedObject.GetComponent<MeshRenderer>().material.color = Color.white;
            }
        }

        Destroy(buttonFinish);
        foreach (GameObject u in allUnits)
        {
            // Units start acting only after placement ends.
            u.GetComponent<Unit>().enabled = true;
        }
        // Waits for the first wave to stand before turn 1 is given to the enemy.
        yield return StartCoroutine(Spawn());
        turnNumber++;
        enemyTurn = true;
    }

    /// <summary>
    /// Instantiates the wave selected by spawnIndex on spawn-zone tiles, then turns those zones
    /// into free tiles.
    /// </summary>
    IEnumerator Spawn()
    {
        List<Tile> allT = Grid.listTiles.Values.ToList();
        int chargeBefore = 0;
        for (int i = 0; i < allT.Count; i++)
        {
            if (allT[i].tile == Tile.onTile.spawnZone)
            {
                spawnT.Add(allT[i]);
            }
            chargeBefore++;
            if (chargeBefore > 100)
            {
                chargeBefore = 0;
                yield return null;
            }
        }
        List<GameObject> spawned = new List<GameObject>();
        for (int i = 0; i < spawnI.Count; i++)
        {
            // With spawnI = {0,0,1}, wave 0 puts spawn[0] on spawnT[0] and spawn[1] on spawnT[1],
            // and wave 1 puts spawn[2] on spawnT[2].
            if (spawnI[i] == spawnIndex)
            {
                GameObject o = (GameObject)Instantiate(spawn[i]);
                spawned.Add(o);
                allUnits.Add(o);
                // The Unit component stays off while the wave is placed and is turned back on for
                // all of them at 238.
                o.GetComponent<Unit>().enabled = false;
                // Set 1 above the tile, the same height used for units during placement.
                o.transform.position = spawnT[i].transform.position + new Vector3(0, 1, 0);
            }
        }
        foreach (Tile t in spawnT)
        {
            // Spawn zones are cleared after use; later waves find their tiles still in spawnT.
            t.tile = Tile.onTile.none;
        }
        foreach (GameObject o in spawned)
        {
            o.GetComponent<Unit>().enabled = true;
        }

        yield return null;
    }
    /// <summary>
    /// Enemy turn: only the player team is in ut while the AI works, then both teams. Afterwards
    /// action points are refilled, control passes to the player, and the end-of-match check runs.
    /// </summary>
    IEnumerator StartEnemyTurn()
    {
        bool turnOver = false;
        ut = new List<Unit.Team>();
        ut.Add(Unit.Team.player);

        // The loop body runs once, since turnOver is set right after the AI finishes.
        while (!turnOver)
        {

            Debug.Log("enemyturn");
            // Needs an AI_Enemy component on this same GameObject. The turn waits until its
            // GetSolutions coroutine ends.
            yield return StartCoroutine(GetComponent<AI_Enemy>().GetSolutions());
            turnOver = true;
            yield return null;
        }
        ut = new List<Unit.Team>();
        ut.Add(Unit.Team.player);
        ut.Add(Unit.Team.enemy);
        yield return new WaitForSeconds(2f);
        enemyTurnOver = true;
        actionPoints = maxActionPoints;

        // turnNumber rises at the end of setup and after each enemy turn. So setup ends at 1, the
        // enemy plays "(1)", and the next player turn shows "(2)".
        turnNumber++;
        playerTurn = true;
        int nbE = 0;
        int nbP = 0;
        // Every entry of allUnits is counted. Anything not on the enemy team counts as player, and
        // the dead flag is not read here.
        foreach (GameObject u in allUnits)
        {
            if (u.GetComponent<Unit>().team == Unit.Team.enemy)
            {
                nbE++;
            }
            else
            {
                nbP++;
            }
        }
        if (nbE == 0)
        {
            // Waves 0 to 3 are available. Clearing wave 3 opens the menu instead of spawning
            // another.
            if (spawnIndex < 3)
            {
                spawnIndex++;
                // The player turn set above waits until the new wave stands.
                playerTurn = false;
                yield return StartCoroutine(Spawn());
                playerTurn = true;
            }
            else
            {
                FindObjectOfType<MainMenu>().showMenu = true;
            }
            Debug.Log("PLAYER WIN!");
        }
        if (nbP == 0)
        {
            // Losing opens the menu and leaves playerTurn false, so no further player turn starts.
            FindObjectOfType<MainMenu>().showMenu = true;
            playerTurn = false;
            Debug.Log("PLAYER LOSE!");
        }
        yield return null;
    }



    /// <summary>
    /// Player turn as a per-frame state machine. Step 0 selects a unit, step 1 picks a move or an
    /// attack for a player unit, and step 2 shows another team's unit's range. It ends on the
    /// button or when action points reach 0, then runs the same end-of-match check as the enemy
    /// turn.
    /// </summary>
    IEnumerator StartPlayerTurn()
    {
        bool turnOver = false;
        int step = 0;
        GameObject unitSelected = null;
        CameraMove.moveCam = true;
        GameObject buttonFinish = new GameObject();
        GUITexture buttonFT = buttonFinish.AddComponent<GUITexture>();
        // buttonEndTurn is inherited. The button geometry and hit test match those of
        // PlaceElements.
        buttonFT.texture = buttonEndTurn;
        float bw = 200;
        float bh = 50;
        buttonFinish.transform.localScale = new Vector3(bw / GlobalInformation.sw, bh / GlobalInformation.sh, 1f);
        buttonFinish.transform.position = new Vector3(0.5f, 1 - bh / GlobalInformation.sh - 20 / GlobalInformation.sh, 0);
        Rect buttonFinishRect = new Rect(0.5f * GlobalInformation.sw - bw * 0.5f, 45, bw, bh);
        while (!turnOver)
        {
            if (buttonFinishRect.Contains(new Vector2(GlobalInformation.mousePosition.x * GlobalInformation.sw, (1 - GlobalInformation.mousePosition.y) * GlobalInformation.sh)))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    turnOver = true;
                }
                buttonFT.color = Color.green;
            }
            else
            {
                buttonFT.color = Color.white;
            }
            switch (step)
            {
                // Select Unit 
                case 0:
                    // With no points left the loop ends at its next check, without a click.
                    if (actionPoints == 0)
                    {
                        turnOver = true;
                        CameraMove.moveCam = false;
                    }
                    else
                    {
                        ut = new List<Unit.Team>();
                        ut.Add(Unit.Team.enemy);
                        ut.Add(Unit.Team.player);
                        CameraMove.moveCam = true;
                        if (Input.GetMouseButtonDown(0))
                        {
                            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                            RaycastHit[] hits = Physics.RaycastAll(ray);
                            // There is no break, so when several live units are hit, the last one
                            // in the array is selected.
                            for (int i = 0; i < hits.Length; i++)
                            {
                                if (hits[i].collider.tag == "unit" && !hits[i].collider.gameObject.GetComponent<Unit>().dead)
                                {
                                    if (hits[i].collider.gameObject.GetComponent<Unit>().team == Unit.Team.player)
                                    {
                                        unitSelected = hits[i].collider.gameObject;
                                        CameraMove.target = unitSelected.transform.position;
                                        CameraMove.moveTarget = true;
                                        // Player units go to the action menu and other teams'
                                        // units go to range display.
                                        step = 1;
                                    }
                                    else
                                    {
                                        unitSelected = hits[i].collider.gameObject;
                                        CameraMove.target = unitSelected.transform.position;
                                        CameraMove.moveTarget = true;
                                        step = 2;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Unit move or attack;
                case 1:
                    ut = new List<Unit.Team>();
                    ut.Add(Unit.Team.enemy);

                    CameraMove.moveCam = false;

                    // ShowUnitAction runs every frame and its result is read only on a click. 0
                    // cancels, 1 moves, 2 attacks, and any other value ignores the click.
                    int actionSelected = ShowUnitAction(unitSelected);
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (actionSelected == 0)
                        {
                            StopShowAction();
                            step = 0;
                        }
                        else if (actionSelected == 1)
                        {
                            StopShowAction();
                            // The point is spent only after the unit's Move coroutine finishes; a
                            // cancel spends none.
                            yield return StartCoroutine(unitSelected.GetComponent<Unit>().StartC("Move"));
                            step = 0;
                            actionPoints -= 1;
                        }
                        else if (actionSelected == 2)
                        {

                            StopShowAction();
                            yield return StartCoroutine(unitSelected.GetComponent<Unit>().StartC("Attack"));
                            step = 0;
                            actionPoints -= 1;
                        }
                    }
                    break;
                // Show other unit info
                case 2:
                    CameraMove.moveCam = false;
                    // Showing a range costs no action point and returns to selection once
                    // ShowRange ends.
                    yield return StartCoroutine(unitSelected.GetComponent<Unit>().StartC("ShowRange"));
                    step = 0;
                    
                    break;

            }
            // One pass of the state machine per frame.
            yield return null;
        }
        ShowUnitsLife(ut);
        Destroy(buttonFinish);
        yield return new WaitForSeconds(2f);

        // Refilled here and again at the end of the enemy turn, so the banner shows full points
        // during the enemy turn too.
        actionPoints = maxActionPoints;

        enemyTurn = true;

        CameraMove.moveCam = true;

        // Same end-of-match count as StartEnemyTurn, with the roles of the two turn flags swapped.
        int nbE = 0;
        int nbP = 0;
        foreach (GameObject u in allUnits)
        {
            if (u.GetComponent<Unit>().team == Unit.Team.enemy)
            {
                nbE++;
            }
            else
            {
                nbP++;
            }
        }
        if (nbE == 0)
        {
            if (spawnIndex < 3)
            {
                spawnIndex++;
                // The enemy turn set above waits until the new wave stands.
                enemyTurn = false;
                yield return StartCoroutine(Spawn());
                enemyTurn = true;
            }
            else
            {
                FindObjectOfType<MainMenu>().showMenu = true;
            }
            Debug.Log("PLAYER WIN!");
        }
        if (nbP == 0)
        {
            FindObjectOfType<MainMenu>().showMenu = true;
            // Leaves enemyTurn false so no further turn starts after a loss.
            enemyTurn = false;
            Debug.Log("PLAYER LOSE!");
        }
        yield return null;
    }

    /// <summary>
    /// Hides the move and attack indicators by giving their GUITextures fully transparent black.
    /// </summary>
    void StopShowAction()
    {
        moveL.GetComponent<GUITexture>().color = new Color(0, 0, 0, 0);
        attackL.GetComponent<GUITexture>().color = new Color(0, 0, 0, 0);
    }

    void OnGUI()
    {
        GUI.skin.box.fontSize = 20;
        GUI.skin.box.alignment = TextAnchor.MiddleCenter;
        if (whoTurn != string.Empty)
        GUI.Box(new Rect(GlobalInformation.sw / 2f - 100, 0, 200, 40), "(" + turnNumber + ") " + whoTurn + " TURN: " + actionPoints);
    }
}
