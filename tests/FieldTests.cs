/*
 * Drives the battle level through the typed input commands of the Play base class and checks the
 * field itself. It covers camera panning, zooming, orbiting and gliding to a clicked unit, the
 * key-driven tile editor that places and removes obstacles, and the hexagonal flood and ring
 * queries along with tile colours. Each test starts its level with Start, which resets the shared
 * static flags, then alternates Do commands with asserts. The waits in between give the game
 * frames to react before state is read.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class FieldTests : Play
{
    /// <summary>
    /// Looked up by name on each access, so it follows whatever camera the level loaded by the
    /// latest Start holds.
    /// </summary>
    Transform Camera { get { return Find("Main Camera").transform; } }

    [Fact]
    public void CameraPansZoomsTurnsAndGlidesToAUnit()
    {
        Start("battle");
        Vector3 start = Camera.position;
        // A 20 pixel drag to the right must move the camera more than 0.2 units toward negative x.
        Do("mouse 500 400", "down", "mouse 520 400", "up");
        Assert.True(Camera.position.x < start.x - 0.2f);
        Vector3 panned = Camera.position;
        Do("scroll 1");
        // One scroll step must move the camera exactly one unit, to three decimals, in whatever
        // direction the zoom takes it.
        Assert.Equal(1, Vector3.Distance(panned, Camera.position), 3);
        Vector3 zoomed = Camera.position;
        // The arrow key turns the camera around its center: the position must change while the
        // horizontal distance to the center stays the same to two decimals.
        Do("key RightArrow 30");
        Vector3 center = Camera.GetComponent<CameraMove>().center;
        Assert.NotEqual(zoomed, Camera.position);
        Assert.Equal(new Vector3(zoomed.x - center.x, 0, zoomed.z - center.z).magnitude, new Vector3(Camera.position.x - center.x, 0, Camera.position.z - center.z).magnitude, 2);
        Vector3 turned = Camera.position;
        // Holding the pointer down at this screen point for half a second must also move the
        // camera.
        Do("mouse 970 714", "down", "wait 0.5", "up");
        Assert.NotEqual(turned, Camera.position);
        Do("wait 0.2");
        EndTurn();
        Do("wait 0.5");
        GameObject knight = Find("Knight(Clone)");
        // After the turn ends, clicking the knight starts a glide; three seconds later moveTarget
        // must be cleared again.
        Click(knight);
        Do("wait 3");
        Assert.False(CameraMove.moveTarget);
        // GetCenter is sent by message so that center is recomputed from the camera's current pose
        // before the distance check against the knight.
        Camera.GetComponent<CameraMove>().SendMessage("GetCenter");
        Assert.True(Vector3.Distance(knight.transform.position, Camera.GetComponent<CameraMove>().center) < 5);
    }

    [Fact]
    public void TileEditorPutsAndRemovesObstacles()
    {
        Start("battle");
        Do("wait 0.2");
        // Hovering a tile and pressing A must mark it as an obstacle, turn it black and leave
        // exactly one Wall clone bound to it.
        Point(TileAt(1, 2));
        Do("key A");
        Do("wait 0.1");
        Assert.Equal(Tile.onTile.obstacle, TileAt(1, 2).tile);
        Assert.Equal(Color.black, TileAt(1, 2).GetComponent<MeshRenderer>().material.color);
        Assert.Single(Object.FindObjectsOfType<Obstacle>(), o => o.name == "Wall(Clone)" && o.tile == TileAt(1, 2));
        // A second A press leaves two Wall clones in the scene.
        Do("key A", "wait 0.1");
        Assert.Equal(2, Object.FindObjectsOfType<Obstacle>().Count(o => o.name == "Wall(Clone)"));
        Point(TileAt(6, 2));
        // Z also blocks the hovered tile; C keeps an obstacle there, while X removes it and sets
        // the tile back to none.
        Do("key Z", "wait 0.1");
        Assert.Equal(Tile.onTile.obstacle, TileAt(6, 2).tile);
        Do("key C", "wait 0.1");
        Assert.Contains(Object.FindObjectsOfType<Obstacle>(), o => o.tile == TileAt(6, 2));
        Do("key X", "wait 0.1");
        Assert.DoesNotContain(Object.FindObjectsOfType<Obstacle>(), o => o.tile == TileAt(6, 2));
        Assert.Equal(Tile.onTile.none, TileAt(6, 2).tile);
        Point(TileAt(7, 1));
        // E adds an ObstacleM clone, and here C removes it, unlike the C press at (6, 2).
        Do("key E", "wait 0.1");
        Assert.Contains(Object.FindObjectsOfType<Obstacle>(), o => o.name == "ObstacleM(Clone)");
        Do("key C", "wait 0.1");
        Assert.DoesNotContain(Object.FindObjectsOfType<Obstacle>(), o => o.name == "ObstacleM(Clone)");
    }

    [Fact]
    public void ObstaclesBlockTheFloodAndTilesShowTheirState()
    {
        Start("battle");
        Do("wait 0.2");
        // Clearing every tile first makes the counts below depend only on the two obstacles set
        // next, not on the level's own layout.
        foreach (Tile t in Grid.listTiles.Values)
        {
            t.tile = Tile.onTile.none;
        }
        Tile center = TileAt(4, 3);
        // With nothing blocked, radius 2 floods 1 + 6 + 12 = 19 tiles and the ring at distance 2
        // holds 12, so (4, 3) must lie far enough from the edges for both to be whole.
        Assert.Equal(19, HexagonalGrid.CheckObstacles(center.cubeCoordinates, 2).Count);
        Assert.Equal(12, HexagonalGrid.GetRingObstacles(center.cubeCoordinates, 2).Count);
        TileAt(4, 2).tile = Tile.onTile.obstacle;
        TileAt(5, 2).tile = Tile.onTile.obstacle;
        // The two obstacles cut the flood from 19 to 14 tiles, and the blocked tiles are among the
        // five that drop out.
        Assert.Equal(14, HexagonalGrid.CheckObstacles(center.cubeCoordinates, 2).Count);
        Assert.DoesNotContain(TileAt(4, 2), HexagonalGrid.CheckObstacles(center.cubeCoordinates, 2));
        // The start tile comes first in the flood's list.
        Assert.Same(center, HexagonalGrid.CheckObstacles(center.cubeCoordinates, 2)[0]);
        Assert.All(HexagonalGrid.GetRingObstacles(center.cubeCoordinates, 2), t => Assert.Equal(2, HexagonalGrid.GetDistance(center, t)));
        // Range 1 around the corner tile (0, 0) yields seven coordinates, but GetTilesGrid keeps
        // only the three that map to tiles on the board.
        Assert.Equal(3, HexagonalGrid.GetTilesGrid(HexagonalGrid.GetRange(TileAt(0, 0).cubeCoordinates, 1)).Count);
        // GetTrueRing works on world positions; every tile it returns must lie between 2.5 and 5.5
        // units from the center.
        Assert.All(HexagonalGrid.GetTrueRing(center.transform.position, 4), t => Assert.InRange(Vector3.Distance(t.transform.position, center.transform.position), 2.5f, 5.5f));
        Do("wait 0.1");
        // After a frame an obstacle tile shows black, and once the tile is switched to a unit it
        // shows white, so colours follow the tile state.
        Assert.Equal(Color.black, TileAt(4, 2).GetComponent<MeshRenderer>().material.color);
        TileAt(4, 2).tile = Tile.onTile.unit;
        Do("wait 0.1");
        Assert.Equal(Color.white, TileAt(4, 2).GetComponent<MeshRenderer>().material.color);
    }
}
