/*
 * Runs a unit's turn actions on the hex grid: choosing a tile to move to, choosing a tile to
 * attack, and a timed ring mini-game that decides the damage dealt. Attack and Move are coroutines
 * that repaint in-range tiles each frame, follow the mouse with a raycast and wait for a left
 * click. A click off any valid tile cancels the action and increments the Game's actionPoints. A
 * confirmed attack waits on SlashMove, which runs three click-then-drag rounds, turns the summed
 * timing penalty into damage and stores it through SendResult. The static tuto flag is shared by
 * every instance and picks which branch of the mini-game runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A unit whose attack damage comes from how well the player times the slash rounds rather than
/// from a plain random roll.
/// </summary>
public class Knight_TUTO : Unit {

    public Texture2D circle;
    public Texture2D circleFull;

    /// <summary>
    /// Base duration in seconds that all mini-game windows scale from: the ring closes after timer,
    /// a click counts as bad at 0.4 * timer off, and the release times out at 2.2 * timer.
    /// </summary>
    public float timer;
    /// <summary>
    /// Holds the last value passed to SendResult at the end of SlashMove.
    /// </summary>
    public float attackResult;

    /// <summary>
    /// Static, so one value is shared by all instances; it starts false and SlashMove sets it true
    /// when its first run ends, so every later run takes the scored branch.
    /// </summary>
    public static bool tuto = false;

    /// <summary>
    /// Makes the unit able to move and attack again; Move and Attack clear these flags when they
    /// complete.
    /// </summary>
    public void ResetActions()
    {
        canMove = true;
        canAttack = true;
    }

    // This function is used to atack the target
    IEnumerator AttackTo(GameObject o)
    {

        // The look target keeps this unit's own height, so the turn is only around the vertical
        // axis.
        Vector3 lookAt = new Vector3(o.transform.position.x, transform.position.y, o.transform.position.z);
        transform.LookAt(lookAt);

        // Calculate the damage from 0 to damage max
        int randDamage = Random.Range(0, damage);
        // The integer Random.Range excludes its maximum, so with damage 5 randDamage is 0 to 4 and
        // d is 5 down to 1.
        int d = damage - randDamage;

        o.GetComponent<Unit>().TakeDamage(d);

        // The coroutine ends after this single frame.
        yield return null;

    }

    // This function is used to attack
    IEnumerator Attack()
    {
        bool getRange = false;
        // Every tile within range steps of the unit's cube coordinates, including the unit's own
        // tile, which is skipped when tinting and picking.
        List<Tile> lt = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(tile.cubeCoordinates, range));

        UI_Write w = null;
        // The prompt is only created while tuto is false, and it is only hidden later under the
        // same test.
        if (!tuto)
        {
            w = UI_Tools.Write(gameObject, "Select a tile in range to attack on this spot.", new Vector3(GlobalInformation.sw / 2, GlobalInformation.sh / 2));
        }

        bool cancel = false;
        while (!cancel)
        {
            // Get one of attack
            while (!getRange)
            {
                // Reset all tile color to red
                foreach (Tile t in lt)
                {
                    if (t != tile)
                    {
                        // Repainting every range tile each frame clears last frame's red hover
                        // before this frame's hover is marked.
                        t.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1.0f, 0.5f, 0.5f, 1.0f);
                    }
                }

                // Check if one of tile in range is hover
                Tile choosen = null;
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit[] hits = Physics.RaycastAll(ray);
                for (int i = 0; i < hits.Length; i++)
                {
                    // The first hit that is a tile other than the unit's own and lies in range is
                    // chosen, and the loop stops there.
                    if (hits[i].collider.tag == "tile" && hits[i].collider.gameObject.GetComponent<Tile>() != tile)
                    {
                        if (lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
                        {
                            hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.red;
                            choosen = hits[i].collider.gameObject.GetComponent<Tile>();
                            break;
                        }
                        else
                        {
                            choosen = null;
                        }

                    }
                }
                // A click on a chosen tile starts the attack; a click anywhere else cancels the
                // whole action.
                if (Input.GetMouseButtonDown(0))
                {
                    if (choosen != null)
                    {
                        getRange = true;

                        // If a Tile is clicked, reset all tiles to white
                        foreach (Tile t in lt)
                        {
                            t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
                        }

                        // Null when no unit stands on the chosen tile; SlashMove still runs, but
                        // then deals no damage.
                        GameObject targetHit = Game.CheckIfUnitOnTile(choosen);

                        if (!tuto)
                        {
                            w.show = false;
                        }

                        // Yielding on the started coroutine makes Attack wait until every slash
                        // round has finished before clearing canAttack.
                        yield return StartCoroutine(SlashMove(3, targetHit));

                        canAttack = false;
                    }
                    else
                    {
                        if (!tuto)
                        {
                            w.show = false;
                        }
                        foreach (Tile t in lt)
                        {
                            t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
                        }

                        cancel = true;
                        // A cancelled attack increments the Game's actionPoints by one.
                        FindObjectOfType<Game>().actionPoints++;
                        break;
                    }
                }

                yield return null;
            }
            if (cancel)
            {
                break;
            }
            yield return null;
            // The outer loop runs once; it only gives the cancel path a break target.
            break;
        }
        yield return null;
    }

    // Move where you hover
    IEnumerator Move()
    {
        bool getRange = false;
        // Reachable tiles within movement steps, as returned by HexagonalGrid.CheckObstacles.
        List<Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);

        Tile moveSelected = null;

        bool cancel = false;
        while (!cancel)
        {

            while (!getRange)
            {
                // Reset all tile color to cyan
                foreach (Tile t in lt)
                {
                    if (t != tile)
                    {
                        t.gameObject.GetComponent<MeshRenderer>().material.color = Color.cyan;
                    }
                }

                // Check if one of tile in range is hover
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit[] hits = Physics.RaycastAll(ray);
                // Cleared each frame, so a click counts only if the mouse is over a valid tile in
                // that same frame.
                moveSelected = null;
                for (int i = 0; i < hits.Length; i++)
                {
                    if (hits[i].collider.tag == "tile" && hits[i].collider.gameObject.GetComponent<Tile>() != tile
                        && lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
                    {

                        moveSelected = hits[i].collider.gameObject.GetComponent<Tile>();
                        hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
                        break;
                    }
                    else
                    {
                        moveSelected = null;
                    }
                }

                if (Input.GetMouseButtonDown(0))
                {
                    if (moveSelected != null)
                    {
                        // Leaving the selection loop with moveSelected set moves on to the walk
                        // below.
                        getRange = true;

                        // If a Tile is clicked, reset all tiles to white
                        foreach (Tile t in lt)
                        {
                            t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
                        }
                    }
                    else
                    {

                        foreach (Tile t in lt)
                        {
                            t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
                        }

                        cancel = true;
                        // As with Attack, cancelling increments the Game's actionPoints by one.
                        FindObjectOfType<Game>().actionPoints++;
                        break;
                    }
                }
                yield return null;
            }
            if (cancel)
            {
                break;
            }

            bool makeMove = false;

            // The destination keeps the unit's current height and is used both as the facing point
            // and as the end of the walk.
            Vector3 lookAt = new Vector3(moveSelected.transform.position.x, transform.position.y, moveSelected.transform.position.z);
            transform.LookAt(lookAt);

            Vector3 prepStart = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            float t1 = 0.0f;
            while (!makeMove)
            {
                // The step is scaled by distance so the unit covers moveSpeed units per second:
                // with distance 2 and moveSpeed 4, t1 rises by 2 per second and the walk takes
                // half a second.
                t1 += Time.deltaTime * (moveSpeed / Vector3.Distance(prepStart, lookAt));
                if (t1 < 1.0f)
                {

                    transform.position = Vector3.Lerp(prepStart, lookAt, t1);
                }
                else
                {
                    t1 = 1.0f;
                    transform.position = Vector3.Lerp(prepStart, lookAt, t1);

                    // Occupancy moves only after arrival: the old tile is marked empty and the new
                    // one marked as holding a unit.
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

    // Timed slash mini-game, nbSlash rounds of click then drag
    IEnumerator SlashMove(int nbSlash, GameObject targetHit)
    {
        // Total timing penalty in seconds across all rounds; SlashMove turns it into damage at the
        // end.
        float result = 0.0f;
        bool fail = false;
        // c1 is the inner ring the player clicks; during the hold phase it follows the mouse.
        GameObject c1 = new GameObject();
        GUITexture t1 = c1.AddComponent<GUITexture>();
        t1.texture = circle;

        // c2 is the outer ring, which starts at five times the inner ring's scale and shrinks
        // towards it.
        GameObject c2 = new GameObject();
        GUITexture t2 = c2.AddComponent<GUITexture>();
        t2.texture = circle;

        // c3 is the filled target the ring must be dragged to; it stays hidden until the hold
        // phase.
        GameObject c3 = new GameObject();
        GUITexture t3 = c3.AddComponent<GUITexture>();
        t3.texture = circleFull;
        t3.enabled = false;

        // Both prompts sit at the screen centre; w1 goes with the click phase and w2 with the drag
        // phase.
        UI_Write w1 = UI_Tools.Write(gameObject, "Click on the ring at the right time, then hold.", new Vector3(GlobalInformation.sw / 2, GlobalInformation.sh / 2));
        UI_Write w2 = UI_Tools.Write(gameObject, "Drag to the square, then release.", new Vector3(GlobalInformation.sw / 2, GlobalInformation.sh / 2));

        // Each round is a click phase followed by a hold-and-drag phase, with a half-second pause
        // between rounds.
        for (int j = 0; j < nbSlash; j++)
        {
            /* Show */
            t1.enabled = true;
            t2.enabled = true;
            t3.enabled = false;
            // The target's colour is reset every round because the hold phase fades its alpha.
            t3.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

            // CODE LAME
            Vector3 v1;
            Vector3 v3;
            if (!tuto)
            {
                // Even rounds start on the left, with x between 0.1 and 0.2, and aim right, with x
                // between 0.8 and 0.9; odd rounds swap the sides.
                if (j % 2 == 0)
                {
                    v1 = new Vector3(Random.Range(0.1f, 0.2f), Random.Range(0.3f, 0.4f));
                    v3 = new Vector3(Random.Range(0.9f, 0.8f), Random.Range(0.3f, 0.4f));
                }
                else
                {
                    v1 = new Vector3(Random.Range(0.9f, 0.8f), Random.Range(0.3f, 0.4f));
                    v3 = new Vector3(Random.Range(0.1f, 0.2f), Random.Range(0.3f, 0.4f));
                }
            }
            else
            {
                if (j % 2 == 0)
                {
                    // The same layout, but the height band widens from 0.3 to 0.4 up to 0.3 to
                    // 0.7.
                    v1 = new Vector3(Random.Range(0.1f, 0.2f), Random.Range(0.3f, 0.7f));
                    v3 = new Vector3(Random.Range(0.9f, 0.8f), Random.Range(0.3f, 0.7f));
                }
                else
                {
                    v1 = new Vector3(Random.Range(0.9f, 0.8f), Random.Range(0.3f, 0.7f));
                    v3 = new Vector3(Random.Range(0.1f, 0.2f), Random.Range(0.3f, 0.7f));

                }
            }

            // Only the x scales are multiplied by GlobalInformation.ratio; the heights are 0.1 for
            // the rings and target and 0.5 for the outer ring.
            c1.transform.localScale = new Vector3(0.1f * GlobalInformation.ratio, 0.1f);
            c1.transform.position = v1;

            c2.transform.localScale = new Vector3(0.5f * GlobalInformation.ratio, 0.5f);
            c2.transform.position = v1;

            c3.transform.localScale = new Vector3(0.1f * GlobalInformation.ratio, 0.1f);
            c3.transform.position = v3;

            float velocity = 0.4f;
            Vector3 v2 = c2.transform.localScale;
            // The inner ring's texture height at 0.1 scale as a fraction of screen height; the hit
            // tests accept the mouse within 1.5 times this distance.
            float size = t1.texture.height * 0.1f / GlobalInformation.sh;

            /* Slash change scale */
            float t = 0.0f;
            bool slashOver = false;
            bool dragOver = false;

            w1.enabled = false;
            w2.enabled = false;
            if (tuto)
            {
                w1.show = false;
                w2.show = false;
            }

            while (!slashOver)
            {

                // t counts the seconds since this phase began.
                t += Time.deltaTime;


                // Scoring-free branch, taken only while tuto is false: it shows the prompt and
                // gives particle feedback but adds nothing to result.
                if (!tuto)
                {
                    w1.enabled = true;

                    // t is clamped at timer, so the ring stops shrinking at the inner ring's size
                    // and waits there for the click.
                    if (t > timer)
                    {
                        t = timer;
                    }
                    else
                    {
                        // The outer ring shrinks by velocity / timer per second, so after timer
                        // seconds it has lost 0.4 of its scale, from 0.5 down to the inner 0.1.
                        v2.x -= (((1.0f / timer) * velocity) * GlobalInformation.ratio) * Time.deltaTime;
                        v2.y -= (((1.0f / timer) * velocity)) * Time.deltaTime;
                        c2.transform.localScale = v2;
                    }

                    // The click must land within 1.5 * size of the inner ring's centre.
                    if (Vector3.Distance(GlobalInformation.mousePosition, c1.transform.position) < (size + (size * 0.5f)))
                    {
                        if (Input.GetMouseButtonDown(0))
                        {
                            // diff is how far the click was from t == timer, capped at 0.4 *
                            // timer; here t never exceeds timer, so a late click gives 0.
                            float diff = 0.0f;
                            if (t >= timer)
                            {
                                if ((t - timer) < (timer * 0.4f))
                                {
                                    diff = t - timer;
                                }
                                else
                                {
                                    diff = timer * 0.4f;
                                }

                            }
                            else
                            {
                                if ((timer - t) < (timer * 0.4f))
                                {
                                    diff = timer - t;
                                }
                                else
                                {
                                    diff = timer * 0.4f;
                                }
                            }

                            Vector3 pPos;
                            pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3);
                            // With timer 1: a click at t 0.5 gives diff 0.4 (bad), at 0.75 gives
                            // 0.25 (good), and at 0.95 gives 0.05 (perfect).
                            if (diff >= (timer * 0.4f))
                            {
                                PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
                            }
                            else if (diff >= (timer * 0.1f))
                            {
                                PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));
                            }
                            else
                            {
                                PartList.Instance.CreatePart("perfect", Camera.main.ScreenToWorldPoint(pPos));
                            }


                            // The phase ends by swapping the prompts and hiding the outer ring.
                            w1.enabled = false;
                            w2.enabled = true;
                            t2.enabled = false;
                            result += 0.0f;
                            slashOver = true;
                        }
                    }
                }
                else
                {
                    // Scored branch: with no click by 1.2 * timer, the round counts as bad and
                    // adds 0.2 * timer to the penalty.
                    if (t >= (timer + (timer * 0.2f)))
                    {

                        Vector3 pPos;
                        // The ring's position is a screen fraction, so it is scaled by screen
                        // width and height into pixels; the z of 3 sets the depth that
                        // ScreenToWorldPoint places the particle at.
                        pPos = new Vector3(c2.transform.position.x * GlobalInformation.sw, c2.transform.position.y * GlobalInformation.sh, 3);
                        PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
                        result += (timer * 0.2f);
                        slashOver = true;
                    }
                    else
                    {
                        // Here the ring keeps shrinking past timer until the timeout, reaching 0.5
                        // - 0.4 * 1.2 = 0.02 in height.
                        v2.x -= (((1.0f / timer) * velocity) * GlobalInformation.ratio) * Time.deltaTime;
                        v2.y -= (((1.0f / timer) * velocity)) * Time.deltaTime;
                        c2.transform.localScale = v2;
                    }

                    if (Vector3.Distance(GlobalInformation.mousePosition, c1.transform.position) < (size + (size * 0.5f)))
                    {
                        if (Input.GetMouseButtonDown(0))
                        {
                            float diff = 0.0f;
                            if (t >= timer)
                            {
                                if ((t - timer) < (timer * 0.4f))
                                {
                                    diff = t - timer;
                                }
                                else
                                {
                                    diff = timer * 0.4f;
                                }

                            }
                            else
                            {
                                if ((timer - t) < (timer * 0.4f))
                                {
                                    diff = timer - t;
                                }
                                else
                                {
                                    diff = timer * 0.4f;
                                }
                            }



                            Vector3 pPos;
                            pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3);
                            if (diff >= (timer * 0.4f))
                            {
                                PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
                            }
                            else if (diff >= (timer * 0.1f))
                            {
                                PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));
                            }
                            else
                            {
                                PartList.Instance.CreatePart("perfect", Camera.main.ScreenToWorldPoint(pPos));
                            }

                            // In this branch the click's distance from the ideal moment adds
                            // directly to the penalty, up to 0.4 * timer.
                            result += diff;
                            t2.enabled = false;
                            slashOver = true;
                        }
                    }
                }

                yield return null;
            }

            if (fail)
            {
                break;
            }

            /* Hold */
            t = 0.0f;
            // t restarts so the hold phase is timed on its own.
            t3.enabled = true;
            Color c = t3.color;
            while (!dragOver)
            {

                t += Time.deltaTime;

                // Dragging moves the inner ring with the mouse towards the target.
                c1.transform.position = GlobalInformation.mousePosition;

                if (!tuto)
                {
                    // Unscored branch: the fade stops at timer, and a release away from the target
                    // is ignored until one lands on it.
                    if (t >= timer)
                    {
                        t = timer;
                    }
                    else
                    {
                        // Alpha drops by 0.25 / timer per second, so it falls from 0.5 to 0.25 by
                        // t == timer.
                        c.a -= ((1.0f / (timer * 2)) * 0.5f) * Time.deltaTime;
                        t3.color = c;
                    }

                    if (Vector3.Distance(GlobalInformation.mousePosition, c3.transform.position) < (size + (size * 0.5f)))
                    {
                        if (Input.GetMouseButtonUp(0))
                        {
                            w2.enabled = false;

                            // CODE LAME
                            Vector3 pPos;
                            pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3);
                            PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));

                            result += 0.0f;
                            t3.enabled = false;
                            t2.enabled = false;
                            dragOver = true;
                        }
                    }
                }
                else
                {
                    // Scored timeout at 2.2 * timer, after the alpha has reached 0 at 2 * timer;
                    // it adds 0.2 * timer like a miss.
                    if (t >= (timer * 2) + ((timer * 2) * 0.1f))
                    {
                        // CODE LAME
                        Vector3 pPos;
                        pPos = new Vector3(c3.transform.position.x * GlobalInformation.sw, c3.transform.position.y * GlobalInformation.sh, 3);
                        PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
                        result += (timer * 0.2f);
                        dragOver = true;
                    }
                    else
                    {
                        c.a -= ((1.0f / (timer * 2)) * 0.5f) * Time.deltaTime;
                        t3.color = c;
                    }


                    // A release within 1.5 * size of the target counts as good and adds no
                    // penalty.
                    if (Vector3.Distance(GlobalInformation.mousePosition, c3.transform.position) < (size + (size * 0.5f)))
                    {
                        if (Input.GetMouseButtonUp(0))
                        {
                            // CODE LAME
                            Vector3 pPos;
                            pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3);
                            PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));

                            t3.enabled = false;
                            t2.enabled = false;
                            dragOver = true;
                        }
                    }
                    else
                    {

                        // A release anywhere else ends the round as bad and adds 0.2 * timer.
                        if (Input.GetMouseButtonUp(0))
                        {

                            Vector3 pPos;
                            pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3);
                            PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));

                            t3.enabled = false;
                            t2.enabled = false;
                            result += (timer * 0.2f);
                            dragOver = true;
                        }

                    }
                }






                yield return null;
            }

            // The inner ring is hidden between rounds and shown again at the start of the next
            // one.
            t1.enabled = false;

            if (fail)
            {
                break;
            }

            // Half-second pause before the next round is laid out.
            yield return new WaitForSeconds(0.5f);
        }

        // The first run hides its prompts and sets the shared flag, so all later runs on any
        // instance take the scored branch.
        if (!tuto)
        {
            w1.show = false;
            w2.show = false;
            tuto = true;
        }

        if (fail)
        {
            result = 0.0f;
        }
        else
        {
            if (targetHit != null)
            {
                // The penalty is measured in units of 0.3 * timer and halved, so timer cancels
                // out: three rounds missed at 0.6 * timer each give 1.8 / 0.3 * 0.5 = 3, so 3 less
                // damage; a first run adds no penalty and deals full damage.
                float dT = (timer * 0.3f);
                result = Mathf.RoundToInt(result / dT * 0.5f);
                result = damage - result;
                // The damage dealt is the rounded, reduced result cast to an int.
                targetHit.GetComponent<Unit>().TakeDamage((int)result);
            }
        }

        // Only the three GUI texture objects are destroyed here; the two UI_Write components stay
        // on this game object.
        Destroy(c1);
        Destroy(c2);
        Destroy(c3);

        // With no target, the raw penalty sum is stored rather than a damage value.
        SendResult(result);
    }

    /// <summary>
    /// Stores the mini-game outcome in attackResult for later reading.
    /// </summary>
    private void SendResult(float r)
    {
        attackResult = r;
    }

}
