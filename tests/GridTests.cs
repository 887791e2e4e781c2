/*
 * Checks the cube-coordinate helpers of HexagonalGrid without loading a level: offset-to-cube
 * conversion, neighbors by direction, rings, ranges and the distance between two bare Tile
 * components.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GridTests : Play
{
    [Fact]
    public void HexagonalCoordinatesFollowTheCubeRules()
    {
        Assert.Equal(new Vector3(5, -6, 1), HexagonalGrid.GetCubeCoordinates(new Vector2(3, 5)));
        Assert.Equal(new Vector3(4, -6, 2), HexagonalGrid.GetCubeCoordinates(new Vector2(4, 4)));
        Assert.Equal(new Vector3(1, -1, 0), HexagonalGrid.GetNeighbor(Vector3.zero, 0));
        Assert.Equal(new Vector3(0, -1, 1), HexagonalGrid.GetNeighbor(Vector3.zero, 5));
        Assert.Empty(HexagonalGrid.GetRing(Vector3.zero, 0));
        List<Vector3> ring = HexagonalGrid.GetRing(Vector3.zero, 2);
        Assert.Equal(12, ring.Distinct().Count());
        // Cube distance from the origin is half the sum of the absolute coordinates, so every ring
        // cell must give 2.
        Assert.All(ring, v => Assert.Equal(2f, (Mathf.Abs(v.x) + Mathf.Abs(v.y) + Mathf.Abs(v.z)) / 2));
        Assert.Equal(7, HexagonalGrid.GetRange(Vector3.zero, 1).Count);
        // Range 2 holds 1 + 6 + 12 = 19 coordinates, and the origin is two steps from (2, -1, -1),
        // so it is included.
        Assert.Equal(19, HexagonalGrid.GetRange(new Vector3(2, -1, -1), 2).Count);
        Assert.Contains(new Vector3(0, 0, 0), HexagonalGrid.GetRange(new Vector3(2, -1, -1), 2));
        // Only b gets coordinates set; the expected distance of 2 matches a at the origin.
        Tile a = new GameObject().AddComponent<Tile>();
        Tile b = new GameObject().AddComponent<Tile>();
        b.cubeCoordinates = new Vector3(2, -1, -1);
        Assert.Equal(2, HexagonalGrid.GetDistance(a, b));
    }
}
