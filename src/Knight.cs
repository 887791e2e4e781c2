/*
 * Plays a knight's turn actions as coroutines that advance one frame at a time and read the mouse.
 * Move highlights candidate tiles, waits for a click and slides the unit onto the chosen tile.
 * Attack highlights tiles in range and, on a click, runs the SlashMove timing mini-game against
 * whatever unit stands on that tile. SlashMove grades the player's clicks and drags, turns the
 * summed timing error into a damage reduction and applies the rest through Unit.TakeDamage.
 * Clicking outside the highlighted set cancels either action and adds one action point back to the
 * Game; AttackTo is a one-frame attack with random damage instead of the mini-game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Knight : Unit
{

    /// <summary>
    /// circle is drawn for both the click target and the shrinking ring in SlashMove; circleFull
    /// marks the drag destination.
    /// </summary>
    public Texture2D circle, circleFull;
    /// <summary>
    /// Seconds the shrinking ring takes to reach the click target's size in SlashMove; every time
    /// window there is a multiple of it, for example the click times out at 1.2 * timer, and it is
    /// used as a divisor.
    /// </summary>
    public float timer;
    /// <summary>
    /// Last value handed to SendResult by SlashMove: the final damage after the reduction when a
    /// target was hit, otherwise the raw summed timing error in seconds.
    /// </summary>
    public float attackResult;

    /// <summary>
    /// Re-enables both actions, which Move and Attack clear once they complete.
    /// </summary>
    public void ResetActions()
    {
        canMove = true;
        canAttack = true;
    }


    /// <summary>
    /// Attacks o without the mini-game: turns to face it on the horizontal plane, using its x and z
    /// at the knight's own height, and deals a random share of damage in a single frame.
    /// </summary>
    IEnumerator AttackTo(GameObject o)
    {
        // Look at opponent

        Vector3 lookAt = new Vector3(o.transform.position.x, transform.position.y, o.transform.position.z);
        transform.LookAt(lookAt);
        // Get random damage

        int randDamage = Random.Range(0, damage);
        // Random.Range with int arguments excludes its maximum, so randDamage lies in 0..damage-1
        // and d in 1..damage; with damage 10, a roll of 3 deals 7.
        int d = damage - randDamage;
        // Inflig damage

        o.GetComponent<Unit>().TakeDamage(d);
        yield return null;
    }

    IEnumerator Attack()
    {

        // getRange ends the per-frame loop once a target is chosen; cancel ends it when a click
        // misses the highlighted tiles.
        bool getRange = false;
        // The in-range tiles are gathered once, so the highlight does not follow any change in
        // position or range during the coroutine.
        List<Tile> lt = HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(tile.cubeCoordinates, range));
        bool cancel = false;
        // Runs once only: the break after the inner loop always ends it.
        while (!cancel)
        {
            while (!getRange)
            {
                // Re-tinting every frame also removes last frame's red hover color from a tile
                // that is no longer under the cursor.
                foreach (Tile t in lt)
                {
                    if (t != tile)
                    {
                        t.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1, 0.5f, 0.5f, 1);
                    }
                }

                Tile choosen = null;

                // Mouse over tile management

                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit[] hits;
                //cast a ray a collect all objects that the ray interacts with
                hits = Physics.RaycastAll(ray);
                for (int i = 0; i < hits.Length; i++)
                {
                    // Only the first hit tile that is in range and is not the knight's own becomes
                    // choosen; hits on out-of-range tiles clear it.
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

                // A click on a highlighted tile starts the attack; any other click cancels.
                if (Input.GetMouseButtonDown(0))
                {
                    if (choosen != null)
                    {

                        getRange = true;
                        // The whole range, own tile included, goes back to white before the
                        // mini-game starts.
                        foreach (Tile t in lt)
                        {
                            t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
                        }
                        // targetHit is null when no unit stands on the tile; SlashMove then still
                        // plays but deals no damage.
                        GameObject targetHit = Game.CheckIfUnitOnTile(choosen);
                        // Waiting on the nested coroutine keeps canAttack set until the mini-game
                        // has finished.
                        yield return StartCoroutine(SlashMove(3, targetHit));

                        canAttack = false;

                    }
                    else
                    {
                        foreach (Tile t in lt)
                        {
                            t.gameObject.GetComponent<MeshRenderer>().material.color = Color.white;
                        }
                        cancel = true;
                        // Cancelling adds one action point back to the Game.
                        FindObjectOfType<Game>().actionPoints++;
                        break;
                    }
                }

                // Wait for frame
                yield return null;
            }
            break;
        }
        yield return null;
    }




    IEnumerator Move()
    {
        bool getRange = false;
        // The tile set HexagonalGrid.CheckObstacles returns for the unit's movement value,
        // gathered once at the start.
        List<Tile> lt = HexagonalGrid.CheckObstacles(tile.cubeCoordinates, movement);
        Tile moveSelected = null;
        bool cancel = false;
        while (!cancel)
        {
            while (!getRange)
            {
                foreach (Tile t in lt)
                {
                    if (t != tile)
                    {
                        t.gameObject.GetComponent<MeshRenderer>().material.color = Color.cyan;
                    }
                }


                // Mouse over tile management

                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit[] hits;
                //cast a ray a collect all objects that the ray interacts with
                hits = Physics.RaycastAll(ray);
                // Cleared each frame and set only while the cursor is over a highlighted tile
                // other than the unit's own.
                moveSelected = null;
                for (int i = 0; i < hits.Length; i++)
                {
                    if (hits[i].collider.tag == "tile" && hits[i].collider.gameObject.GetComponent<Tile>() != tile)
                    {
                        if (lt.Contains(hits[i].collider.gameObject.GetComponent<Tile>()))
                        {
                            moveSelected = hits[i].collider.gameObject.GetComponent<Tile>();
                            hits[i].collider.gameObject.GetComponent<MeshRenderer>().material.color = Color.green;
                            break;
                        }
                    }
                    // Reached only for hits that did not match, since a match breaks out first, so
                    // a found tile is never overwritten.
                    moveSelected = null;
                }

                if (Input.GetMouseButtonDown(0))
                {
                    if (moveSelected != null)
                    {

                        // The inner loop exits after this frame's yield, and the slide below
                        // begins on the next frame.
                        getRange = true;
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
                        FindObjectOfType<Game>().actionPoints++;
                        break;
                    }
                }

                // Wait for frame
                yield return null;
            }


            // A cancel must skip the slide, since moveSelected is null then.
            if (cancel)
            {
                break;
            }

            bool makeMove = false;
            // The destination keeps the unit's own height, so only x and z change during the
            // slide.
            Vector3 lookAt = new Vector3(moveSelected.transform.position.x, transform.position.y, moveSelected.transform.position.z);
            transform.LookAt(lookAt);
            Vector3 beginning = new Vector3(transform.position.x, transform.position.y, transform.position.z);
            float tl = 0.0f;
            while (!makeMove)
            {
                // tl grows by moveSpeed / distance per second, so the slide lasts distance /
                // moveSpeed seconds; a 4-unit hop at moveSpeed 2 takes 2 seconds.
                tl += Time.deltaTime * (moveSpeed / Vector3.Distance(beginning, lookAt));
                if (tl < 1)
                {
                    transform.position = Vector3.Lerp(beginning, lookAt, tl);
                }
                else
                {
                    // Clamping to 1 lands exactly on the target before occupancy moves: the old
                    // tile is freed, the new one marked as holding a unit, and the move is spent.
                    tl = 1;
                    transform.position = Vector3.Lerp(beginning, lookAt, tl);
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


    /// <summary>
    /// Runs nbSlash rounds of a click-then-drag timing game and uses the summed timing error to
    /// lower the damage dealt to targetHit.
    /// </summary>
    IEnumerator SlashMove(int nbSlash, GameObject targetHit)
    {
        float result = 0;
        bool fail = false;
        // Create slash element
        GameObject circleObject = new GameObject();
        // Three screen overlays: medTex is the click target, smallTex the ring shrinking toward
        // it, associatedTex the drag destination, hidden until the click phase ends.
        GUITexture medTex = circleObject.AddComponent<GUITexture>();
        medTex.texture = circle;

        GameObject minusCircle = new GameObject();
        GUITexture smallTex = minusCircle.AddComponent<GUITexture>();
        smallTex.texture = circle;

        GameObject associatedCircle = new GameObject();
        GUITexture associatedTex = associatedCircle.AddComponent<GUITexture>();
        associatedTex.texture = circleFull;
        associatedTex.enabled = false;


        for (int i = 0; i < nbSlash; i++)
        {
            medTex.enabled = true;
            smallTex.enabled = true;
            associatedTex.enabled = false;
            associatedTex.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            Vector3 firstPoint;
            Vector3 secondPoint;
            // Rounds alternate direction: even rounds start near the left edge (x 0.1 to 0.2) and
            // end near the right (x 0.8 to 0.9), odd rounds the reverse, each at a random height
            // between 0.3 and 0.7 of the screen.
            if (i % 2 == 0)
            {
                firstPoint = new Vector3(Random.Range(0.1f, 0.2f), Random.Range(0.3f, 0.7f), 0);
                secondPoint = new Vector3(Random.Range(0.9f, 0.8f), Random.Range(0.3f, 0.7f), 0);
            }
            else
            {
                firstPoint = new Vector3(Random.Range(0.9f, 0.8f), Random.Range(0.3f, 0.7f), 0);
                secondPoint = new Vector3(Random.Range(0.1f, 0.2f), Random.Range(0.3f, 0.7f), 0);
            }
            circleObject.transform.localScale = new Vector3(0.1f * GlobalInformation.ratio, 0.1f, 1);
            circleObject.transform.position = firstPoint;
            // Only x scales are multiplied by GlobalInformation.ratio; the ring starts at five
            // times the target's size.
            minusCircle.transform.localScale = new Vector3(0.5f * GlobalInformation.ratio, 0.5f, 1);
            minusCircle.transform.position = firstPoint;
            associatedCircle.transform.localScale = new Vector3(0.1f * GlobalInformation.ratio, 0.1f, 1);
            associatedCircle.transform.position = secondPoint;
            float velocity = 0.4f;
            Vector3 speed = minusCircle.transform.localScale;
            // size is the mouse hit radius, used for both the click and the drag release.
            float size = medTex.texture.height * 0.1f / GlobalInformation.sh;
            float t = 0;
            bool slashOver = false;
            bool dragOver = false;
            while (!slashOver)
            {
                t += Time.deltaTime;
                // The ring loses velocity / timer of scale per second, so it shrinks from 0.5 to
                // the target's 0.1 in exactly timer seconds; the ideal click is at t == timer.
                speed.x -= (1.0f / timer) * velocity * GlobalInformation.ratio * Time.deltaTime;
                speed.y -= (1.0f / timer) * velocity * Time.deltaTime;
                minusCircle.transform.localScale = speed;
                // No click by 1.2 * timer counts as a miss: a bad effect at the ring's position,
                // converted to pixels with sw and sh at depth 3, and 0.2 * timer added to result.
                if (t >= timer + timer * 0.2f)
                {
                    Vector3 pPos = new Vector3(minusCircle.transform.position.x * GlobalInformation.sw, minusCircle.transform.position.y * GlobalInformation.sh, 3);
                    PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
                    result += timer * 0.2f;
                    slashOver = true;
                }
                if (Vector3.Distance(GlobalInformation.mousePosition, circleObject.transform.position) < size && Input.GetMouseButtonDown(0))
                {
                    float diff = 0;
                    // diff is the distance of t from timer, capped at 0.4 * timer.
                    if (t >= timer)
                    {
                        if (t - timer < timer * 0.4f)
                        {
                            diff = (t - timer);
                        }
                        else
                        {
                            diff = timer * 0.4f;
                        }

                    }
                    else
                    {
                        if (timer - t < timer * 0.4f)
                        {
                            diff = (timer - t);
                        }
                        else
                        {
                            diff = timer * 0.4f;
                        }
                    }
                    Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3);

                    // Grades with timer 1: a click at 1.05 s gives diff 0.05, perfect; at 0.7 s
                    // gives 0.3, good; at 0.5 s gives 0.5, capped at 0.4, bad.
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

                    // The timing error, not the grade, is what counts toward the damage reduction.
                    result += diff;
                    smallTex.enabled = false;
                    slashOver = true;
                }
                yield return null;
            }

            if (fail)
            {
                break;
            }
            // Drag phase, ending on the next mouse release or on timeout.
            t = 0;
            associatedTex.enabled = true;

            Color col = associatedTex.color;
            while (!dragOver)
            {
                t += Time.deltaTime;
                // Alpha starts at 0.5 and drops 0.5 / (2 * timer) per second, reaching 0 at 2 *
                // timer; the phase times out at 2.2 * timer.
                col.a -= (1.0f / (timer * 2)) * 0.5f * Time.deltaTime;
                associatedTex.color = col;
                // The click target follows the cursor while dragging.
                circleObject.transform.position = GlobalInformation.mousePosition;
                if (t >= (timer * 2 + (timer * 2 * 0.1f)))
                {
                    Vector3 pPos = new Vector3(associatedCircle.transform.position.x * GlobalInformation.sw, associatedCircle.transform.position.y * GlobalInformation.sh, 3);
                    PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
                    result += timer * 0.2f;
                    dragOver = true;
                }
                // Releasing within size of the destination is good and adds nothing; releasing
                // elsewhere, or timing out, adds 0.2 * timer.
                if (Vector3.Distance(GlobalInformation.mousePosition, associatedCircle.transform.position) < size)
                {
                    if (Input.GetMouseButtonUp(0))
                    {
                        Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3);
                        PartList.Instance.CreatePart("good", Camera.main.ScreenToWorldPoint(pPos));
                        associatedTex.enabled = false;
                        smallTex.enabled = false;
                        dragOver = true;

                    }
                }
                else
                {
                    if (Input.GetMouseButtonUp(0))
                    {
                        Vector3 pPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 3);
                        PartList.Instance.CreatePart("bad", Camera.main.ScreenToWorldPoint(pPos));
                        result += timer * 0.2f;
                        dragOver = true;
                    }
                }
                yield return null;
            }

            if (fail)
            {
                break;
            }
            medTex.enabled = false;
            // Half-second pause between rounds.
            yield return new WaitForSeconds(0.5f);
        }
        if (fail)
        {
            result = 0;
        }
        else
        {
            if (targetHit != null)
            {
                // Dividing by 0.3 * timer and halving makes the reduction in damage points
                // independent of timer; each round adds at most 0.6 * timer, a capped bad click
                // plus a failed drag, which is one point.
                float dT = timer * 0.3f;
                // With timer 1 and three rounds of diff 0.05 and good drags, result 0.15 gives
                // round(0.25) = 0 and full damage; three worst rounds give 1.8, round(3) = 3, so
                // damage - 3.
                result = Mathf.RoundToInt(result / dT * 0.5f);
                result = damage - result;
                targetHit.GetComponent<Unit>().TakeDamage((int)result);
            }
        
        }

        // The overlays are removed once all rounds have ended.
        Destroy(circleObject);
        Destroy(minusCircle);
        Destroy(associatedCircle);

        // When targetHit is null, result here is still the raw sum of timing errors in seconds.
        SendResult(result);
    }


    void SendResult(float r)
    {
        attackResult = r;
    }


}
