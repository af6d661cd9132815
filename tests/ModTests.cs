using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocksTilePatcher;
using Il2CppScheduleOne.Tiles;
using MelonLoader;
using UnityEngine;
using Xunit;
using Grid = Il2CppScheduleOne.Tiles.Grid;

// One class, so that xunit runs the tests one at a time: the stand-in scene and the Harmony patch
// are shared.
public class ModTests : IDisposable
{
    /// <summary>
    /// The stairs Build makes for the docks; once they are hidden, Find returns null for this path.
    /// </summary>
    private const string StairsPath = "@Properties/DocksWarehouse/IndustrialShed/dockshed/Stairs (2)";
    private readonly TextWriter _stdout = Console.Out;
    private readonly StringWriter _log = new();

    // As MelonLoader does: one Mod, the class the assembly's MelonInfo names, initialized once for
    // the whole run.
    private static readonly MelonMod Loaded = (MelonMod)Activator.CreateInstance(
        typeof(Mod).Assembly.GetCustomAttribute<MelonInfoAttribute>().SystemType);
    static ModTests() => Loaded.OnInitializeMelon();

    /// <summary>
    /// xunit makes a new instance for each test, so each test captures its own empty log.
    /// </summary>
    public ModTests() => Console.SetOut(_log);

    public void Dispose()
    {
        Console.SetOut(_stdout);
        // Destroy detaches "@Properties" from the roots, so the next Build's Find misses it and
        // makes a fresh root.
        UnityEngine.Object.Destroy(GameObject.Find("@Properties"));
    }

    private static GameObject Add(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        return go;
    }

    // "@Properties/<building>/IndustrialShed" holding the stairs, a container, the fence if asked
    // and a grid with the given tiles, each with an AvailableOffset of 0.25.
    private static Grid Build(string building, string gridName, bool fence, params (int x, int y)[] tiles)
    {
        // Reuses the root when one test builds two buildings.
        var root = GameObject.Find("@Properties") ?? new GameObject("@Properties");
        var shed = Add("IndustrialShed", Add(building, root.transform).transform).transform;
        Add("Stairs (2)", Add("dockshed", shed).transform);
        if (fence) Add("Fence (8)", Add("Catwalk fence", shed).transform);
        var grid = Add(gridName, shed).AddComponent<Grid>();
        grid.Container = Add("Container", shed).transform;
        foreach (var (x, y) in tiles)
        {
            var tile = Add($"Grid [{x},{y}]", grid.transform).AddComponent<Tile>();
            tile.InitializePropertyTile(x, y, 0.25f, grid);
            grid.RegisterTile(tile);
        }
        return grid;
    }

    /// <summary>
    /// Three inclusive rectangles (xFrom, xTo, yFrom, yTo): (9,16,10,12) gives x 9..16 and y
    /// 10..12, 8 × 3 = 24 coordinates, and each of the others 3 × 7 = 21, so 66 in all.
    /// </summary>
    private static IEnumerable<(int x, int y)> Footprint() =>
        from r in new[] { (9, 16, 10, 12), (25, 27, 30, 36), (0, 2, 30, 36) }
        from x in Enumerable.Range(r.Item1, r.Item2 - r.Item1 + 1)
        from y in Enumerable.Range(r.Item3, r.Item4 - r.Item3 + 1)
        select (x, y);

    [Fact]
    public void WakingTheDocksGridAddsTheMissingFootprintTilesAndHidesTheStairs()
    {
        var grid = Build("DocksWarehouse", "MainGrid", true, (0, 5), (9, 10));
        // Child 1 is the (9,10) tile; the test later checks that the grid still maps (9,10) to
        // this same object rather than to a new one.
        var kept = grid.transform.GetChild(1);

        grid.Awake();

        // (9,10) already existed and is checked separately; every other footprint coordinate must
        // be present, e.g. (16,12) at (8, 0, 6).
        foreach (var (x, y) in Footprint().Where(c => c != (9, 10)))
        {
            var tile = grid.GetTile(new Coordinate(x, y));
            Assert.Equal($"Grid [{x},{y}]", tile.name);
            Assert.Same(grid.transform, tile.transform.parent);
            Assert.Equal(new Vector3(x * 0.5f, 0, y * 0.5f), tile.transform.localPosition);
            Assert.Equal(0.25f, tile.AvailableOffset);
        }
        Assert.Same(kept, grid.GetTile(new Coordinate(9, 10)).transform);
        Assert.Null(GameObject.Find(StairsPath)); // Find sees active objects only
    }

    [Fact]
    public void GridsOtherThanTheDocksMainGridAreLeftAsTheyWere()
    {
        // Two near misses: the docks building with another grid name, and "MainGrid" in another
        // building.
        var renamed = Build("DocksWarehouse", "OtherGrid", true, (0, 5));
        var elsewhere = Build("Barn", "MainGrid", true, (0, 5));

        renamed.Awake();
        elsewhere.Awake();

        Assert.Equal(1, renamed.transform.childCount);
        Assert.Equal(1, elsewhere.transform.childCount);
        Assert.NotNull(GameObject.Find(StairsPath));
    }

    [Fact]
    public void WithoutTheTemplateTileNothingIsAddedAndTheStairsStay()
    {
        // There is no (0,5) tile to copy from.
        var grid = Build("DocksWarehouse", "MainGrid", true, (0, 0));

        grid.Awake();

        Assert.Equal(1, grid.transform.childCount);
        Assert.NotNull(GameObject.Find(StairsPath));
        Assert.Contains("template (0,5) not found", _log.ToString());
    }

    [Fact]
    public void LoadingMainCopiesTheFenceUnderTheDocksContainerAndListsTheGridChildren()
    {
        var grid = Build("DocksWarehouse", "MainGrid", true, (0, 5));
        grid.Awake();

        // A scene other than "Main" must change nothing.
        Loaded.OnSceneWasLoaded(1, "Menu");
        Assert.Equal(0, grid.Container.childCount);
        Assert.DoesNotContain("Child: ", _log.ToString());

        Loaded.OnSceneWasLoaded(2, "Main");
        Assert.Equal(1, grid.Container.childCount);
        Assert.Equal("Fence (8)(Clone)", grid.Container.GetChild(0).name);
        Assert.Equal(270f, grid.Container.GetChild(0).localRotation.eulerAngles.y);
        // Every grid child, the original tile and each added one, must appear in the log.
        for (var i = 0; i < grid.transform.childCount; i++)
            Assert.Contains($"Child: {grid.transform.GetChild(i).name}", _log.ToString());
    }

    [Fact]
    public void LoadingMainWithoutTheFenceCopiesNothingAndLogsIt()
    {
        var grid = Build("DocksWarehouse", "MainGrid", false, (0, 5));
        grid.Awake();

        Loaded.OnSceneWasLoaded(2, "Main");

        Assert.Equal(0, grid.Container.childCount);
        Assert.Contains("[FenceDuplicator] NOT FOUND", _log.ToString());
    }
}
