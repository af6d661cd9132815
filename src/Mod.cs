/*
 * Adds missing tiles to the docks building grid and adjusts a few scene objects near it. A Harmony
 * postfix on Grid.Awake picks out the grid named MainGrid under DocksWarehouse and remembers it in
 * a static field. It then clones an existing tile into each empty cell of a fixed footprint,
 * registers every clone and reprocesses the grid's coordinate data. When the "Main" scene loads,
 * two coroutines run: one copies a catwalk fence into the remembered grid's container with a new
 * rotation, and one logs the grid object's child names. The fence step relies on the postfix
 * having already stored the grid.
 */
using System;
using System.Collections;
using HarmonyLib;
using MelonLoader;
using Il2CppScheduleOne.Tiles;
using UnityEngine;
using Grid = Il2CppScheduleOne.Tiles.Grid;

[assembly: MelonInfo(typeof(DocksTilePatcher.Mod), "DocksTilePatcher", "1.0.0", "")]

namespace DocksTilePatcher
{
    /// <summary>
    /// MelonLoader entry point; all shared state is static so the static Harmony postfix can reach
    /// it.
    /// </summary>
    public class Mod : MelonMod
    {

        /// <summary>
        /// The docks grid captured by Post_Awake and read later by RotateFence, so the postfix must
        /// have run for a docks grid before that coroutine uses it.
        /// </summary>
        private static Grid _grid;
        /// <summary>
        /// Lets the static patch methods log, since they cannot reach LoggerInstance; it is
        /// assigned before the patch is installed.
        /// </summary>
        internal static MelonLogger.Instance Log;

        /// <summary>
        /// Docks tiles that are added to the grid when missing.
        /// </summary>
        private static readonly Vector2Int[] _DocksFootprint = new Vector2Int[]
        {
            // x 9-16, y 10-12
            new(9, 10), new(9, 11), new(9, 12),
            new(10, 10), new(10, 11), new(10, 12),
            new(11, 10), new(11, 11), new(11, 12),
            new(12, 10), new(12, 11), new(12, 12),
            new(13, 10), new(13, 11), new(13, 12),
            new(14, 10), new(14, 11), new(14, 12),
            new(15, 10), new(15, 11), new(15, 12),
            new(16, 10), new(16, 11), new(16, 12),

            // x 25-27, y 30-36
            new(25, 30), new(25, 31), new(25, 32), new(25, 33), new(25, 34), new(25, 35), new(25, 36),
            new(26, 30), new(26, 31), new(26, 32), new(26, 33), new(26, 34), new(26, 35), new(26, 36),
            new(27, 30), new(27, 31), new(27, 32), new(27, 33), new(27, 34), new(27, 35), new(27, 36),

            // x 0-2, y 30-36
            new(0, 30), new(0, 31), new(0, 32), new(0, 33), new(0, 34), new(0, 35), new(0, 36),
            new(1, 30), new(1, 31), new(1, 32), new(1, 33), new(1, 34), new(1, 35), new(1, 36),
            new(2, 30), new(2, 31), new(2, 32), new(2, 33), new(2, 34), new(2, 35), new(2, 36),
        };


        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            Log.Msg("DocksTilePatcher loaded");

            // Awake is looked up including non-public methods, and Post_Awake is found by name
            // because it is private; Harmony then calls it after each Grid.Awake with the awaking
            // grid as __instance.
            HarmonyInstance.Patch(
                typeof(Grid).GetMethod("Awake",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.Public | 
                    System.Reflection.BindingFlags.NonPublic),
                postfix: new HarmonyMethod(
                    typeof(Mod).GetMethod(nameof(Post_Awake),
                        System.Reflection.BindingFlags.Static |
                        System.Reflection.BindingFlags.Public |
                        System.Reflection.BindingFlags.NonPublic)));
            
        }

        public override void OnSceneWasLoaded(int buildIndex, string scene)
        {
            // The docks and their grid exist in "Main" only.
            if (scene == "Main")
            {
                MelonCoroutines.Start(RotateFence());
                MelonCoroutines.Start(LogGridChildren());
            }
        }
        /// <summary>
        /// Scene path of the fence to copy; GameObject.Find resolves it from the scene root through
        /// each named parent.
        /// </summary>
        private const string SourcePath = "@Properties/DocksWarehouse/IndustrialShed/Catwalk fence/Fence (8)";
        private System.Collections.IEnumerator RotateFence()
        {

            // Load the original fence
            var original = GameObject.Find(SourcePath);
            if (original == null)
            {
                Log.Error("[FenceDuplicator] NOT FOUND: '" + SourcePath + "'");
                yield break;
            }
            Log.Msg($"[FenceDuplicator] Found original @ {original.transform.position}");
            // The copy is parented to the grid's Container, and only its local rotation is
            // overridden afterwards, to 270 degrees about Y relative to that container.
            var clone = UnityEngine.Object.Instantiate(original, _grid.Container);
            clone.transform.localRotation = Quaternion.Euler(0f, 270f, 0f);
            yield break;
        }
        /// <summary>
        /// Diagnostic only: writes one log line per direct child of the docks MainGrid object, then
        /// yields a single frame.
        /// </summary>
        private System.Collections.IEnumerator LogGridChildren()
        {
            var gridContainer = GameObject.Find(
               "@Properties/DocksWarehouse/IndustrialShed/MainGrid");
            for (int i = 0; i < gridContainer.transform.childCount; i++)
            {
                var child = gridContainer.transform.GetChild(i);
                Log.Msg("Child: " + child.name);
            }
            
            yield return null;
        }
        /* ---------------------------------------------------- */
        /*  PATCH — runs AFTER vanilla Awake finishes           */
        /* ---------------------------------------------------- */
        private static void Post_Awake(Grid __instance)
        {



            // Runs for every Grid that awakes; any exception is caught and logged so a failure
            // here does not propagate out of the game's Awake.
            try
            {
                // Local switch; the verbose messages below print only when it is edited to true.
                bool _debug = false;
                /* 0) ----- identify Docks Grid --------------------------------- */


                if (!IsDocksGrid(__instance)) 
                {
                    if (_debug)
                    {
                        Log.Msg("  ↳ skipped – not Docks grid");
                    }
                    return;
                }
                // Stored before the template check, so _grid is set even if tile injection aborts.
                _grid = __instance;
                if (_debug)
                {
                    Log.Msg("  ↳ identified Docks grid ✔");
                } // opt‑in   
              

                /* 1) ----- fetch template tile (0,5) ------------------------- */
                Tile tmpl = __instance.GetTile(new Coordinate(0, 5));
                // The tile at (0,5) supplies the prefab and the AvailableOffset for every clone;
                // without it no tile is added.
                if (tmpl == null) { Log.Error("  ✖ template (0,5) not found – aborting"); return; }
                if (_debug) { Log.Msg("  ↳ template acquired"); }  // opt‑in

                /* 2) ----- build all missing tiles -------------------------- */
                foreach (var cell in _DocksFootprint)
                {
                    if(_debug)
                    {
                        Log.Msg($"  ↳ processing ({cell.x},{cell.y})");
                    }
                    // The footprint holds 66 cells in three rectangles (8×3, 3×7 and 3×7). Cells
                    // the grid already holds are skipped, so a vanilla tile is never replaced and
                    // a second run on the same grid adds no duplicates.
                    if (__instance.GetTile(new Coordinate(cell.x, cell.y)) != null)
                    {
                        if (_debug)
                        {
                            Log.Msg($"      • exists – skip");
                        }
                        continue;                           // vanilla tile already there
                    }

                    if (_debug) { Log.Msg($"      • instantiating GO"); }        // opt‑in

                    var go = UnityEngine.Object.Instantiate(
                                 tmpl.gameObject,           // any vanilla tile works
                                 __instance.transform);
                    // For cell (9,10) the name becomes "Grid [9,10]" and the local position (9 ×
                    // GridSideLength, 0, 10 × GridSideLength), relative to the grid transform the
                    // clone was parented to.
                    go.name = $"Grid [{cell.x},{cell.y}]";

                    // local position = cell * GridSideLength
                    go.transform.localPosition = new Vector3(
                        cell.x * Grid.GridSideLength, 0,
                        cell.y * Grid.GridSideLength);

                    var t = go.GetComponent<Tile>();
                    // Gives the clone its own coordinate and grid; the offset is copied from the
                    // template rather than computed per cell.
                    t.InitializePropertyTile(cell.x, cell.y,
                                             tmpl.AvailableOffset,
                                             __instance);

                    // Tiles are registered one by one; coordinate data is reprocessed only once,
                    // after the loop.
                    __instance.RegisterTile(t);
                    if (_debug) { Log.Msg($"      • registered tile ({cell.x},{cell.y}) ✔"); }
                    
                }

                /* 3) ----- clear the coordinate cache and reprocess -------------------- */
                
                var cacheProperty = typeof(Grid).GetProperty("_coordinateToTile",
                                               System.Reflection.BindingFlags.Instance |
                                               System.Reflection.BindingFlags.Public |
                                               System.Reflection.BindingFlags.NonPublic);
                object cache = cacheProperty?.GetValue(__instance);
                // The cache is reached by reflection; if the property or its Clear method is
                // absent, the null-conditional chain silently skips clearing and processing still
                // runs.
                cache?.GetType().GetMethod("Clear")?.Invoke(cache, null);
                // Called after every footprint clone is registered, so it runs with all new tiles
                // already in place.
                __instance.ProcessCoordinateDataPairs();
                Log.Msg("Docks injection finished – Awake complete ✔");
                // Reached only when injection completes, so an aborted run leaves the stairs
                // visible.
                hideStairs();
            }
            catch (Exception ex)
            {
                Log.Error($"✖ exception in Post_Awake\n{ex}");
            }
        }

        private static void hideStairs()
        {
            // If the object is not found, nothing changes.
            GameObject stairs = GameObject.Find("@Properties/DocksWarehouse/IndustrialShed/dockshed/Stairs (2)");
            
            if(stairs != null)
            {
                stairs.SetActive(false);
            }
        }
        /* ----------------------------------------------------- */
        /*  helper – detect the Docks Grid                       */
        /* ----------------------------------------------------- */
        private static bool IsDocksGrid(Grid g)
        {
            // A grid counts as the docks grid only if its own name starts with "MainGrid" and it
            // or some ancestor is named DocksWarehouse, compared ignoring case; the climb ends at
            // the root, whose parent is null.
            if (!g.name.StartsWith("MainGrid")) return false;

            // climb to root
            var t = g.transform;
            while (t != null)
            {
                if (t.name.Equals("DocksWarehouse", StringComparison.OrdinalIgnoreCase))
                    return true;
                t = t.parent;
            }
            return false;

        }
    }

}
