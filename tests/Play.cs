using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Starts a level through the host as a player would, with the scripts' static state as a new
/// run has it, and types input commands.
/// </summary>
public abstract class Play
{
    protected StringWriter output = new StringWriter();

    /// <summary>The battle level with the spawned units left where they came.</summary>
    protected void Battle()
    {
        Start("battle");
        Do("wait 0.2");
        EndTurn();
        Do("wait 0.5");
    }

    protected void Start(string level)
    {
        Game_TUTO.tuto = Knight_TUTO.tuto = Archer_TUTO.tuto = Assassin_TUTO.tuto = false;
        CameraMove.moveCam = true;
        CameraMove.moveTarget = CameraMove.zoomCam = CameraMove.arrow = false;
        Program.Output = output;
        Program.Start(level);
    }

    protected void Do(params string[] commands)
    {
        foreach (string c in commands)
        {
            Program.Do(c);
        }
    }

    protected static GameObject Find(string name)
    {
        return Object.FindObjectsOfType<GameObject>().First(g => g.name == name);
    }

    protected static Tile TileAt(int i, int j)
    {
        return HexagonalGrid.GetTileGrid(HexagonalGrid.GetCubeCoordinates(new Vector2(i, j)));
    }

    /// <summary>Moves the pointer onto the object or tile, then clicks.</summary>
    protected void Click(Object o)
    {
        Point(o);
        Do("click");
    }

    /// <summary>Hovers the tile, then clicks with the pointer above the window, where the ray meets nothing.</summary>
    protected void ClickOffTheBoardAfter(Tile hovered)
    {
        Point(hovered);
        Do("mouse 512 1000", "click", "wait 2");
    }

    /// <summary>Blocks every free tile next to this one.</summary>
    protected static void BoxIn(Tile tile)
    {
        foreach (Tile t in HexagonalGrid.CheckObstacles(tile.cubeCoordinates, 1).Skip(1))
        {
            t.tile = Tile.onTile.obstacle;
        }
    }

    protected void Point(Object o)
    {
        GameObject g = o is GameObject go ? go : ((Component)o).gameObject;
        Vector3 p = Camera.main.WorldToScreenPoint(g.transform.position);
        Do("mouse " + p.x + " " + p.y);
    }

    /// <summary>Clicks the GUI point given top-left as GUI rects count, in pixels.</summary>
    protected void ClickGui(float x, float y)
    {
        Do("mouse " + x + " " + (Screen.height - y), "click");
    }

    protected void EndTurn()
    {
        ClickGui(512, 70);
    }

    /// <summary>Selects the unit, lets the camera glide to it, then clicks its move (1) or attack (2) icon.</summary>
    protected void Act(GameObject unit, int action)
    {
        Click(unit);
        Do("wait 2");
        ClickGui(action == 1 ? 256 : 768, 460.8f);
        Do("wait 0.1");
    }

    protected static GUITexture Shown(string texture)
    {
        return Object.FindObjectsOfType<GUITexture>().FirstOrDefault(t => t.enabled && t.texture && t.texture.name == texture);
    }

    protected void PointAt(GUITexture t)
    {
        Do("mouse " + t.transform.position.x * Screen.width + " " + t.transform.position.y * Screen.height);
    }

    /// <summary>
    /// The knight's three slashes: click the ring as it closes (or not at all when late), drag
    /// to the second circle and release.
    /// </summary>
    protected void Slash(bool late = false)
    {
        for (int i = 0; i < 3; i++)
        {
            Do("wait 0.1");
            List<GUITexture> circles = Object.FindObjectsOfType<GUITexture>().Where(t => t.enabled && t.texture.name == "circle").ToList();
            for (int frame = 0; frame < 40 && !late && circles[1].transform.localScale.y > 0.11f; frame++)
            {
                Do("wait 0.03");
            }
            if (late)
            {
                Do("wait 1.3");
            }
            PointAt(circles[0]);
            Do("down", "wait 0.1");
            PointAt(Shown("circleFull"));
            Do("up", "wait 0.6");
        }
    }

    protected int Actions { get { return Object.FindObjectOfType<Game>().actionPoints; } }

    protected static bool Shows(string text)
    {
        return Engine.Drawn.Any(d => d.EndsWith(text));
    }

    /// <summary>Lets the game run until the player's End Turn button shows.</summary>
    protected void WaitForPlayerTurn()
    {
        for (int i = 0; i < 120 && !(Shown("buttonEndTurn") && Object.FindObjectOfType<Game>().whoTurn == "PLAYER"); i++)
        {
            Do("wait 0.5");
        }
        Assert.NotNull(Shown("buttonEndTurn"));
    }

    /// <summary>Kills every unit of the team, then ends the turn once they have fallen.</summary>
    protected void DefeatThenEndTurn(Unit.Team team)
    {
        foreach (GameObject unit in Team(team))
        {
            unit.GetComponent<Unit>().TakeDamage(10);
        }
        Do("wait 1.5");
        EndTurn();
        Do("wait 2.5");
    }

    protected static List<GameObject> Team(Unit.Team team)
    {
        return Game.allUnits.Where(u => u.GetComponent<Unit>().team == team).ToList();
    }
}
