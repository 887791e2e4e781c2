/*
 * Exercises each unit's actions in the battle level, after Battle has ended the placement turn. It
 * covers the knight's move and timed slashes, the archer's drawn shot, the assassin's tap sequence
 * and leftover move, the enemy turn, and the display of life and death. Tests select a unit with
 * Act, open its move or attack icon, click target tiles, then read life, action points, tile state
 * and colours. Action points start at three each turn, and the asserts show what each step costs.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class UnitTests : Play
{
    /// <summary>
    /// Found by name on each access, so it follows the enemy knight of the level loaded by the
    /// current test.
    /// </summary>
    Unit EnemyKnight { get { return Find("EnemyKnight").GetComponent<Unit>(); } }

    [Fact]
    public void KnightMovesThenSlashesForDamageFromTheTiming()
    {
        Battle();
        GameObject knight = Find("Knight(Clone)");
        // An attack aimed at the far tile (9, 7) costs nothing and leaves canAttack set.
        Act(knight, 2);
        Click(TileAt(9, 7));
        Do("wait 0.2");
        Assert.Equal(3, Actions);
        Assert.True(knight.GetComponent<Unit>().canAttack);
        // A move cancelled by clicking off the board keeps the knight on (2, 0) with three points;
        // the next move icon colours the reachable tile (3, 3) cyan.
        Act(knight, 1);
        ClickOffTheBoardAfter(TileAt(3, 3));
        Assert.Same(TileAt(2, 0), knight.GetComponent<Unit>().tile);
        Assert.Equal(3, Actions);
        Act(knight, 1);
        Assert.Equal(Color.cyan, TileAt(3, 3).GetComponent<MeshRenderer>().material.color);
        Click(TileAt(3, 3));
        Do("wait 2");
        Assert.Same(TileAt(3, 3), knight.GetComponent<Unit>().tile);
        Assert.Equal(Tile.onTile.none, TileAt(2, 0).tile);
        Act(knight, 2);
        Click(TileAt(4, 4));
        // Timed slashes take the enemy knight at (4, 4) from 5 life to 2, spawn a perfect marker
        // and clear canAttack; with the move, two points are spent, leaving 1.
        Slash();
        Do("wait 0.2");
        Assert.Equal(2, EnemyKnight.life);
        Assert.Equal(1, Actions);
        Assert.False(knight.GetComponent<Unit>().canAttack);
        Assert.Contains(Object.FindObjectsOfType<GameObject>(), g => g.name == "perfect(Clone)");
    }

    [Fact]
    public void KnightLateSlashesCostDamage()
    {
        Battle();
        GameObject knight = Find("Knight(Clone)");
        Act(knight, 1);
        Click(TileAt(3, 3));
        Do("wait 2");
        Act(knight, 2);
        Click(TileAt(4, 4));
        // Late slashes leave the enemy at 3 life, one more than timed ones, and spawn a bad
        // marker.
        Slash(true);
        Do("wait 0.2");
        Assert.Equal(3, EnemyKnight.life);
        Assert.Contains(Object.FindObjectsOfType<GameObject>(), g => g.name == "bad(Clone)");
    }

    [Fact]
    public void ArcherDrawsAimsAndShootsTheFirstUnitOnTheArc()
    {
        Battle();
        GameObject archer = Find("Archer(Clone)");
        Act(archer, 2);
        Click(TileAt(9, 7));
        Do("wait 0.2");
        Assert.Equal(3, Actions);
        // The aim point lies behind the archer on the ground plane at y -0.1, at 1/2.5 of the
        // vector toward the enemy; for example, an enemy 5 units east gives a point 2 units west.
        Act(archer, 2);
        Click(archer);
        Vector3 ground = new Vector3(archer.transform.position.x, -0.1f, archer.transform.position.z);
        Do("wait 0.2");
        Point(archer.GetComponent<Unit>().tile);
        Do("down", "wait 1");
        Vector3 aim = ground - (EnemyKnight.transform.position - ground) / 2.5f;
        aim.y = -0.1f;
        Vector3 p = Camera.main.WorldToScreenPoint(aim);
        Do("mouse " + p.x + " " + p.y, "wait 0.2");
        // While aiming, some tile must take the colour (0.9, 0.7, 0.6).
        Assert.Contains(Grid.listTiles.Values, t => t.GetComponent<MeshRenderer>().material.color.Equals(new Color(0.9f, 0.7f, 0.6f, 1)));
        // Releasing shoots: the enemy drops from 5 life to 3, the arrow ends up parented to it,
        // and one point is spent.
        Do("up", "wait 3");
        Assert.Equal(3, EnemyKnight.life);
        Assert.Same(EnemyKnight.transform, Find("arrow").transform.parent);
        Assert.Equal(2, Actions);
    }

    [Fact]
    public void AssassinTapsFiveCirclesThenSpendsItsMoveLeft()
    {
        Battle();
        GameObject assassin = Find("Assassin(Clone)");
        // Moving to (4, 3) leaves one step in moveLeft.
        Act(assassin, 1);
        Click(TileAt(4, 3));
        Do("wait 2");
        Assert.Equal(1, assassin.GetComponent<Assassin>().moveLeft);
        Act(assassin, 2);
        Click(TileAt(4, 4));
        Do("wait 0.2");
        // The five circles are tapped in order, with the pointer moved away after each; the first
        // gets an extra click. The enemy must be left at 1 life.
        foreach (string circle in new[] { "tt1", "tt2", "tt3", "tt4", "tt5" })
        {
            PointAt(Shown(circle));
            Do("click", "mouse 5 5");
            if (circle == "tt1")
            {
                Do("click");
            }
        }
        Do("wait 2");
        Assert.Equal(1, EnemyKnight.life);
        Assert.Equal(Color.cyan, TileAt(3, 3).GetComponent<MeshRenderer>().material.color);
        // The leftover step moves the assassin to the cyan tile (3, 3) without spending a point,
        // so one action point remains and moveLeft drops to 0.
        Click(TileAt(3, 3));
        Do("wait 1");
        Assert.Same(TileAt(3, 3), assassin.GetComponent<Unit>().tile);
        Assert.Equal(0, assassin.GetComponent<Assassin>().moveLeft);
        Assert.Equal(1, Actions);
    }

    [Fact]
    public void AssassinsLeftoverMoveNeedsAFreeTileAndLastsOneTurn()
    {
        Battle();
        GameObject assassin = Find("Assassin(Clone)");
        Act(assassin, 1);
        Click(TileAt(4, 1));
        Do("wait 2");
        // With (4, 1) boxed in there is no free tile for the leftover step, and by the next player
        // turn moveLeft is 0.
        BoxIn(TileAt(4, 1));
        Act(assassin, 2);
        Click(TileAt(4, 2));
        Do("wait 0.5");
        Assert.Equal(1, Actions);
        DefeatThenEndTurn(Unit.Team.enemy);
        WaitForPlayerTurn();
        Assert.Equal(0, assassin.GetComponent<Assassin>().moveLeft);
    }

    [Fact]
    public void EnemyTurnSpendsItsPointsMovingAndAttacking()
    {
        Battle();
        Vector3 before = Find("EnemyKnight").transform.position;
        // With (6, 6) boxed in, the enemy turn must log a move, shift the enemy knight and bring
        // the player team's total life below 11 without logging an exception.
        BoxIn(TileAt(6, 6));
        EndTurn();
        Do("wait 3");
        Assert.Equal("ENEMY", Object.FindObjectOfType<Game>().whoTurn);
        WaitForPlayerTurn();
        Assert.Contains(Engine.Logs, l => l.StartsWith("player in move"));
        Assert.NotEqual(before, Find("EnemyKnight").transform.position);
        Assert.True(Team(Unit.Team.player).Sum(u => u.GetComponent<Unit>().life) < 11);
        Assert.DoesNotContain(Engine.Logs, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void LifeShowsInHeartsAndDeathSinksTheUnit()
    {
        Battle();
        Click(Find("EnemyKnight"));
        Do("wait 0.2");
        // Selecting the enemy knight colours (4, 3) reddish, and a second click restores white.
        Assert.Equal(new Color(0.55f, 0.25f, 0.25f, 1), TileAt(4, 3).GetComponent<MeshRenderer>().material.color);
        Do("click", "wait 0.2");
        Assert.Equal(Color.white, TileAt(4, 3).GetComponent<MeshRenderer>().material.color);
        Unit knight = EnemyKnight;
        // Two damage shows the damage particle at texture offset (0.5, 0.75) and turns the first
        // two of five hearts white.
        knight.TakeDamage(2);
        Do("wait 0.1");
        Assert.Equal(new Vector2(0.5f, 0.75f), Find("damage(Clone)").GetComponent<ParticleSystem>().renderer.material.mainTextureOffset);
        Assert.Equal(new[] { Color.white, Color.white, Color.red, Color.red, Color.red }, knight.hLife.Select(h => h.GetComponent<GUITexture>().color));
        // Three more damage empties the hearts, removes the unit from allUnits, frees its tile and
        // plays death, with its parent ending below it.
        knight.TakeDamage(3);
        Do("wait 1.2");
        Assert.Empty(knight.hLife);
        Assert.DoesNotContain(knight.gameObject, Game.allUnits);
        Assert.Equal(Tile.onTile.none, knight.tile.tile);
        Assert.Equal("death", knight.animation.playing.name);
        Assert.True(knight.transform.parent.position.y < knight.transform.position.y);
    }
}
