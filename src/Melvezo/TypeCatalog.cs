/*
 * Indexes live objects under every type the parser lists for their class, with optional per-type
 * names, and fills reflected members of other objects from that index. Register and Unregister add
 * or remove an object under all its listing types, and Find, GetInstance and the container
 * accessors read back the first instance, a named instance or the whole set. Inject writes
 * requirement, injection and list members in that order, and Uninject clears them in reverse. An
 * injection marked PostInject whose target is absent is queued and written when a matching object
 * is later registered, after which a PostInjected message is dispatched to the waiting object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;


namespace Melvezo
{
	public class TypeCatalog
	{
		#region Public interfaces

		/// <summary>
		/// May include types with no registered object, such as those only awaiting post-injection,
		/// since entries stay after their objects are removed.
		/// </summary>
		public IEnumerable<Type> Types { get { return this.typeToInstanceInfo.Keys; } }


		public TypeCatalog() {}
		
		public void Initialize(TypeParser parser_, Dispatcher dispatcher_)
		{
			this.parser = parser_;
			this.dispatcher = dispatcher_;
		}

		/// <summary>
		/// Only the dispatcher reference is dropped; the parser stays set.
		/// </summary>
		public void Cleanup()
		{
			this.typeNameToType.Clear();
			this.typeToInstanceInfo.Clear();
			this.dispatcher = null;
		}
		
		/// <summary>
		/// The name to type map is filled on every registration, which is what makes Find(string)
		/// work for registered types.
		/// </summary>
		public bool Register(object obj, object name = null)
		{
			Type type = obj.GetType();

			// We cache the type to name map for this case.
			TypeParser.ClassInfo classInfo = this.parser.Get(type);
			this.typeNameToType.AddOrUpdate(type.FullName, type);

			// register.
			bool result = true;
			// The &= still runs AddInstance for every listing type after one fails, so the object
			// lands in all containers and false only reports a name clash somewhere.
			foreach (Type t in classInfo.ListingTypes)
			{
				result &= this.AddInstance(t, name, obj);
			}
			return result;
		}

		/// <summary>
		/// Returns false for a type never parsed; otherwise removes from every listing type and,
		/// like Register, keeps going after a failure.
		/// </summary>
		public bool Unregister(object obj, object name = null)
		{
			Type type = obj.GetType();
			TypeParser.ClassInfo classInfo = this.parser.Find(type);
			if (classInfo == null)
			{
				return false;
			}

			bool result = true;
			foreach (Type t in classInfo.ListingTypes)
			{
				result &= this.RemoveInstance(t, name, obj);
			}
			return result;
		}

		public T Find<T>(object objName = null) where T : class
		{
			return this.Find(typeof(T), objName) as T;
		}

		public object Find(Type type, object objName = null)
		{
			TypeCatalog.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(type);
			if (instanceInfo == null)
			{
				return null;
			}
			// Without a name the container's first object answers, so with several objects of one
			// type the unnamed lookup returns whichever the container holds first.
			return (objName != null) ? instanceInfo.NameMap.GetOrDefault(objName) : instanceInfo.Container.FirstValueOrDefault;
		}

		/// <summary>
		/// Only concrete types passed to Register resolve here, by their full name.
		/// </summary>
		public object Find(string typeName, object objName = null)
		{
			Type type = this.typeNameToType.GetOrDefault(typeName);
			if (type == null)
				return null;
			return this.Find(type, objName);
		}

		/// <summary>
		/// Requirements must already be registered and are looked up without a name; injections may
		/// wait for later registrations; list members get a snapshot of the current instances.
		/// </summary>
		public void Inject(object obj)
		{
			Type type = obj.GetType();
			TypeParser.ClassInfo classInfo = this.parser.Get(type);

			foreach (TypeParser.RequirementInfo info in classInfo.Requirements)
			{
				this.InjectMember(obj, info);
			}
			foreach (TypeParser.InjectionInfo info in classInfo.Injections)
			{
				this.InjectMember(obj, info);
			}
			foreach (TypeParser.InjectionInfo info in classInfo.ListInjections)
			{
				this.InjectListMember(obj, info);
			}
		}

		/// <summary>
		/// Withdraws pending post-injections too, so a later registration does not write into this
		/// object.
		/// </summary>
		public void Uninject(object obj)
		{
			Type type = obj.GetType();
			TypeParser.ClassInfo classInfo = this.parser.Find(type);
			if (classInfo == null)
			{
				Debug.LogError("TypeCatalog.Uninject(): This object type has never injected: " + obj.GetType());
				return;
			}

			foreach (TypeParser.InjectionInfo info in classInfo.ListInjections)
			{
				this.UninjectListMember(obj, info);
			}
			foreach (TypeParser.InjectionInfo info in classInfo.Injections)
			{
				this.UninjectMember(obj, info);
			}
			foreach (TypeParser.RequirementInfo info in classInfo.Requirements)
			{
				this.UninjectMember(obj, info);
			}
		}


		public int GetInstanceCount<T>() where T : class
		{
			return this.GetInstanceCount(typeof(T));
		}

		public int GetInstanceCount(Type t)
		{
			TypeCatalog.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(t);
			return (instanceInfo != null) ? instanceInfo.Container.Count : 0;
		}

		public T GetInstance<T>() where T : class
		{
			return this.GetInstance(typeof(T)) as T;
		}

		public object GetInstance(Type t)
		{
			TypeCatalog.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(t);
			return (instanceInfo != null) ? instanceInfo.Container.FirstValueOrDefault : null;
		}

		public List<T> GetSnapshotList<T>() where T : class
		{
			var list = new List<T>();
			this.GetSnapshotList(list);
			return list;
		}

		public void GetSnapshotList<T>(List<T> list) where T : class
		{
			// The caller's list is cleared first, so it comes back empty for an unknown type.
			list.Clear();
			TypeCatalog.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(typeof(T));
			if (instanceInfo == null)
			{
				return;
			}
			instanceInfo.Container.GetSnapshotList(list);
		}

		public Enumerable<T> GetEnumerable<T>() where T : class
		{
			TypeCatalog.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(typeof(T));
			return new Enumerable<T>((instanceInfo == null) ? null : instanceInfo.Container);
		}

		public ObjectContainer<T> GetContainer<T>() where T : class
		{
			TypeCatalog.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(typeof(T));
			// GetInstanceInfo built this container as ObjectContainer<T> for typeof(T), so the
			// cast matches.
			return (instanceInfo == null) ? ObjectContainer<T>.EmptyContainer() : instanceInfo.Container as ObjectContainer<T>;
		}

		public ObjectContainer GetContainer(Type t)
		{
			TypeCatalog.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(t);
			return (instanceInfo == null) ? ObjectContainer<object>.EmptyContainer() : instanceInfo.Container;
		}


		#endregion



		#region Internal implementation stuff...

		/// <summary>
		/// Creates the entry on first use, building ObjectContainer&lt;t&gt; through its
		/// parameterless constructor by reflection because t is only known at run time.
		/// </summary>
		private TypeCatalog.InstanceInfo GetInstanceInfo(Type t)
		{
			TypeCatalog.InstanceInfo result = this.typeToInstanceInfo.GetOrDefault(t);
			if (result == null)
			{
				result = new TypeCatalog.InstanceInfo();
				this.typeToInstanceInfo.Add(t, result);

				Type containerType = typeof(ObjectContainer<>).MakeGenericType(t);
				ConstructorInfo ctorInfo = containerType.GetConstructor(Reflection.ZERO_TYPE_ARRAY);
				result.Container = ctorInfo.Invoke(null) as ObjectContainer;
			}
			return result;
		}

		/// <summary>
		/// The object enters the container before its name is checked, so on a duplicate name it
		/// stays listed but unnamed and false is returned. Every queued unnamed post-injection is
		/// satisfied by this object whatever its name. Named ones wait for an exact name match, and
		/// each served list is discarded.
		/// </summary>
		private bool AddInstance(Type type, object name, object obj)
		{
			TypeCatalog.InstanceInfo instanceInfo = this.GetInstanceInfo(type);
			instanceInfo.Container.Add(obj);

			// unnamed inject.
			if (0 < instanceInfo.UnnamedPostInjections.Count)
			{
				foreach (TypeCatalog.PostInjectEntry info in instanceInfo.UnnamedPostInjections)
				{
					this.PostInjectMember(info.Obj, info.Info, obj);
				}
				instanceInfo.UnnamedPostInjections.Clear();
			}

			if (name != null)
			{
				if (! instanceInfo.NameMap.TryAdd(name, obj))
				{
					Debug.LogFormat("TypeCatalog.AddInstance(): Name duplicated. Type: {0}, Name: {1}", type.FullName, name);
					return false;
				}

				// named inject.
				if (0 < instanceInfo.NamedPostInjection.Count)
				{
					List<TypeCatalog.PostInjectEntry> list = instanceInfo.NamedPostInjection.GetOrDefault(name);
					if (list != null)
					{
						foreach (TypeCatalog.PostInjectEntry info in list)
						{
							this.PostInjectMember(info.Obj, info.Info, obj);
						}
						instanceInfo.NamedPostInjection.Remove(name);
					}
				}
			}

			return true;
		}



		/// <summary>
		/// The object leaves the container before the name is checked, so a missing name still
		/// removes it and only the result reports false.
		/// </summary>
		private bool RemoveInstance(Type type, object name, object obj)
		{
			TypeCatalog.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(type);
			if (instanceInfo == null)
			{
				return false;
			}
			instanceInfo.Container.RemoveNow(obj);

			if ((name != null) && (! instanceInfo.NameMap.Remove(name)))
			{
				Debug.LogFormat("TypeCatalog.RemoveInstance(): No such name. Type: {0}, Name: {1}", type.FullName, name);
				return false;
			}

			return true;
		}



		/// <summary>
		/// Takes the first registered instance of the member type; when none exists the error is
		/// logged and the member is left untouched.
		/// </summary>
		private bool InjectMember(object obj, TypeParser.RequirementInfo rqmInfo)
		{
			// Since this is requirement we know it's not null
			object target = this.Find(rqmInfo.MemberType);
			if (target == null)
			{
				Debug.LogError("TypeCatalog.InjectMember(): WTH. Requirement is not secured." + rqmInfo.MemberInfo.DumpString());
				return false;
			}

			this.Set(rqmInfo, obj, target);
			return true;
		}



		/// <summary>
		/// A missing target, including one whose TypeName was never registered, is handled in
		/// order. PostInject queues the member for later, CanBeNull skips it silently, and
		/// otherwise an error is logged. In all three cases the member keeps its current value.
		/// </summary>
		private bool InjectMember(object obj, TypeParser.InjectionInfo injInfo)
		{
			// find it!
			object target = null;
			Type targetType = this.FindTargetType(injInfo);
			if (targetType != null)
			{
				target = this.Find(targetType, injInfo.Attribute.Name);
			}

			if (target == null)
			{
				if (injInfo.Attribute.PostInject)
				{
					this.AddPostInjectEntry(obj, injInfo);
					return false;
				}

				if (injInfo.Attribute.CanBeNull)
				{
					return false;
				}

				Debug.LogError("GameSystem.InjectMember(): Can't find the Type: " + injInfo.MemberInfo.DumpString());
				return false;
			}

			this.Set(injInfo, obj, target);
			return true;
		}



		/// <summary>
		/// The existing list object is reused, so holders of that reference see the refill, and a
		/// null member gets a fresh ListType instance. With no instances of the target type, the
		/// list is written back unfilled.
		/// </summary>
		private bool InjectListMember(object obj, TypeParser.InjectionInfo injInfo)
		{
			// refresh list.
			IList list = this.Get(injInfo, obj) as IList;
			if (list == null)
			{
				list = Activator.CreateInstance(injInfo.ListType) as IList;
				Debug.LogError("TypeCatalog.InjectListMember(): List<T> is null: " + injInfo.MemberType.DumpString());
			}

			// refill!.
			Type targetType = this.FindTargetType(injInfo);
			TypeCatalog.InstanceInfo instanceInfo = (targetType != null) ? this.typeToInstanceInfo.GetOrDefault(targetType) : null;
			if (instanceInfo != null)
			{
				instanceInfo.Container.GetSnapshotList(list);
			}
			this.Set(injInfo, obj, list);
			return true;
		}



		/// <summary>
		/// The shared message is filled per call and its Instance cleared after dispatch so it does
		/// not keep the target referenced; dispatch goes to the waiting object, keyed by the member
		/// type's full name.
		/// </summary>
		private void PostInjectMember(object obj, TypeParser.InjectionInfo injInfo, object target)
		{
			this.Set(injInfo, obj, target);

			// post inject start
			this.postInjectedMsg.Type = injInfo.MemberType;
			this.postInjectedMsg.Name = injInfo.Attribute.Name;
			this.postInjectedMsg.Instance = target;
			this.postInjectedMsg.VariableName = injInfo.MemberInfo.Name;
			this.dispatcher.Dispatch(obj, postInjectedMsg, injInfo.MemberType.FullName);
			this.postInjectedMsg.Instance = null;
		}



		/// <summary>
		/// Returns null when the info has neither a field nor a property.
		/// </summary>
		private object Get(TypeParser.InjectionInfo injInfo, object obj)
		{
			if (injInfo.Field != null)
				return injInfo.Field.GetValue(obj);
			else if (injInfo.Property != null)
				return injInfo.Property.GetValue(obj, null);

			Debug.LogError("TypeCatalog.Set(): FAIL: " + injInfo.MemberInfo.DumpString());
			return null;
		}



		private void Set(TypeParser.InjectionInfoBase injInfo, object obj, object value)
		{
			if (injInfo.Field != null)
				injInfo.Field.SetValue(obj, value);
			else if (injInfo.Property != null)
				injInfo.Property.SetValue(obj, value, null);
			else
				Debug.LogError("TypeCatalog.Set(): FAIL: " + injInfo.MemberInfo.DumpString());
		}



		private void UninjectMember(object obj, TypeParser.RequirementInfo rqmInfo)
		{
			this.Set(rqmInfo, obj, null);
		}



		private void UninjectMember(object obj, TypeParser.InjectionInfo injInfo)
		{
			if (injInfo.Attribute.PostInject)
			{
				this.RemovePostInjectEntry(obj, injInfo);
			}
			this.Set(injInfo, obj, null);
		}



		/// <summary>
		/// Empties the list in place and leaves the list object in the member, unlike single
		/// members, which are set to null.
		/// </summary>
		private void UninjectListMember(object obj, TypeParser.InjectionInfo injInfo)
		{
			// refresh list.
			IList list = this.Get(injInfo, obj) as IList;
			if (list != null)
			{
				list.Clear();
			}
		}



		/// <summary>
		/// An empty TypeName means the member's declared type; otherwise the name must be a full
		/// name seen by Register, or null comes back.
		/// </summary>
		private Type FindTargetType(TypeParser.InjectionInfo info)
		{
			// we have to find the type.
			InjectionAttribute attribute = info.Attribute;
			return String.IsNullOrEmpty(attribute.TypeName) ? info.MemberType : this.typeNameToType.GetOrDefault(attribute.TypeName);
		}

		/// <summary>
		/// Queued under the member's declared type even when TypeName names another type, and under
		/// the attribute Name when one is given.
		/// </summary>
		private void AddPostInjectEntry(object obj, TypeParser.InjectionInfo injInfo)
		{
			var entry = new TypeCatalog.PostInjectEntry();
			entry.Obj = obj;
			entry.Info = injInfo;

			// Add to the candidate of notification.
			InjectionAttribute attribute = injInfo.Attribute;
			TypeCatalog.InstanceInfo instanceInfo = this.GetInstanceInfo(injInfo.MemberType);
			List<TypeCatalog.PostInjectEntry> postInjectEntryList = (attribute.Name != null) ? instanceInfo.NamedPostInjection.GetOrNew(attribute.Name) : instanceInfo.UnnamedPostInjections;

			postInjectEntryList.Add(entry);
		}

		/// <summary>
		/// Removes only the first entry whose object and injection info both match by reference;
		/// GetOrNew can leave an empty named list behind.
		/// </summary>
		private void RemovePostInjectEntry(object obj, TypeParser.InjectionInfo injInfo)
		{
			// Remove then.
			InjectionAttribute attribute = injInfo.Attribute;
			TypeCatalog.InstanceInfo instanceInfo = this.GetInstanceInfo(injInfo.MemberType);
			List<TypeCatalog.PostInjectEntry> postInjectEntryList = (attribute.Name != null) ? instanceInfo.NamedPostInjection.GetOrNew(attribute.Name) : instanceInfo.UnnamedPostInjections;

			for (int i = 0; i < postInjectEntryList.Count; i++)
			{
				TypeCatalog.PostInjectEntry entry = postInjectEntryList[i];
				if ((entry.Obj == obj) && (entry.Info == injInfo))
				{
					postInjectEntryList.SwitchingRemove(i);
					break;
				}
			}
		}

		/// <summary>
		/// Per-type index holding the container of registered objects, the name map for named
		/// lookups, and post-injections waiting on an unnamed or a named registration.
		/// </summary>
		private class InstanceInfo
		{
			public ObjectContainer Container;
			public Dictionary<object, object> NameMap = new Dictionary<object, object>();
			public List<TypeCatalog.PostInjectEntry> UnnamedPostInjections = new List<TypeCatalog.PostInjectEntry>();
			public Dictionary<object, List<TypeCatalog.PostInjectEntry>> NamedPostInjection = new Dictionary<object, List<TypeCatalog.PostInjectEntry>>();
		}



		private struct PostInjectEntry
		{
			public object Obj; 
			public TypeParser.InjectionInfo Info;
		}



		/// <summary>
		/// foreach binds to the public GetEnumerator here; the explicit interface versions serve
		/// other IEnumerable callers, and an unknown type gives a null container.
		/// </summary>
		public struct Enumerable<T> : IEnumerable<T>, IEnumerable where T : class
		{
			public Enumerable(ObjectContainer container_)
			{
				this.container = container_;
			}

			public ObjectContainer.Enumerator<T> GetEnumerator()
			{
				return new ObjectContainer.Enumerator<T>(this.container, false);
			}

			IEnumerator<T> IEnumerable<T>.GetEnumerator()
			{
				return this.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return this.GetEnumerator();
			}

			private ObjectContainer container;
		}

		#endregion



		#region Private datas...

		private Dictionary<Type, TypeCatalog.InstanceInfo> typeToInstanceInfo = new Dictionary<Type, TypeCatalog.InstanceInfo>();
		private Dictionary<string, Type> typeNameToType = new Dictionary<string, Type>();

		/// <summary>
		/// One message instance reused for every post-injection dispatch.
		/// </summary>
		private GameSystem.PostInjected postInjectedMsg = new GameSystem.PostInjected();

		private TypeParser parser;
		private Dispatcher dispatcher;

		#endregion
	}
}
