using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class EngineTests : Play
{
    [Fact]
    public void TimedMessageLastsItsTimeAndUntimedOneUntilCleared()
    {
        Start("menu");
        GameObject o = new GameObject("messages");
        UI_Tools.Write(o, "for two seconds", new Vector3(500, 300, 0), 2);
        UI_Write untimed = UI_Tools.Write(o, "until cleared", new Vector3(500, 300, 0));
        // The timed text is set for 2 seconds, so at 1.9 it still shows; the next 0.2 takes the
        // total to 2.1, past its end.
        Engine.Run(1.9f);
        Assert.True(Shows("for two seconds"));
        Engine.Run(0.2f);
        Assert.False(Shows("for two seconds"));
        Engine.Run(5);
        Assert.True(Shows("until cleared"));
        untimed.show = false;
        Engine.Run(0.1f);
        Assert.False(Shows("until cleared"));
    }

    [Fact]
    public void GenerateFlagBuildsTheGridOverSeveralFrames()
    {
        Start("menu");
        GameObject tile = Engine.Prefab("Tile");
        tile.AddComponent<Tile>();
        tile.AddComponent<MeshRenderer>();
        Grid grid = new GameObject("Grid").AddComponent<Grid>();
        Assert.Empty(Grid.listTiles);
        grid.tile = tile;
        grid.x = 4;
        grid.y = 5;
        grid.generate = true;
        Engine.Frame();
        // A 4 by 5 grid has 20 tiles, so a count between 1 and 19 after one frame shows that
        // building spans several frames.
        Assert.InRange(Grid.listTiles.Count, 1, 19);
        Engine.Run(1);
        Assert.Equal(20, Grid.listTiles.Count);
        // The tile at offset (3, 4) is the last corner of the 4 by 5 grid; it is looked up by its
        // cube coordinates and named x;y.
        Assert.Equal("3;4", Grid.listTiles[HexagonalGrid.GetCubeCoordinates(new Vector2(3, 4))].name);
        Assert.False(grid.generate);
    }

    [Fact]
    public void GridAwakeFindsTheTilesAlreadyInTheLevel()
    {
        Start("battle");
        // listTiles is static and would keep tiles from earlier tests, so it is emptied first and
        // the count of 80 then comes from this Awake alone.
        Grid.listTiles = new Dictionary<Vector3, Tile>();
        new GameObject().AddComponent<Grid>();
        Assert.Equal(80, Grid.listTiles.Count);
        Assert.Equal("7;6", HexagonalGrid.GetTileGrid(HexagonalGrid.GetCubeCoordinates(new Vector2(7, 6))).name);
    }

    [Fact]
    public void RayThroughATilesScreenPointHitsThatTileFirst()
    {
        Start("battle");
        foreach (Tile t in new[] { TileAt(0, 0), TileAt(9, 7), TileAt(4, 3) })
        {
            Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(t.transform.position));
            // Filtering on the "tile" tag skips any other collider in front of the tile, such as a
            // unit standing on it.
            Assert.Same(t, Physics.RaycastAll(ray).First(h => h.collider.tag == "tile").collider.GetComponent<Tile>());
        }
    }

    [Fact]
    public void UnitTakesTheTileBelowItOnStart()
    {
        Start("battle");
        Unit knight = Find("EnemyKnight").GetComponent<Unit>();
        Assert.Same(TileAt(4, 4), knight.tile);
        Assert.Equal(Tile.onTile.unit, TileAt(4, 4).tile);
        // The knight should stand 1.5 above its tile, compared to 3 decimal places.
        Assert.Equal(TileAt(4, 4).transform.position.y + 1.5f, knight.transform.position.y, 3);
    }

    [Fact]
    public void WallIsHiddenWhileTheCameraLooksThroughIt()
    {
        Start("pimp");
        Renderer wall = Find("Wall(Clone)").GetComponent<Renderer>();
        Assert.False(wall.enabled);
        // At the start, every renderer whose parent is not Grid_Container is expected to be
        // hidden.
        Assert.All(Object.FindObjectsOfType<Renderer>().Where(r => r.transform.parent && r.transform.parent.name != "Grid_Container"), r => Assert.False(r.enabled));
        Find("Main Camera").transform.position += new Vector3(0, 0, 30);
        // One frame is needed before the wall's renderer shows the camera's new position.
        Engine.Frame();
        Assert.True(wall.enabled);
        Assert.True(Find("gate piece").GetComponent<Renderer>().enabled);
    }
}
