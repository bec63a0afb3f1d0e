/*
 * Wraps a pooled particle prefab as a pooled entity. EntityPool creates the entity, OnSetup takes
 * an instance from PrefabPool under the parent path (or with no parent) and caches all its
 * ParticleSystems, inactive ones included. The static Spawn methods then set local position, Z
 * rotation, scale and an optional auto-stop duration; Run plays the particles and RunAndDespawn
 * also schedules the despawn. Only one timed chore exists at a time, and OnCleanup cancels it,
 * returns the instance to PrefabPool and fires the one-off cleanup callback.
 */
using System;
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// A pooled particle effect prefab: spawned under a parent path, played, stopped and given
    /// back to the pools when despawned or cleaned up with its owner.
    /// </summary>
    public class FXPlayer : ResettableEntity<string, string>
    {
        public Transform Fx { get; private set; }

        ParticleSystem[] particles;
        Chore chore;
        Action actionOnCleanup;
        float duration;

        protected override bool OnSetup(string prefabName, string parentPath)
        {
            // A null or empty parent path spawns the prefab with no parent transform.
            var obj = parentPath.IsNullOrEmpty()
                ? PrefabPool.Spawn(prefabName, (Transform)null)
                : PrefabPool.Spawn(prefabName, parentPath);
            // Returning false marks setup as failed; Spawn then sees an uninitialised entity and
            // returns null.
            if (obj == null)
                return false;

            Fx = obj.transform;
            particles = obj.GetComponentsInChildren<ParticleSystem>(true);
            return true;
        }

        protected override void OnCleanup()
        {
            // Cancelling the pending StopAfter or DespawnAfter keeps it from acting on this entity
            // after it is reused from the pool.
            Smart.Cleanup(ref chore);
            duration = 0f;
            if (Fx != null)
                PrefabPool.Despawn(Fx.gameObject);
            Fx = null;
            particles = null;

            // The callback is taken and cleared before it fires, so it runs once per cleanup and
            // does not carry over to the next use of the pooled entity.
            var action = actionOnCleanup;
            actionOnCleanup = null;
            action.Fire();
        }

        public static FXPlayer Spawn(string prefabName, Vector3 position, string parent)
        {
            return Spawn(prefabName, position, 0f, 1f, parent);
        }

        public static FXPlayer Spawn(string prefabName, Vector3 position, float angle, string parent)
        {
            return Spawn(prefabName, position, angle, 1f, parent);
        }

        /// <summary>
        /// The position is local to the parent, the angle turns the effect about Z. A duration
        /// above 0 stops the particles that long after Run.
        /// </summary>
        public static FXPlayer Spawn(string prefabName, Vector3 position, float angle = 0f, float scale = 1f, string parent = null, float duration = 0f)
        {
            var fx = EntityPool<FXPlayer>.Spawn(prefabName, parent);
            if (fx == null || !fx.IsInitialized)
                return null;

            fx.SetPosition(position);
            // The angle is in degrees about Z and replaces any rotation the prefab instance had.
            fx.Fx.localRotation = Quaternion.Euler(0f, 0f, angle);
            fx.SetScale(scale);
            // A duration of 0 schedules no stop in Run, so the particles play until Stop or
            // despawn.
            fx.duration = duration;
            return fx;
        }

        public static FXPlayer PlayOneShot(string prefabName, Vector3 position, float duration, string parent)
        {
            return PlayOneShot(prefabName, position, duration, 0f, 1f, parent);
        }

        /// <summary>
        /// Plays the effect once and despawns it after duration seconds.
        /// </summary>
        public static FXPlayer PlayOneShot(string prefabName, Vector3 position, float duration = 1f, float offsetZ = 0f, float scale = 1f, string parent = null)
        {
            // offsetZ only shifts depth: position (1, 2, 0) with offsetZ -1 spawns at (1, 2, -1).
            // Here duration is the despawn delay; Spawn gets duration 0, so Run schedules no
            // separate stop.
            var fx = Spawn(prefabName, position + new Vector3(0f, 0f, offsetZ), 0f, scale, parent);
            if (fx != null)
                fx.RunAndDespawn(duration);
            return fx;
        }

        public static void Despawn(FXPlayer fx)
        {
            if (fx != null)
                fx.Despawn();
        }

        public void Run()
        {
            foreach (var particle in particles)
                particle.Play();

            // The old timer is cleared first so a second Run restarts the stop countdown rather
            // than adding another.
            if (0f < duration)
            {
                Smart.Cleanup(ref chore);
                chore = Chore.Execute(StopAfter(duration));
            }
        }

        public void Stop()
        {
            foreach (var particle in particles)
                particle.Stop();
        }

        public void RunAndDespawn(float time)
        {
            Run();
            // The despawn timer replaces any stop timer Run has just started, so the particles are
            // despawned rather than stopped first.
            Smart.Cleanup(ref chore);
            chore = Chore.Execute(DespawnAfter(time));
        }

        /// <summary>
        /// An effect already gone (despawned, or cleaned up with its stage) is left alone.
        /// </summary>
        public void Despawn()
        {
            // Checking IsInitialized stops a second despawn from handing the same entity to the
            // pool twice.
            if (IsInitialized)
                EntityPool<FXPlayer>.Despawn(this);
        }

        public void SetScale(float scale)
        {
            Fx.localScale = Vector3.one * scale;
        }

        public void SetPosition(Vector3 position)
        {
            Fx.localPosition = position;
        }

        public void Rotate(float angle, Vector3 axis)
        {
            Fx.Rotate(axis, angle);
        }

        public void SetSortingOrder(int order)
        {
            // Inactive renderers are included, so children switched on later keep the new order.
            foreach (var renderer in Fx.GetComponentsInChildren<Renderer>(true))
                renderer.sortingOrder = order;
        }

        public void SetActionOnCleanup(Action action)
        {
            actionOnCleanup = action;
        }

        IEnumerator StopAfter(float time)
        {
            // The wait is in game seconds, unlike the frame-time clocks used in the UI animations.
            yield return WaitFor.GameSeconds(time);
            Stop();
        }

        IEnumerator DespawnAfter(float time)
        {
            yield return WaitFor.GameSeconds(time);
            Despawn();
        }
    }
}
