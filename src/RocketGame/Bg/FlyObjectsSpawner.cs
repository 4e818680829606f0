/*
 * Keeps a pool of FlyObject instances and spawns them on the right edge of its RectTransform at
 * random intervals. Spawning happens only while it is enabled and the global progress lies inside
 * spawnProgressRange. The global progress is remapped to a local 0..1 rate across that range. The
 * local rate sets the speed multiplier and stretches or shortens the spawn interval, while the
 * gradient colors objects by global progress. Spawn schedules itself again on the Path after every
 * check, so the loop keeps running while spawning is off. Objects come back through
 * ReturnObjectToPool, which takes them out of the active set and queues them for reuse.
 */
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;
using UnityEngine.Serialization;

namespace RocketGame.Bg
{
    public class FlyObjectsSpawner : MonoBehaviourTool, IObjectProgress
    {
        public Vector2 spawnProgressRange = new Vector2(0f, 1f); //диапазон спавна

        public Vector2 speedRateRange = new Vector2(0f, 1f); //диапазон изменения скорости

        /// <summary>
        /// x applies at the start of the spawn range and y at its end, so the default (1, 0.5)
        /// halves the wait by the end.
        /// </summary>
        public Vector2 spawnTimeRateRange = new Vector2(1f, 0.5f); //множитель времени спавна

        public Vector2 startRotateRange = new Vector2(-360f, 360f); //диапазон стартового поворота
        
        public Vector2 dir = new Vector2(-1f, 0f);//направление движения

        public FlyObjectSpawnData data; //объект для спавна

        public Gradient color; //цвет по прогрессу

        /// <summary>
        /// Raised by ResetThis just before the active set is cleared.
        /// </summary>
        public event System.Action OnRestart;

        private Vector3 _posStart; //точка спавна

        private float _globalProgressRate; //глобальный прогресс

        private float _localProgressRate; //локальный прогресс

        private float _maxDistance;//дистанция от центра объекта

        private bool _availableSpawn;

        private RectTransform _rt;

        /// <summary>
        /// Hidden objects waiting for reuse, filled by GeneratePoolObjects and ReturnObjectToPool.
        /// </summary>
        private Queue<FlyObject> _spawned;

        /// <summary>
        /// Objects currently in flight; IsCanSpawn caps their count at data.MaxSpawn.
        /// </summary>
        private HashSet<FlyObject> _activeFlyObjects;

        public FlyObjectsSpawner()
        {
            AddStart(StartThis);
        }

        private void StartThis()
        {
            _rt = GetComponent<RectTransform>();
            _maxDistance = GetMaxDistanceForObjects();
            _spawned = new();
            _activeFlyObjects = new HashSet<FlyObject>();

            // The path starts with a single Spawn action. Each Spawn appends the next wait and
            // Spawn, so the loop never ends.
            Path = CPath.Create()
                .Action(Spawn);

            GeneratePoolObjects();
        }

        public void Run()
        {
            _availableSpawn = true;

            // Run expects ResetThis to have zeroed both rates first. If not, it only logs the
            // leftover values and still enables spawning.
            if (_globalProgressRate != 0 || _localProgressRate != 0)
            {
                Debug.LogError($"Значения не обнулены! {_globalProgressRate}, {_localProgressRate}");
            }
        }

        public void Stop()
        {
            _availableSpawn = false;
        }

        public void ResetThis()
        {
            _availableSpawn = false;
            _globalProgressRate = 0;
            _localProgressRate = 0;


            OnRestart?.Invoke();
            _activeFlyObjects.Clear();
        }

        public void ReturnObjectToPool(FlyObject flyObject)
        {
            flyObject.IsActiveObject = false;
            flyObject.gameObject.SetActive(false);
            _spawned.Enqueue(flyObject);
            _activeFlyObjects.Remove(flyObject);
        }

        public void SetProgress(float globalProgress)
        {
            // Ignores calls that arrive before StartThis has created the collections.
            if (_activeFlyObjects == null) return;
            
            if (!_availableSpawn)
            {
                // While stopped, the raw global progress goes to each object as rotation and speed
                // rate, so a falling progress slows them. The stored rates stay untouched.
                foreach (FlyObject fo in _activeFlyObjects)
                {
                    if (fo.IsActiveObject)
                    {
                        fo.SetRotateSpeed(globalProgress);
                        fo.SetRateSpeed(globalProgress);
                    }
                }

                return;
            }

            _globalProgressRate = globalProgress;
            // Example: with spawnProgressRange (0.2, 0.6), a global progress of 0.4 gives a local
            // rate of 0.5. Values below 0.2 clamp to 0 and values above 0.6 clamp to 1.
            _localProgressRate = CalculateLocalRate(globalProgress);

            foreach (FlyObject fo in _activeFlyObjects)
            {
                if (fo.IsActiveObject)
                {
                    var newSpeedRate = GetCurrentSpeedRate();
                    fo.SetColor(color.Evaluate(_globalProgressRate));
                    fo.SetRateSpeed(newSpeedRate);
                }
            }
        }

        private void GeneratePoolObjects()
        {
            for (var i = 0; i < data.MaxSpawn; i++)
            {
                // Each pooled instance is created under the spawner and placed on the spawn edge.
                // It is then given the spawner, the distance from the pivot to the bottom-left
                // corner and a back-reference, and is hidden and queued.
                var newFlyObjectsSpawned = Instantiate(data.GetItem(), _rt.position, Quaternion.identity, _rt);

                newFlyObjectsSpawned.transform.localPosition = GetSpawnPos();

                newFlyObjectsSpawned.Init(_rt, _maxDistance, this);

                newFlyObjectsSpawned.gameObject.SetActive(false);
                newFlyObjectsSpawned.SetMaxSpeed(data.SpeedRandom);
                newFlyObjectsSpawned.SetRotateSpeed(data.RotateSpeedRandom);
                _spawned.Enqueue(newFlyObjectsSpawned);
            }
        }

        private FlyObject GetFlyObject()
        {
            // If the pool is empty, one extra object is created. It skips Init and SetMaxSpeed,
            // unlike the pooled ones.
            if (_spawned.Count == 0)
            {
                _spawned.Enqueue(Instantiate(data.GetItem(), _rt.position, Quaternion.identity, _rt));
            }

            var t = _spawned.Dequeue();
            t.SetRateSpeed(GetCurrentSpeedRate());
            t.SetDirection(dir);
            // A fresh rotate speed and size on each reuse, as SetProgress may have slowed the
            // rotation while the round stopped.
            t.SetRotateSpeed(data.RotateSpeedRandom);
            // Uniform random scale, rolled again on each reuse.
            t.transform.localScale = Vector3.one * data.SizeRateRandom;
            t.gameObject.SetActive(true);
            t.SetColor(color.Evaluate(_globalProgressRate));
            t.SetStartRotate(Random.Range(startRotateRange.x, startRotateRange.y));

            t.transform.localPosition = GetSpawnPos();
            t.IsActiveObject = true;
            return t;
        }

        private void Spawn()
        {
            if (IsCanSpawn())
            {
                _activeFlyObjects.Add(GetFlyObject());
                // Example: a TimeSpawnRandom of 2 seconds with a spawn time rate of 0.75 waits 1.5
                // seconds before the next attempt.
                Path.Wait(data.TimeSpawnRandom * GetSpawnTimeRate()).Action(Spawn);
            }
            else
            {
                // While spawning is blocked, the loop checks again every half second.
                Path.Wait(0.5f).Action(Spawn);
            }
        }

        private Vector3 GetSpawnPos()
        {
            Vector3[] posArr = new Vector3[4];

            _rt.GetLocalCorners(posArr);

            // Local corners come back as bottom-left, top-left, top-right and bottom-right, so
            // lerping corners 2 and 3 picks a random point on the right edge.
            return Vector3.Lerp(posArr[2], posArr[3], UnityEngine.Random.Range(0f, 1f));
        }

        private float GetMaxDistanceForObjects()
        {
            Vector3[] posArr = new Vector3[4];

            _rt.GetWorldCorners(posArr);

            // Measured in world space from the pivot to the bottom-left corner.
            return Vector3.Distance(_rt.transform.position, posArr[0]);
        }

        private float CalculateLocalRate(float globalRate)
        {
            return Mathf.Clamp01((globalRate - spawnProgressRange.x) / (spawnProgressRange.y - spawnProgressRange.x));
        }

        private float GetCurrentSpeedRate()
        {
            return Mathf.Lerp(speedRateRange.x, speedRateRange.y, _localProgressRate);
        }

        private float GetSpawnTimeRate()
        {
            return Mathf.Lerp(spawnTimeRateRange.x, spawnTimeRateRange.y, _localProgressRate);
        }

        private bool IsCanSpawn()
        {
            // Both ends of the progress range are inclusive.
            return _activeFlyObjects.Count < data.MaxSpawn &&
                   _availableSpawn &&
                   _globalProgressRate >= spawnProgressRange.x &&
                   _globalProgressRate <= spawnProgressRange.y;
        }
    }
}
