using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Starts a level through the host as a player would, with the scripts' static state as a new
/// run has it, and types input commands.
/// </summary>
public abstract class Play
{
    protected StringWriter output = new StringWriter();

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
}
