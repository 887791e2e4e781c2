using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Plays the part of Unity's editor: builds each level's objects and prefabs as its scene would
/// hold them, with blank placeholder art and plain values.
/// </summary>
public static class Levels
{
    public static void Register()
    {
        Engine.RegisterLevel("menu", Menu);
        Engine.RegisterLevel("tuto", Tuto);
        Engine.RegisterLevel("pimp", Pimp);
        Engine.RegisterLevel("battle", Battle);
    }

    static void Menu()
    {
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        Blank(new GameObject("MainMenu").AddComponent<MainMenu>());
    }

    static void Tuto()
    {
        Game_TUTO game = Field<Game_TUTO>(new string[] { "2;0", "3;0", "4;0", "5;0" });
        game.spawn.Add(UnitPrefab(typeof(Knight_TUTO), Unit.Team.player));
        game.spawn.Add(UnitPrefab(typeof(Archer_TUTO), Unit.Team.player));
        game.spawn.Add(UnitPrefab(typeof(Assassin_TUTO), Unit.Team.player));
        Place(UnitPrefab(typeof(Knight_TUTO), Unit.Team.enemy), "4;3", "EnemyKnight").GetComponent<Unit>().life = 1;
        Place(UnitPrefab(typeof(Archer_TUTO), Unit.Team.enemy), "7;5", "EnemyArcher");
        game.enemiesBackup.Add(Place(UnitPrefab(typeof(Knight_TUTO), Unit.Team.enemy), "3;7", "BackupKnight"));
        game.enemiesBackup.Add(Place(UnitPrefab(typeof(Assassin_TUTO), Unit.Team.enemy), "6;7", "BackupAssassin"));
        game.alliesBackup.Add(Place(UnitPrefab(typeof(Assassin_TUTO), Unit.Team.player), "5;5", "Prisoner"));
        foreach (GameObject backup in game.enemiesBackup)
        {
            backup.SetActive(false);
        }
        game.alliesBackup[0].SetActive(false);
    }

    static void Pimp()
    {
        Game_Pimp game = Field<Game_Pimp>(new string[] { "1;7", "3;7", "5;7", "7;7", "2;6", "4;6", "6;6", "8;6" });
        // The player's units wait disabled until PlaceElements has them where they stand.
        Place(UnitPrefab(typeof(Knight), Unit.Team.player), "3;1", "Knight").GetComponent<Unit>().enabled = false;
        Place(UnitPrefab(typeof(Archer), Unit.Team.player), "5;0", "Archer").GetComponent<Unit>().enabled = false;
        Place(UnitPrefab(typeof(Assassin), Unit.Team.player), "6;1", "Assassin").GetComponent<Unit>().enabled = false;
        Type[] waves = { typeof(Knight), typeof(Archer), typeof(Assassin), typeof(Knight), typeof(Archer), typeof(Assassin), typeof(Knight), typeof(Knight) };
        for (int i = 0; i < waves.Length; i++)
        {
            game.spawn.Add(UnitPrefab(waves[i], Unit.Team.enemy));
            game.spawnI.Add(i / 2);
        }
        GameObject fort = new GameObject("fort");
        GameObject gate = new GameObject("gate");
        Piece(fort, new Vector3(4, 0.5f, -1.5f));
        Piece(fort, new Vector3(12, 0.5f, -1.5f));
        Piece(gate, new Vector3(8, 0.5f, -1.5f));
    }

    static void Battle()
    {
        Game game = Field<Game>(new string[] { "2;0", "3;0", "4;0" });
        game.spawn.Add(UnitPrefab(typeof(Knight), Unit.Team.player));
        game.spawn.Add(UnitPrefab(typeof(Archer), Unit.Team.player));
        game.spawn.Add(UnitPrefab(typeof(Assassin), Unit.Team.player));
        Place(UnitPrefab(typeof(Knight), Unit.Team.enemy), "4;4", "EnemyKnight");
        Place(UnitPrefab(typeof(Archer), Unit.Team.enemy), "6;6", "EnemyArcher");
    }

    /// <summary>
    /// What the three battle levels share: camera, wall hider, ground, grid, effects, tile editor,
    /// a few obstacles and a wall, and the game object of type T with spawn-zone tiles.
    /// </summary>
    static T Field<T>(string[] spawnZone) where T : Game, new()
    {
        GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        Blank(cam.AddComponent<CameraMove>());
        cam.transform.position = new Vector3(8, 13, -6);
        cam.transform.LookAt(new Vector3(8, 0, 5));
        GameObject hider = new GameObject("RendererWall");
        hider.AddComponent<RendererWall>();
        hider.AddComponent<BoxCollider>().isTrigger = true;
        hider.transform.parent = cam.transform;
        hider.transform.position = new Vector3(8, 7.5f, -0.5f);
        hider.transform.localScale = new Vector3(12, 13, 12.5f);
        new GameObject("GlobalInformation").AddComponent<GlobalInformation>();
        Block("Level", null, new Vector3(8, -0.15f, 5), new Vector3(60, 0.1f, 60)).tag = "level";

        Grid grid = new GameObject("Grid").AddComponent<Grid>();
        grid.tile = Block("Tile", typeof(Tile), Vector3.zero, new Vector3(1.732f, 0.2f, 1.5f), true);
        grid.tile.tag = "tile";
        grid.x = 10;
        grid.y = 8;
        IEnumerator generation = grid.GenerateGrid(grid.x, grid.y, grid.startPosition);
        while (generation.MoveNext())
        {
        }

        PartList parts = new GameObject("PartList").AddComponent<PartList>();
        parts.partGood = Block("good", null, Vector3.zero, Vector3.one * 0.3f, true, "Untagged", false);
        parts.partBad = Block("bad", null, Vector3.zero, Vector3.one * 0.3f, true, "Untagged", false);
        parts.partPerf = Block("perfect", null, Vector3.zero, Vector3.one * 0.3f, true, "Untagged", false);
        parts.partDamage = Block("damage", typeof(ParticleSystem), Vector3.zero, Vector3.one * 0.3f, true, "Untagged", false);

        TileEditor editor = new GameObject("TileEditor").AddComponent<TileEditor>();
        editor.wall = Block("Wall", typeof(Obstacle), Vector3.zero, new Vector3(1.5f, 3, 1.3f), true, "obstacle");
        editor.obstacle = Block("Obstacle", typeof(Obstacle), Vector3.zero, new Vector3(1.2f, 1.2f, 1.2f), true, "obstacle");
        editor.obstacleM = Block("ObstacleM", typeof(Obstacle), Vector3.zero, new Vector3(1.2f, 1.2f, 1.2f), true, "obstacle");
        Block("Glass", null, new Vector3(0, 0.9f, 0), new Vector3(1, 0.6f, 1)).transform.parent = editor.obstacleM.transform;
        Place(editor.obstacle, "2;4", "Rock", 0);
        Place(editor.obstacle, "7;3", "Rock", 0);
        Place(editor.wall, "5;2", null, 0);

        foreach (string name in spawnZone)
        {
            TileAt(name).tile = Tile.onTile.spawnZone;
        }
        GameObject gameObject = new GameObject("Game");
        T game = gameObject.AddComponent<T>();
        gameObject.AddComponent<AI_Enemy>();
        Blank(game);
        game.playerTurn = true;
        game.actionPoints = game.maxActionPoints = 3;
        return game;
    }

    /// <summary>A unit prefab of that class: blank art named after its fields, plain stats.</summary>
    static GameObject UnitPrefab(Type type, Unit.Team team)
    {
        GameObject g = Block(type.Name, type, Vector3.zero, Vector3.one, true, "unit");
        Unit u = g.GetComponent<Unit>();
        Blank(u);
        u.team = team;
        u.moveSpeed = 4;
        u.death = new AnimationClip { name = "death" };
        if (type.Name.StartsWith("Knight"))
        {
            Stats(u, 5, 3, 1, 3);
            type.GetField("timer").SetValue(u, 1f);
        }
        else if (type.Name.StartsWith("Archer"))
        {
            Stats(u, 3, 2, 3, 2);
            g.AddComponent<LineRenderer>().enabled = false;
            type.GetField("circle").SetValue(u, Block("Circle", null, Vector3.zero, new Vector3(1.5f, 0.05f, 1.5f), true, "Untagged", false));
            type.GetField("targetPrefab").SetValue(u, Block("Target", null, Vector3.zero, new Vector3(1, 0.05f, 1), true, "Untagged", false));
            type.GetField("Arrow").SetValue(u, Block("Arrow", null, Vector3.zero, new Vector3(0.1f, 0.1f, 0.8f), true, "Untagged", false));
        }
        else
        {
            Stats(u, 3, 2, 1, 4);
            type.GetField("timer").SetValue(u, 3f);
        }
        return g;
    }

    static void Stats(Unit u, int life, int damage, int range, int movement)
    {
        u.life = u.maxLife = life;
        u.damage = damage;
        u.range = range;
        u.movement = movement;
    }

    /// <summary>Gives every empty texture field a blank placeholder named after the field.</summary>
    static void Blank(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields())
        {
            if (f.FieldType == typeof(Texture2D) && f.GetValue(c) == null)
            {
                f.SetValue(c, new Texture2D(128, 128) { name = f.Name });
            }
        }
    }

    /// <summary>A box with a renderer, a collider unless it is not solid, and an optional component; or a prefab of it.</summary>
    static GameObject Block(string name, Type component, Vector3 position, Vector3 scale, bool prefab = false, string tag = "Untagged", bool solid = true)
    {
        GameObject g = prefab ? Engine.Prefab(name) : new GameObject(name);
        g.tag = tag;
        g.transform.position = position;
        g.transform.localScale = scale;
        g.AddComponent<MeshRenderer>();
        if (solid)
        {
            g.AddComponent<BoxCollider>();
        }
        if (component != null)
        {
            g.AddComponent(component);
        }
        return g;
    }

    static void Piece(GameObject parent, Vector3 position)
    {
        Block(parent.name + " piece", null, position, new Vector3(3, 2, 1)).transform.parent = parent.transform;
    }

    static Tile TileAt(string name)
    {
        string[] ij = name.Split(';');
        return HexagonalGrid.GetTileGrid(HexagonalGrid.GetCubeCoordinates(new Vector2(int.Parse(ij[0]), int.Parse(ij[1]))));
    }

    /// <summary>A copy of the prefab standing on the named tile, height above it.</summary>
    static GameObject Place(GameObject prefab, string tile, string name, float height = 1.5f)
    {
        Tile t = TileAt(tile);
        GameObject g = (GameObject)Object.Instantiate(prefab, t.transform.position + new Vector3(0, height, 0), Quaternion.identity);
        if (name != null)
        {
            g.name = name;
        }
        if (g.GetComponent<Obstacle>())
        {
            g.GetComponent<Obstacle>().tile = t;
        }
        return g;
    }
}
