// Plays MelonLoader and the game: builds a small scene in the stand-in, loads the mod named by
// its assembly's MelonInfo, wakes every grid, loads the scene "Main" and prints what changed.
using System;
using System.Reflection;
using Il2CppScheduleOne.Tiles;
using MelonLoader;
using UnityEngine;
using Grid = Il2CppScheduleOne.Tiles.Grid;

// Makes the object and moves it under the parent; a null parent leaves it among the scene's root
// objects.
GameObject Add(string name, Transform parent)
{
    var go = new GameObject(name);
    go.transform.parent = parent;
    return go;
}

// Builds "@Properties/<building>/IndustrialShed" holding a "MainGrid" grid and a "Container"
// beside it, with one tile per coordinate; tiles are only registered, and the grid's coordinate
// lookup is filled from them when Awake runs.
Grid AddGrid(string building, params (int x, int y)[] tiles)
{
    // The "@Properties" root made below must exist before the first call; Find gives null
    // otherwise and reading .transform throws.
    var shed = Add("IndustrialShed", Add(building, GameObject.Find("@Properties").transform).transform).transform;
    var grid = Add("MainGrid", shed).AddComponent<Grid>();
    grid.Container = Add("Container", shed).transform;
    foreach (var (x, y) in tiles)
    {
        var tile = Add($"Grid [{x},{y}]", grid.transform).AddComponent<Tile>();
        // The tile keeps its coordinate and the 0.25 offset; its name comes from the line above.
        tile.InitializePropertyTile(x, y, 0.25f, grid);
        grid.RegisterTile(tile);
    }
    return grid;
}

new GameObject("@Properties");
var docks = AddGrid("DocksWarehouse", (0, 5), (9, 10), (9, 11));
// Puts the stairs at "@Properties/DocksWarehouse/IndustrialShed/dockshed/Stairs (2)", beside the
// grid in the docks shed.
var stairs = Add("Stairs (2)", Add("dockshed", docks.transform.parent).transform);
Add("Fence (8)", Add("Catwalk fence", docks.transform.parent).transform).transform.localPosition = new Vector3(3, 1, 4);
// A second building with the same layout and template tile, so the output also shows a grid
// outside the docks.
var barn = AddGrid("Barn", (0, 5));

var info = Assembly.Load("DocksTilePatcher").GetCustomAttribute<MelonInfoAttribute>();
var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
// Initialization comes before any grid wakes and before the scene load, the order in which the
// loader and the game run them.
mod.OnInitializeMelon();
docks.Awake();
barn.Awake();
mod.OnSceneWasLoaded(1, "Main");

foreach (var grid in new[] { docks, barn })
    Console.WriteLine($"{grid.transform.parent.parent.name} grid: {grid.transform.childCount} tiles");
// GetTile gives null for a coordinate missing from the lookup, so the next line needs (16,12) to
// have been filled in.
var added = docks.GetTile(new Coordinate(16, 12));
Console.WriteLine($"Added tile: {added.name} at {added.transform.localPosition}, AvailableOffset {added.AvailableOffset}");
Console.WriteLine($"Stairs active: {stairs.activeSelf}");
var fence = docks.Container.GetChild(0);
Console.WriteLine($"Fence copy: {fence.name} under {fence.parent.name}, Y rotation {fence.localRotation.eulerAngles.y}");
