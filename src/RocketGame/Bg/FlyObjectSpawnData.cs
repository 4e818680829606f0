using UnityEngine;

namespace RocketGame.Bg
{
    /// <summary>
    /// What a FlyObjectsSpawner spawns: up to maxSpawn copies of its items, each value drawn between
    /// the x and y of its range.
    /// </summary>
    [System.Serializable]
    public class FlyObjectSpawnData
    {
        public FlyObject[] items;
        public int maxSpawn = 10;
        public Vector2 speed = new(100f, 200f);
        public Vector2 rotateSpeed = new(-90f, 90f);
        public Vector2 sizeRate = new(1f, 1f);
        public Vector2 timeSpawn = new(0.2f, 0.5f);

        public int MaxSpawn => maxSpawn;
        public float SpeedRandom => Random.Range(speed.x, speed.y);
        public float RotateSpeedRandom => Random.Range(rotateSpeed.x, rotateSpeed.y);
        public float SizeRateRandom => Random.Range(sizeRate.x, sizeRate.y);
        public float TimeSpawnRandom => Random.Range(timeSpawn.x, timeSpawn.y);

        public FlyObject GetItem() => items[Random.Range(0, items.Length)];
    }
}
