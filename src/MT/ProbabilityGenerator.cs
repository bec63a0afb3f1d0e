/*
 * Generator that draws tiles at random from a bag built from SpawnInfo weights and pulses its
 * sprite on each spawn. Setup positions and rotates the pooled view, loads the sprite, and fills
 * pool with each element's SpawnTile repeated Value times. OnSpawn picks a uniform random entry,
 * so each kind's chance is its share of the total weight.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MT
{
    public class ProbabilityGenerator : Generator, IResettableEntity<PointI, SpawnInfo>
    {
        [PrefabPool("Stage/GeneratorView", "2DRoot/Stage")]
        Transform view = default;

        [PrefabPool("Stage/GeneratorView", ChildPath = "Sprite")]
        SpriteRenderer spriteRenderer = default; 

        List<SpawnTile> pool = new List<SpawnTile>();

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
            
            generateAnimationChore = Chore.Create(GenerateAnimationChore);
            
            // For example, elements Color:3 and Horizontal:1 give four entries, so Horizontal is
            // drawn with chance 1/4. Drawing never removes entries.
            foreach (var element in spawnInfo.Elements)
            {
                for (var i = 0; i < element.Value; ++i)
                {
                    pool.Add(element.SpawnTile);
                }
            }
            Dest.Math.Util.Shuffle(pool);

            Fsm.Setup(this, State.Ready);

            return EndSetup(new Setuped
            {
                Generator = this
            });
        }

        public override void Cleanup()
        {
            base.Cleanup();
            pool.Clear();
        }
        #endregion

        protected override void OnSpawn()
        {
            // With an empty pool, nothing is deployed, but the pulse still plays.
            if (pool.Count > 0)
            {
                var index = Random.Range(0, pool.Count);
                Deploy(pool[index]);

                // Kinds whose enum value is above Group6 play a sound, but only when this
                // generator has a sprite name.
                if (!this.SpawnInfo.SpriteName.IsNullOrEmpty() && pool[index] > SpawnTile.Group6)
                    SoundModule.PlaySound("BonusGeneratorWork");
            }
            
            // The pulse restarts only when it is not already running.
            if(!generateAnimationChore.IsExecuting)
                generateAnimationChore.Execute();
        }

        public override bool IsSpawn(SpawnTile spawnTile)
        {
            return pool.Contains(spawnTile);
        }
        
        private IEnumerator GenerateAnimationChore()
        {
            var tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);

            var to = new Vector3(0.8f,0.8f,1f);
            
            while (!tracker.IsIntervalOver)
            {
                // PingPong with length 0.5 makes t rise to 0.5 at the midpoint and fall back to 0.
                // The x and y scale therefore go from 1 to 0.9 and back over 0.2 seconds, while z
                // stays 1.
                var t = Mathf.PingPong(tracker.IntervalRate01, 0.5f);
                this.spriteRenderer.transform.localScale = Vector3.Lerp(Vector3.one, to, t);

                yield return WaitFor.Update();
            }
        }
    }
}
