/*
 * Generator that follows a numbered sequence from SpawnInfo. Each element's Value is a 1-based
 * step, and index counts spawns, so spawn n picks randomly among the kinds listed for step n.
 * Steps with no entry fall back to a random colour tile. Cleanup empties the steps and restarts at
 * the first.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MT
{
    public class SequentialGenerator : Generator, IResettableEntity<PointI, SpawnInfo>
    {
        [PrefabPool("Stage/GeneratorView", "2DRoot/Stage")]
        Transform view = default;

        int index;
        
        [PrefabPool("Stage/GeneratorView", ChildPath = "Sprite")]
        SpriteRenderer spriteRenderer = default;
        
        Dictionary<int, List<SpawnTile>> pool = new Dictionary<int, List<SpawnTile>>();
        
        [Managed]
        Chore generateAnimationChore;

        #region Resettable{T}
        public SpawnInfo SpawnInfo { get; protected set; }

        public bool Setup(PointI cell, SpawnInfo spawnInfo)
        {
            BeginSetup();
            Cell = cell;
            SpawnInfo = spawnInfo;

            view.SetActive(true);
            Coordinates.SetCell(view, cell);
            view.localRotation = GetGeneratorAngle();

            spriteRenderer.sprite = Resources.Load<Sprite>(spawnInfo.SpriteName);
            // The scale starts at 1, the resting value of the pulse animation.
            spriteRenderer.transform.localScale = Vector3.one;
            generateAnimationChore = Chore.Create(GenerateAnimationChore);
            
            foreach (var element in SpawnInfo.Elements)
            {
                // Value 1 maps to key 0, the first spawn. Several elements with the same Value
                // share one list.
                var key = element.Value - 1;
                if (!pool.ContainsKey(key))
                {
                    pool.Add(key, new List<SpawnTile>());
                }
                pool[key].Add(element.SpawnTile);
            }
            Fsm.Setup(this, State.Ready);

            return EndSetup(new Setuped
            {
                Generator = this
            });
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            pool.Clear();

            index = 0;
        }
        #endregion

        protected override void OnSpawn()
        {
            // With Loop set and Length 3, spawns 0 to 5 read steps 0,1,2,0,1,2. Without Loop, or
            // with Length 0, index keeps growing, and any step with no key deploys Color.
            var i = SpawnInfo.Loop && SpawnInfo.Length > 0
                ? index % SpawnInfo.Length
                : index;

            if (pool.ContainsKey(i))
            {
                // A uniform pick among the kinds listed for this step.
                var actual = pool[i][UnityEngine.Random.Range(0, pool[i].Count)];
                Deploy(actual);

                if (!this.SpawnInfo.SpriteName.IsNullOrEmpty() && actual > SpawnTile.Group6)
                    SoundModule.PlaySound("BonusGeneratorWork");
            }
            else
            {
                Deploy(SpawnTile.Color);
            }
            
            if(!generateAnimationChore.IsExecuting)
                generateAnimationChore.Execute();
            // index advances on every spawn, fallbacks included.
            ++index;
        }

        public override bool IsSpawn(SpawnTile spawnTile)
        {
            // A kind counts if any step lists it.
            foreach (var pair in pool)
            {
                if (pair.Value.Contains(spawnTile))
                    return true;
            }

            return false;
        }

        private IEnumerator GenerateAnimationChore()
        {
            var tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);

            var to = new Vector3(0.8f,0.8f,1f);
            
            while (!tracker.IsIntervalOver)
            {
                // The same 0.2-second pulse as the probability generator: scale 1 to 0.9 and back.
                var t = Mathf.PingPong(tracker.IntervalRate01, 0.5f);
                this.spriteRenderer.transform.localScale = Vector3.Lerp(Vector3.one, to, t);

                yield return WaitFor.Update();
            }
        }
    }
}
