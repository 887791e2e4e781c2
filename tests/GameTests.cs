/*
 * Plays menus and whole levels through typed input and asserts on what Engine records: the level
 * loaded, the texts drawn, the logs and the Quit flag. The tests check that the menu gates the
 * fortress behind the tutorial and walk through a guided tutorial to its end. They also cover
 * losing the tutorial and the fortress, holding four fortress waves, and the turn cycle of a
 * battle until one side wins or loses. Screen points such as 200 438 and 200 518 are menu buttons,
 * and keys T and R change menu state, as the asserts after them show. Fixed waits let animations
 * and enemy turns finish before state is read.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GameTests : Play
{
    [Fact]
    public void MenuOpensTheFortressOnlyAfterTheTutorial()
    {
        Start("menu");
        // Before the tutorial, the fortress button shows a refusal, and clicking it leaves the
        // menu loaded.
        Do("mouse 200 438");
        Assert.True(Shows("You don't have a fortress yet!"));
        Do("click");
        Assert.Equal("menu", Engine.Level);
        // Key T sets the static tutorial flags; the button at 200 518 then shows a different
        // refusal and again leaves the menu loaded.
        Do("key T");
        Assert.True(Knight_TUTO.tuto && Game_TUTO.tuto);
        Do("mouse 200 518");
        Assert.True(Shows("You already attack a fortress today!"));
        Do("click");
        Assert.Equal("menu", Engine.Level);
        // After key R there is a single MainMenu with tutoDone false, and the same button now
        // loads the tuto level.
        Do("key R");
        Assert.Single(Object.FindObjectsOfType<MainMenu>());
        Assert.False(Object.FindObjectOfType<MainMenu>().tutoDone);
        Do("mouse 200 518", "click");
        Assert.Equal("tuto", Engine.Level);
        Start("menu");
        // After two clicks on the button at 200 129, Engine.Quit is set.
        Do("mouse 200 129", "click", "click");
        Assert.True(Engine.Quit);
        // The output writer is shared by both Start calls, so four level lines and one quit line
        // are expected; the second menu line falls where key R was pressed, and refused clicks add
        // none.
        string[] shown = output.ToString().Split(Environment.NewLine).Where(l => l.StartsWith("level") || l == "quit").ToArray();
        Assert.Equal(new[] { "level menu", "level menu", "level tuto", "level menu", "quit" }, shown);
    }

    [Fact]
    public void TutorialGuidesTheFirstTurnAndEndsOnTheMenu()
    {
        Start("menu");
        // The tutorial's spawn tile (5, 0) must show green.
        Do("mouse 200 518", "click", "wait 0.5");
        Assert.True(Shows("Select a unit and tap inside the spawn to place it. Once you have finished, press 'End Turn'."));
        Assert.Equal(Color.green, TileAt(5, 0).GetComponent<MeshRenderer>().material.color);
        GameObject knight = Find("Knight_TUTO(Clone)");
        Click(knight);
        Click(TileAt(5, 0));
        Do("wait 0.2");
        EndTurn();
        Do("wait 0.5");
        // The knight placed on (5, 0) in the placement turn stays there once End Turn is pressed.
        Assert.Same(TileAt(5, 0), knight.GetComponent<Unit>().tile);
        Assert.True(Shows("Select an enemy to see its range."));
        // Opening the attack icon without attacking costs no action point.
        Act(knight, 2);
        Assert.Equal(3, Actions);
        Click(Find("EnemyKnight"));
        Do("wait 0.1");
        Assert.True(Shows("Look, an enemy is low life! Select a Knight, move near him and attack it."));
        // Clicking dismisses the hint; a move that ends with a click off the board keeps the
        // knight on (5, 0).
        Do("click");
        Act(knight, 1);
        ClickOffTheBoardAfter(TileAt(4, 2));
        Assert.Same(TileAt(5, 0), knight.GetComponent<Unit>().tile);
        // A real move to (4, 2), then an attack on (4, 3) with three slashes, after which the
        // enemy knight must have lost its Unit component or left Game.allUnits.
        Act(knight, 1);
        Click(TileAt(4, 2));
        Do("wait 1");
        Act(knight, 2);
        Click(TileAt(4, 3));
        Slash();
        Do("wait 0.3");
        Assert.True(Shows("Kill all the enemies to capture the fortress! Click to continue"));
        Do("click", "wait 1.5");
        Assert.False(Find("EnemyKnight").GetComponent<Unit>() && Game.allUnits.Contains(Find("EnemyKnight")));
        Act(Find("Archer_TUTO(Clone)"), 1);
        Click(TileAt(3, 1));
        // Game_TUTO.tuto stays set through the scripted enemy phase, and twelve seconds later the
        // player has three action points again.
        Do("wait 4");
        Assert.True(Game_TUTO.tuto);
        Do("wait 12");
        Assert.Equal(3, Actions);
        // Zeroing the enemy archer's life leads, after End Turn, to the backup knight and the
        // prisoner, whose scripted texts are checked with long waits between them.
        Find("EnemyArcher").GetComponent<Unit>().life = 0;
        Do("wait 1.5");
        EndTurn();
        Do("wait 3");
        Assert.True(Find("BackupKnight").activeSelf);
        Assert.True(Shows("We've made it to the fortress! Enemies got backup."));
        Do("wait 8");
        Assert.True(Shows("Don't worry, some prisonners in the fortress join your side!"));
        Assert.Contains(Find("Prisoner"), Game.allUnits);
        Do("wait 11");
        // Defeating the enemies ends the tutorial on the menu with tutoDone set, and the fortress
        // button at 200 438 then loads the pimp level.
        DefeatThenEndTurn(Unit.Team.enemy);
        Do("wait 0.5");
        MainMenu menu = Object.FindObjectOfType<MainMenu>();
        Assert.True(menu.showMenu && menu.tutoDone);
        Do("mouse 200 438", "click");
        Assert.Equal("pimp", Engine.Level);
    }

    [Fact]
    public void LosingTheTutorialBringsTheMenuBack()
    {
        Start("menu");
        // Here key T is pressed after the tutorial button has been clicked.
        Do("mouse 200 518", "click", "key T", "wait 0.5");
        EndTurn();
        WaitForPlayerTurn();
        DefeatThenEndTurn(Unit.Team.player);
        Assert.True(Object.FindObjectOfType<MainMenu>().showMenu);
        Do("wait 5");
        // No enemyturn log may follow the loss, so the turn cycle stops once the player has lost.
        Assert.DoesNotContain("enemyturn", Engine.Logs.SkipWhile(l => l != "PLAYER LOSE!"));
    }

    [Fact]
    public void TutorialWaveClearedInTheEnemyTurnGivesOnePlayerTurn()
    {
        Start("menu");
        Do("mouse 200 518", "click", "key T", "wait 0.5");
        EndTurn();
        WaitForPlayerTurn();
        EndTurn();
        Do("wait 3");
        // The enemies are killed during the enemy's own turn; after thirty seconds the backup has
        // arrived and exactly one End Turn button is enabled, so the player gets one turn.
        foreach (GameObject enemy in Team(Unit.Team.enemy))
        {
            enemy.GetComponent<Unit>().TakeDamage(10);
        }
        Do("wait 30");
        Assert.True(Find("BackupKnight").activeSelf);
        Assert.Single(Object.FindObjectsOfType<GUITexture>(), t => t.enabled && t.texture.name == "buttonEndTurn");
    }

    [Fact]
    public void LosingTheFortressEndsItsTurns()
    {
        Start("menu");
        // Key T before the fortress button unlocks the fortress, as the menu test shows.
        Do("key T", "mouse 200 438", "click", "wait 8.5");
        EndTurn();
        WaitForPlayerTurn();
        DefeatThenEndTurn(Unit.Team.player);
        Do("wait 5");
        Assert.True(Object.FindObjectOfType<MainMenu>().showMenu);
        Assert.DoesNotContain("enemyturn", Engine.Logs.SkipWhile(l => l != "PLAYER LOSE!"));
    }

    [Fact]
    public void FortressIsSetUpThenHoldsFourWaves()
    {
        Start("menu");
        Do("key T", "mouse 200 438", "click", "wait 0.5");
        Assert.Equal("pimp", Engine.Level);
        Assert.True(Shows("You can move obstacles and units in order to prepare the defense of your fortress!"));
        Do("wait 8");
        // During setup, clicking an obstacle and then a tile moves it, marking the new tile as an
        // obstacle and freeing the old one.
        GameObject rock = Find("Rock");
        Tile from = rock.GetComponent<Obstacle>().tile;
        Click(rock);
        Click(TileAt(1, 2));
        Do("wait 0.2");
        Assert.Same(TileAt(1, 2), rock.GetComponent<Obstacle>().tile);
        Assert.Equal(Tile.onTile.obstacle, TileAt(1, 2).tile);
        Assert.Equal(Tile.onTile.none, from.tile);
        // A unit is moved the same way, and it must stand on its new tile once the turn ends.
        GameObject knight = Find("Knight");
        Click(knight);
        Click(TileAt(2, 2));
        EndTurn();
        Do("wait 0.5");
        Assert.Same(TileAt(2, 2), knight.GetComponent<Unit>().tile);
        // Each of the four waves brings two enemies; killing them and ending the turn starts the
        // next, and after the fourth the menu shows with no exception logged.
        for (int wave = 0; wave < 4; wave++)
        {
            Assert.Equal(2, Team(Unit.Team.enemy).Count);
            WaitForPlayerTurn();
            DefeatThenEndTurn(Unit.Team.enemy);
        }
        Assert.True(Object.FindObjectOfType<MainMenu>().showMenu);
        Assert.DoesNotContain(Engine.Logs, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void BattleIsPlayedTurnByTurnUntilAWinner()
    {
        Start("battle");
        Do("wait 0.2");
        Click(Find("Knight(Clone)"));
        Click(TileAt(2, 0));
        Click(TileAt(4, 1));
        Do("wait 0.2");
        EndTurn();
        Do("wait 0.5");
        // The turn banner reads turn 1 with 3 action points; moving the assassin then leaves 2 and
        // clears its canMove.
        Assert.True(Shows("(1) PLAYER TURN: 3"));
        GameObject assassin = Find("Assassin(Clone)");
        Act(assassin, 1);
        Click(TileAt(8, 0));
        Do("wait 2");
        Assert.Equal(2, Actions);
        Assert.False(assassin.GetComponent<Unit>().canMove);
        // After End Turn the enemy plays, and the next player turn restores three points and the
        // assassin's move.
        EndTurn();
        Do("wait 3");
        Assert.Equal("ENEMY", Object.FindObjectOfType<Game>().whoTurn);
        Assert.Contains("enemyturn", Engine.Logs);
        WaitForPlayerTurn();
        Assert.Equal(3, Actions);
        Assert.True(assassin.GetComponent<Unit>().canMove);
        // Killing every enemy logs a win, and killing the player team afterwards still logs a loss
        // within twenty seconds.
        DefeatThenEndTurn(Unit.Team.enemy);
        Assert.Contains("PLAYER WIN!", Engine.Logs);
        foreach (GameObject unit in Team(Unit.Team.player))
        {
            unit.GetComponent<Unit>().TakeDamage(10);
        }
        Do("wait 20");
        Assert.Contains("PLAYER LOSE!", Engine.Logs);
    }

    [Fact]
    public void EnemyTurnThatKillsTheLastUnitEndsInALoss()
    {
        // The knight moves to (3, 3), the other two player units die and the knight is left with 1
        // life, so the enemy turn can finish the team.
        Battle();
        GameObject knight = Find("Knight(Clone)");
        Act(knight, 1);
        Click(TileAt(3, 3));
        Do("wait 2");
        Find("Archer(Clone)").GetComponent<Unit>().TakeDamage(10);
        Find("Assassin(Clone)").GetComponent<Unit>().TakeDamage(10);
        knight.GetComponent<Unit>().TakeDamage(knight.GetComponent<Unit>().life - 1);
        Do("wait 1.5");
        EndTurn();
        Do("wait 30");
        Assert.Empty(Team(Unit.Team.player));
        Assert.Contains("PLAYER LOSE!", Engine.Logs);
        // A second End Turn after the loss must not lead to an exception line in the logs.
        EndTurn();
        Do("wait 15");
        Assert.DoesNotContain(Engine.Logs, l => l.StartsWith("Exception"));
    }
}
