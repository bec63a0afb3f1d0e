/*
 * Lets a domain class gather its entity members marked with [DomainSetup], remember the one marked
 * [Pulser] as the entity to tick, and tear them all down together. Subclasses call BeginInitialize
 * or BeginSetup and build their entities. They then finish with EndInitialize or EndSetup, or back
 * out with RevokeInitialize or RevokeSetup. Cleanup runs the subclass hook, cleans every collected
 * entity, unregisters from GameSystem.TypeCatalog and clears IsInitialized. DomainModule connects
 * a domain to the module lifecycle, forwarding Update to the Pulser and calling Cleanup when the
 * module is unregistered.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
    public abstract class Domain
    {
        /// <summary>
        /// Covers public and non-public instance members. GetMembers also returns methods and other
        /// member kinds, which ParseMembers drops because they have no field or property type.
        /// </summary>
        const BindingFlags FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.GetProperty;

        /// <summary>
        /// Cached description of one [DomainSetup] member, whose value is read back by reflection
        /// from the domain instance.
        /// </summary>
        private class Member
        {
            public MemberInfo Info;
            public DomainSetupAttribute Attribute;
            public Type Type;
            public bool IsPulser = false;

            public object Get(object target)
            {
                return Info.GetValue(target);
            }
        }

        public bool IsInitialized { get; protected set; }
        public EntityBase Pulser { get; protected set; }

        List<Member> members = new List<Member>();

        protected abstract void OnCleanup();

        protected Domain()
        {
        }

        public void Cleanup()
        {
            // A domain that never finished initializing is left untouched, and so are its
            // entities.
            if (!this.IsInitialized)
                return;

            OnCleanup();

            CleanupDomainEntity();

            GameSystem.TypeCatalog.Unregister(this);

            this.IsInitialized = false;
        }

        protected void BeginInitialize()
        {
            ParseMembers();
            SetPulser();
            GameSystem.TypeCatalog.Register(this);
        }

        protected void EndInitialize()
        {
            this.IsInitialized = true;
        }
            
        protected void RevokeInitialize()
        {
            OnCleanup();
        }

        /// <summary>
        /// Cleanup runs first, so calling Setup on a live domain tears down the previous entities
        /// before new ones are built.
        /// </summary>
        protected void BeginSetup()
        {
            Cleanup();
            ParseMembers();
            SetPulser();
            GameSystem.TypeCatalog.Register(this);

        }
        protected void EndSetup()
        {
            this.IsInitialized = true;
        }
        protected void RevokeSetup()
        {
            OnCleanup();
        }

        private void ParseMembers()
        {
            // Members depend only on the runtime type, so they are parsed once per instance and
            // reused on later setups.
            if (members.Count > 0)
                return;
            
            var type = GetType();
            foreach (var info in type.GetMembers(FLAGS))
            {
                var infoType = info.GetFieldOrPropertyType();
                if (infoType == null)
                    continue;

                var attribute = info.GetAttribute<DomainSetupAttribute>(false);
                if (attribute == null)
                    continue;

                // IsSubclassOf excludes EntityBase itself. Members that fail this check are logged
                // and skipped rather than failing the parse.
                if (!infoType.IsSubclassOf(typeof(EntityBase)))
                {
                    UnityEngine.Debug.LogError("Domain.ParseMembers(): [DomainSetup] should be used to Entity: " + info.DumpString());
                    continue;
                }

                var m = new Member();
                m.Info = info;
                m.Attribute = attribute;
                m.Type = infoType;
                m.IsPulser = info.HasAttribute<PulserAttribute>(false);
                members.Add(m);    
            }
        }

        private void CleanupDomainEntity()
        {
            for (int i=0; i<members.Count; ++i)
            {
                // Each entity is cleaned in its own try block, so one entity that throws does not
                // stop the rest from being cleaned.
                try
                {
                    var m = members[i];
                    var entity = m.Get(this) as EntityBase;
                    if (entity != null)
                        entity.Cleanup();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        private void SetPulser()
        {
            for (int i=0; i<members.Count; ++i)
            {
                var m = members[i];
                if (m.IsPulser)
                {
                    // Reads the member's current value, so the pulser must already be assigned
                    // when BeginInitialize or BeginSetup runs. If several members are marked, the
                    // first one wins.
                    this.Pulser = m.Get(this) as EntityBase;
                    break;
                }
            }
        }
    }

    public class DomainModule<T> : Module
        where T : Domain
    {
        public T Domain { get; set; }

        public override void OnRegistered()
        {
            if (this.Domain == null)
            {
                UnityEngine.Debug.LogError("DomainModule.OnRegistered(): No domain setuped: " + typeof(T));
            }
        }

        public override void Update()
        {
            // Domain is assumed to be set here; only a missing Pulser is tolerated.
            if (this.Domain.Pulser != null)
                this.Domain.Pulser.Update();
        }

        public override void OnUnregistering()
        {
            this.Domain.Cleanup();
        }
    }
}
