// Stand-in for the game's own Il2Cpp types (Il2CppScheduleOne.*), which do not run here. A grid
// keeps its registered tiles and a coordinate lookup built from them; members are public, as the
// Il2Cpp proxies have them.
using System.Collections.Generic;
using UnityEngine;

namespace Il2CppScheduleOne.Tiles
{
    public record struct Coordinate(int x, int y);

    public class Grid : MonoBehaviour
    {
        public const float GridSideLength = 0.5f;
        private readonly List<Tile> _tiles = new();

        public Transform Container;
        public Dictionary<Coordinate, Tile> _coordinateToTile { get; } = new();

        public void Awake() => ProcessCoordinateDataPairs();

        public void RegisterTile(Tile tile) => _tiles.Add(tile);

        // Adds every registered tile to the lookup; a coordinate already there fails.
        public void ProcessCoordinateDataPairs()
        {
            foreach (var tile in _tiles)
                _coordinateToTile.Add(tile.coordinate, tile);
        }

        public Tile GetTile(Coordinate coordinate) =>
            _coordinateToTile.TryGetValue(coordinate, out var tile) ? tile : null;
    }

    public class Tile : MonoBehaviour
    {
        internal Coordinate coordinate;

        public float AvailableOffset;

        public void InitializePropertyTile(int x, int y, float availableOffset, Grid ownerGrid)
        {
            coordinate = new Coordinate(x, y);
            AvailableOffset = availableOffset;
        }
    }
}
