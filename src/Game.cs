/*
 * Runs a turn-based match between a player team and an enemy team. Update reads the one-shot flags
 * playerTurn and enemyTurn, starts the matching coroutine once and clears the flag. On turn 0 it
 * runs a placement phase instead of a player turn. Each coroutine sets the other flag when it
 * ends, so turns alternate. A player turn is a per-frame state machine for choosing a unit, then
 * an action or a range view. The enemy turn waits on the AI_Enemy component on the same object.
 * Every frame, ShowUnitsLife draws heart rows above the units whose team is listed in ut.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Game : MonoBehaviour {

    public Texture2D attackAction;
    public Texture2D moveAction;
    public Texture2D lifeHeart;
    public Texture2D buttonEndTurn;

    public int actionPoints;
    public int maxActionPoints;

    /// <summary>
    /// Every unit in play; the turn coroutines, ShowUnitsLife and the static CheckIfUnitOnTile all
    /// read it.
    /// </summary>
    public static List<GameObject> allUnits = new List<GameObject>();
    

    /// <summary>
    /// playerTurn and enemyTurn are triggers that Update consumes on the next frame, not lasting
    /// state.
    /// </summary>
    public bool playerTurn;
    public bool enemyTurn;
    public bool enemyTurnOver = true;

    public int turnNumber;
    public string whoTurn;

    public List<GameObject> spawn = new List<GameObject>();
    /// <summary>
    /// Teams whose health hearts are visible; the coroutines replace it to match the current phase.
    /// </summary>
    public List<Unit.Team> ut = new List<Unit.Team>();

    public GameObject moveL;
    public GameObject attackL;

    void Start()
    {
        GetUnits();
    }

    void GetUnits()
    {
        // Replaces the list, so units created before Start and not tagged "unit" are dropped.
        allUnits = GameObject.FindGameObjectsWithTag("unit").ToList();
    }

    void Update()
    {
        
        if (playerTurn == true)
        {
            whoTurn = "PLAYER";

            // turnNumber is 0 only before placement; Spawn raises it to 1 and sets playerTurn
            // again, so the first real turn comes through the branch above.
            if (turnNumber > 0)
            {
                foreach (GameObject u in allUnits)
                {
                    // Each unit must handle this message before its turn starts.
                    u.SendMessage("ResetActions");
                }
                StartCoroutine(StartPlayerTurn());
            }
            else
            {
                StartCoroutine(Spawn());
            }
            playerTurn = false;
        }

        if (enemyTurn == true)
        {
            whoTurn = "ENEMY";
            enemyTurnOver = false;
            StartCoroutine(StartEnemyTurn());
            enemyTurn = false;
        }

        ShowUnitsLife(ut);
    }

    IEnumerator Spawn()
    {
        List<Tile> spawnT = new List<Tile>();

        List<Tile> allT = Grid.listTiles.Values.ToList();

        int c = 0;
        // Yields after every 101 tiles checked, so large grids are scanned across several frames.
        for (int i = 0; i < allT.Count; i++)
        {
            if (allT[i].tile == Tile.onTile.spawnZone)
            {
                spawnT.Add(allT[i]);
            }
            c++;
            if (c > 100)
            {
                c = 0;
                yield return null;
            }
        }

        List<GameObject> spawned = new List<GameObject>();

        // Each prefab takes the spawn tile with the same index, so there must be at least as many
        // spawn tiles as prefabs. Unit stays disabled until placement ends.
        for (int i = 0; i < spawn.Count; i++)
        {
            GameObject go = Instantiate(spawn[i]);
            spawned.Add(go);
            allUnits.Add(go);
            go.GetComponent<Unit>().enabled = false;
            go.transform.position = spawnT[i].transform.position + new Vector3(0, 1, 0);
        }
        
        bool placementDone = false;
        GameObject selectedObject = null;

        GameObject buttonFinish = new GameObject();
        GUITexture buttonFT = buttonFinish.AddComponent<GUITexture>();
        buttonFT.texture = buttonEndTurn;
        float bw = 200;
        float bh = 50;
        buttonFinish.transform.localScale = new Vector3(bw / GlobalInformation.sw, bh / GlobalInformation.sh, 1);
        // The texture is placed in viewport fractions. With bh = 50 its centre is 70 pixels below
        // the top edge, so its top is 45 pixels down, which matches the screen rect used for
        // clicks.
        buttonFinish.transform.position = new Vector3(0.5f, 1 - bh / GlobalInformation.sh - 20 / GlobalInformation.sh, 0);
        Rect buttonFinishRect = new Rect(0.5f * GlobalInformation.sw - 0.5f * bw, 45, bw, bh);

        while (placementDone == false)
        {
            ut = new List<Unit.Team>();
            ut.Add(Unit.Team.player);

            foreach (Tile t in spawnT)
            {
                // Repainting every frame also clears the light-green hover colour set below.
                t.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
            }

            if (buttonFinishRect.Contains(new Vector2(GlobalInformation.mousePosition.x * GlobalInformation.sw, (1 - GlobalInformation.mousePosition.y) * GlobalInformation.sh)))
            {
                if(Input.GetMouseButtonDown(0))
                {
                    placementDone = true;
                }
                buttonFT.color = Color.green;
            }
            else
            {
                buttonFT.color = Color.white;
            }

            if (selectedObject == null)
            {
                if(Input.GetMouseButtonDown(0))
                {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit[] hits = Physics.RaycastAll(ray);
                    for (int j = 0; j < hits.Length; j++)
                    {                  
                        // Only units made by this coroutine can be picked; the grey colour marks
                        // the selection.
                        if (hits[j].collider.tag == "unit" && spawned.Contains(hits[j].collider.gameObject))
                        { 
                            selectedObject = hits[j].collider.gameObject;
                            selectedObject.GetComponent<MeshRenderer>().material.color = Color.gray;
                            yield return null;                                                     
                            break;
                        }                                                                 
                    }
                }
                
            }
            else
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit[] hits = Physics.RaycastAll(ray);
                for (int j = 0; j < hits.Length; j++)
                {
                    // Only the first spawn tile under the ray counts. Clicking it drops the unit 1
                    // unit above the tile and clears the selection.
                    if (hits[j].collider.tag == "tile" && spawnT.Contains(hits[j].collider.gameObject.GetComponent<Tile>()))
                    {
                        hits[j].collider.gameObject.GetComponent<MeshRenderer>().material.color = new Color(0.5f, 1, 0.5f, 1);
                        if(Input.GetMouseButtonDown(0))
                        {
                            selectedObject.transform.position = hits[j].collider.gameObject.transform.position + new Vector3(0,1,0);
                            selectedObject.GetComponent<MeshRenderer>().material.color = Color.white;

                            selectedObject = null;
                        }
                        break;
                    }
                }
            }
            
            yield return null;
        }

        if (selectedObject)
        {
            selectedObject.GetComponent<MeshRenderer>().material.color = Color.white;
        }
        
        Destroy(buttonFinish);
        // Clearing the zone marks returns these tiles to ordinary tiles.
        foreach (Tile t in spawnT)
        {
            t.tile = Tile.onTile.none;
        }
        foreach (GameObject o in spawned)
        {
            o.GetComponent<Unit>().enabled = true;
        }
        turnNumber++;
        playerTurn = true;
        yield return null;
        
    }

    /// <summary>
    /// Shows only the player's hearts while the AI plays, then both teams for the 2-second pause
    /// before control returns to the player.
    /// </summary>
    IEnumerator StartEnemyTurn()
    {
        bool turnOver = false;

        ut = new List<Unit.Team>();
        ut.Add(Unit.Team.player);

        while (turnOver == false)
        {
            Debug.Log("enemyturn");
            // Waits for the whole AI routine to finish, so the loop runs exactly once.
            yield return StartCoroutine(this.GetComponent<AI_Enemy>().GetSolutions());
            turnOver = true;
            yield return null;
        }

        ut = new List<Unit.Team>();
        ut.Add(Unit.Team.player);
        ut.Add(Unit.Team.enemy);

        yield return new WaitForSeconds(2);

        enemyTurnOver = true;
        
        actionPoints = maxActionPoints;
        turnNumber++;
        playerTurn = true;

        int nbE = 0;
        int nbP = 0;
        // Units of any team other than enemy count as player units. A result is only logged and
        // does not stop the game.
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
            Debug.Log("PLAYER WIN!");
        }
        if (nbP == 0)
        {
            Debug.Log("PLAYER LOSE!");
        }
        yield return null;  
    }

    /// <summary>
    /// Each loop pass is one frame. step 0 waits for a click on a unit, step 1 shows the move and
    /// attack menu for a player unit, and step 2 shows an enemy unit's range. Each step returns to
    /// 0 when done. The turn ends on the finish button or when actionPoints reaches 0.
    /// </summary>
    IEnumerator StartPlayerTurn()
    {
        bool turnOver = false;
        int step = 0;
        GameObject unitSelected = null;

        CameraMove.moveCam = true;

        GameObject buttonFinish = new GameObject();
        GUITexture buttonFT = buttonFinish.AddComponent<GUITexture>();
        buttonFT.texture = buttonEndTurn;
        float bw = 200;
        float bh = 50;
        buttonFinish.transform.localScale = new Vector3(bw/GlobalInformation.sw, bh/GlobalInformation.sh,1);
        buttonFinish.transform.position = new Vector3(0.5f, 1- bh/GlobalInformation.sh - 20/GlobalInformation.sh, 0);
        Rect buttonFinishRect = new Rect(0.5f* GlobalInformation.sw - 0.5f * bw,45,bw,bh);
        

        while (turnOver == false)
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
                case 0:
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
                            // The loop does not stop at a match, so if several living units are
                            // under the cursor the last hit decides the unit and the step. Setting
                            // moveTarget makes CameraMove glide to the unit.
                            for (int i = 0; i < hits.Length; i++)
                            {
                                if (hits[i].collider.tag == "unit" && hits[i].collider.gameObject.GetComponent<Unit>().dead == false)
                                {
                                    if (hits[i].collider.gameObject.GetComponent<Unit>().team == Unit.Team.player)
                                    {
                                        unitSelected = hits[i].collider.gameObject;
                                        CameraMove.target = unitSelected.transform.position;
                                        CameraMove.moveTarget = true;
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

                case 1:
                    ut = new List<Unit.Team>();
                    ut.Add(Unit.Team.enemy);
                    CameraMove.moveCam = false;
                    // Each frame returns the hovered icon: 0 for none, 1 for move, 2 for attack. A
                    // click outside both icons cancels back to step 0.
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
                            // The loop is suspended until the unit's move finishes. Only then is
                            // the action point spent.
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

                case 2:
                    CameraMove.moveCam = false;
                    // The range view waits until the Unit coroutine ends, and it costs no action
                    // point.
                    yield return StartCoroutine(unitSelected.GetComponent<Unit>().StartC("ShowRange"));
                    step = 0;         
                    break;

            }

            yield return null;
        }
        ShowUnitsLife(ut);
        Destroy(buttonFinish);

        yield return new WaitForSeconds(2);
        
        actionPoints = maxActionPoints;
        // The next Update starts the enemy turn.
        enemyTurn = true;
        CameraMove.moveCam = true;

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
            Debug.Log("PLAYER WIN!");
        }
        if (nbP == 0)
        {
            Debug.Log("PLAYER LOSE!");
        }
        yield return null;
    }
    
    /// <summary>
    /// For each unit, the heart row is shown when its team is in ut and turned transparent
    /// otherwise.
    /// </summary>
    public void ShowUnitsLife(List<Unit.Team> ut)
    {
        foreach (GameObject u in allUnits)
        {
            bool visible = false;
            for(int i = 0; i < ut.Count;i++)
            {
                if(u.GetComponent<Unit>().team == ut[i])
                {
                    visible = true;
                    break;
                }
            }
            

            int actual, max;
            int[] life = u.GetComponent<Unit>().GetLife();
            actual = life[0];
            max = life[1];
            
            // Hearts are built once, on the first call, one per point of maximum life; a later
            // change to the maximum does not change their count.
            if(u.GetComponent<Unit>().hLife.Count == 0)
            {
                for (int j = 0; j < max; j++)
                {
                    GameObject hr = new GameObject();
                    GUITexture hrGUIT = hr.AddComponent<GUITexture>();
                    hrGUIT.texture = lifeHeart;

                    hr.transform.localScale = new Vector3((0.04f*GlobalInformation.ratio), 0.04f, 1);
                    hr.name = u.name + "_h";

                    u.GetComponent<Unit>().hLife.Add(hr);
                }
            }

            // The unit's screen position in pixels is converted to viewport fractions for
            // GUITexture, then raised by 0.03 so the row sits above the unit.
            Vector3 cam = Camera.main.WorldToScreenPoint(u.transform.position);
            cam.x = cam.x / GlobalInformation.sw;
            cam.y = (cam.y / GlobalInformation.sh) + 0.03f;
            cam.z = 0;

            for(int i = 0; i < u.GetComponent<Unit>().hLife.Count; i++)
            {
                GameObject hr = u.GetComponent<Unit>().hLife[i];
                GUITexture hrGUIT = hr.GetComponent<GUITexture>();

                if (visible)
                {
                    float size = (hrGUIT.texture.width * 0.06f) / GlobalInformation.sw;
                    // This centres the row on the unit. With max = 3, hearts 0, 1 and 2 sit at -1,
                    // 0 and +1 heart widths.
                    float w = max * size / 2 + size * 0.5f;
                    w -= (max - i) * size;
                    hr.transform.position = cam + new Vector3(w, 0, 0);

                    // Fills from the right. With max = 3 and actual = 2, heart 0 stays white and
                    // hearts 1 and 2 turn red.
                    if (max - i <= actual)
                    {
                        hrGUIT.color = Color.red;
                    }
                    else
                    {
                        hrGUIT.color = Color.white;
                    }

                }
                else
                {
                    hrGUIT.color = new Color(0, 0, 0, 0);
                }  
            }
        }
    }

    void StopShowAction()
    {
        GUITexture moveLGUIT = moveL.GetComponent<GUITexture>();
        GUITexture attackLGUIT = attackL.GetComponent<GUITexture>();
        // A zero-alpha colour hides the icons but keeps them for the next ShowUnitAction.
        moveLGUIT.color = new Color(0, 0, 0, 0);
        attackLGUIT.color = new Color(0, 0, 0, 0);
    }


    /// <summary>
    /// Creates the two action icons the first time it is needed, colours them by availability and
    /// hover, and returns which one the mouse is over.
    /// </summary>
    public int ShowUnitAction(GameObject go)
    {


        if(moveL == null)
        {
            moveL = new GameObject();
            moveL.name = "logo_move";
            moveL.AddComponent<GUITexture>().texture = moveAction;

            moveL.transform.localScale = new Vector3( 0.15f * GlobalInformation.ratio, 0.15f, 1);
        }
        

        if(attackL == null)
        {
            attackL = new GameObject();
            attackL.name = "logo_attack";
            attackL.AddComponent<GUITexture>().texture = attackAction;

            attackL.transform.localScale = new Vector3(0.15f * GlobalInformation.ratio, 0.15f, 1);
        }


        // GetActions returns two flags: move first, then attack.
        bool[] actionsPossible = go.GetComponent<Unit>().GetActions();

        bool move = actionsPossible[0];
        bool attack = actionsPossible[1];

        GUITexture moveLGUIT = moveL.GetComponent<GUITexture>();
        GUITexture attackLGUIT = attackL.GetComponent<GUITexture>();
        
        moveL.transform.position = new Vector3(0.25f, 0.4f, 0);
        int action = 0;

        float wlmax = (0.15f * GlobalInformation.sh);
        // The icons sit at viewport height 0.4, which is 0.6 of the screen down in top-down GUI
        // pixels. With sh = 1000, each hit area is a 150-pixel square centred 600 pixels from the
        // top.
        Rect moveLRect = new Rect((0.25f*GlobalInformation.sw) - wlmax / 2, (0.6f*GlobalInformation.sh) - wlmax / 2, wlmax, wlmax);
        Rect attackLRect = new Rect((0.75f * GlobalInformation.sw) - wlmax / 2, (0.6f * GlobalInformation.sh) - wlmax / 2, wlmax, wlmax);

        if (move)
        {
            if (moveLRect.Contains(new Vector2(GlobalInformation.mousePosition.x * GlobalInformation.sw ,(1f - GlobalInformation.mousePosition.y) * GlobalInformation.sh)))
            {
                moveLGUIT.color = Color.green;   
                action = 1;             
            }
            else
            {
                moveLGUIT.color = Color.white;
            }
        }
        else
        {
            // An unavailable action turns red and never sets action, so clicking it acts like
            // clicking outside.
            moveLGUIT.color = Color.red;
        }

        attackL.transform.position = new Vector3(0.75f, 0.4f, 0);

        if (attack)
        {
            if (attackLRect.Contains(new Vector2(GlobalInformation.mousePosition.x * GlobalInformation.sw, (1f - GlobalInformation.mousePosition.y) * GlobalInformation.sh)))
            {
                attackLGUIT.color = Color.green;
                // Attack is tested after move, so it wins if both hit areas contain the mouse.
                action = 2;
            }
            else
            {
                attackLGUIT.color = Color.white;
            }
        }
        else
        {
            attackLGUIT.color = Color.red;
        }

        return action;
    }

    /// <summary>
    /// Linear search that returns the first unit standing on t, or null if none is.
    /// </summary>
    public static GameObject CheckIfUnitOnTile(Tile t)
    {
        foreach (GameObject u in allUnits)
        {
            if (u.GetComponent<Unit>().tile == t)
            {
                return u;
            }
        }
        return null;
    }

    void OnGUI()
    {
        GUI.skin.box.fontSize = 20;
        GUI.skin.box.alignment = TextAnchor.MiddleCenter;
        // Displays, for example, "(2) ENEMY TURN: 3": the turn number, whose turn it is and the
        // action points left.
        string str = "(" + turnNumber + ") " + whoTurn + " TURN: " + actionPoints;
        GUI.Box(new Rect((GlobalInformation.sw/2) - 100, 0, 200, 40), str);
    }
}
