/*
 * Builds and caches reflection metadata per type for module requirements and member injection. Get
 * creates a ClassInfo on demand, building the base type's info first. Inherited types,
 * requirements and injections are copied in before the type's own declared members are scanned.
 * Members marked as requirements are resolved recursively to their target type, with
 * processingTypes catching cycles. Members marked for injection are split into single and list
 * injections. Each type also gets its listing types, filtered through a cached include/exclude
 * table that Initialize seeds with framework base types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melvezo
{
	public class TypeParser
	{
		public class InjectionInfoBase
		{
			public MemberInfo     MemberInfo;
			public PropertyInfo   Property;
			public bool           IsVirtual;
			public FieldInfo      Field;
			public Type           MemberType;
		}

		public class RequirementInfo : InjectionInfoBase
		{
			public RequirementAttribute Attribute;
		}

		public class InjectionInfo : InjectionInfoBase
		{
			public InjectionAttribute   Attribute;
			public bool                 IsList;
			public Type                 ListType;
		}

		public class ClassInfo
		{
			public Type                         Type;
			public Type                         ParentType;
			public ConstructorInfo              DefaultConstructor;
			public List<Type>                   Types = new List<Type>();
			public List<Type>                   Interfaces = new List<Type>();
			public List<Type>                   ListingTypes = new List<Type>();
			public List<RequirementInfo>        Requirements = new List<RequirementInfo>();
			public bool                         IsRequirementUnmet;
			public List<InjectionInfo>          Injections = new List<InjectionInfo>();
			public List<InjectionInfo>          ListInjections = new List<InjectionInfo>();
		}

		/// <summary>
		/// DeclaredOnly makes each type scan only its own members; inherited ones arrive by copying
		/// the parent's ClassInfo lists.
		/// </summary>
		private const BindingFlags                         FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		private Dictionary<Type, ClassInfo>                classInfos = new Dictionary<Type, ClassInfo>();
		/// <summary>
		/// Cache of the listing decision per type; false entries come from ExcludeListing or from
		/// the generic checks in IsUsingListing.
		/// </summary>
		private Dictionary<Type, bool>                     typeToUseListing = new Dictionary<Type, bool>();
		private HashSet<Type>                              processingTypes = new HashSet<Type>(); // used to prevent infinite loop while creating ClassInfo

		/// <summary>
		/// Holds only types whose info has finished building.
		/// </summary>
		public IEnumerable<Type> Types
		{
			get { return classInfos.Keys; }
		}

		public void Initialize()
		{
			ExcludeInternals();
		}

		/// <summary>
		/// The exclusion table is cleared too, so Initialize has to run again before the parser is
		/// reused.
		/// </summary>
		public void Cleanup()
		{
			classInfos.Clear();
			typeToUseListing.Clear();
			processingTypes.Clear();
		}

		public void ExcludeListing<T>()
		{
			// Overwrites any cached decision, but ClassInfos already built keep the ListingTypes
			// they computed.
			typeToUseListing.AddOrUpdate(typeof(T), false);
		}

		public void ExcludeListing(Type t)
		{
			typeToUseListing.AddOrUpdate(t, false);
		}

		public ClassInfo Find(Type type)
		{
			return classInfos.GetOrDefault(type);
		}

		public ClassInfo Get(Type type)
		{
			// Returns null when the type is already being built further up the call chain, which
			// is how cycles surface.
			return classInfos.GetOrDefault(type) ?? CreateClassInfo(type);
		}
		
		public ClassInfo Get(Type t, out bool isNewType)
		{
			isNewType = false;
			var info = classInfos.GetOrDefault(t);
			if (info == null)
			{
				// Set whenever creation is attempted, even when the result is null because of a
				// cycle.
				isNewType = true;
				return CreateClassInfo(t);
			}
			return info;
		}

		private ClassInfo CreateClassInfo(Type type)
		{
			// With A requiring B and B requiring A: building A asks for B, B asks for A, and A is
			// already in the set, so null comes back. B is marked unmet, and A is then marked
			// unmet because B is.
			if (!processingTypes.Add(type))
				return null; // cyclic dependency detected by Requirement() attributes

			var parentType = type.BaseType;
			// Recursion up the hierarchy means every ancestor is cached before its subclasses.
			var parentInfo = parentType != typeof(object) ? Get(parentType) : null; // back-track to create info for parents first
			var info = new ClassInfo();
			info.Type = type;
			info.ParentType = parentType;
			// The lookup with an empty type array finds the parameterless constructor, or null if
			// there is none.
			info.DefaultConstructor = type.GetConstructor(Reflection.ZERO_TYPE_ARRAY);
			// Types lists the type first and then its ancestors, e.g. for C : B : A it becomes [C,
			// B, A]; object is never included.
			info.Types.Add(type);
			// GetInterfaces already includes inherited interfaces, so they are not copied from the
			// parent.
			info.Interfaces = type.GetInterfaces().ToList();
			if (parentInfo != null)
			{
				info.Types.AddRange(parentInfo.Types);
				info.Requirements.AddRange(parentInfo.Requirements);
				info.Injections.AddRange(parentInfo.Injections);
				info.ListInjections.AddRange(parentInfo.ListInjections);
			}
			DecideEffectiveListingTypes(info);
			InspectMember(info);
			// Registered only after inspection, so Find and Types never see a half-built info.
			classInfos.Add(info.Type, info);
            processingTypes.Remove(type);
			return info;
		}

		private void DecideEffectiveListingTypes(ClassInfo info)
		{
			// Excluding the type itself also affects subclasses, whose Types include it and are
			// computed after it.
			var DoNotListing = info.Type.GetAttribute<DoNotListingAttribute>(false);
			if (DoNotListing != null)
				ExcludeListing(info.Type);

			var listingOnly = info.Type.GetAttribute<ListingOnlyAttribute>(false);
			if (listingOnly != null)
			{
				// A non-empty type list replaces the computed list entirely; an empty one is
				// logged and falls through to the default computation.
				if (0 < listingOnly.Types.Length)
				{
					info.ListingTypes.AddRange(listingOnly.Types);
					return;
				}
				UnityEngine.Debug.LogError("TypeCatalog.DecideEffectiveTypes(): [ListingOnly] has no types at all: " + info.Type.GetCodableName());
			}
				
			foreach (var t in info.Types)
			{
				if (IsUsingListing(t))
					info.ListingTypes.Add(t);
			}
			foreach (var t in info.Interfaces)
			{
				if (IsUsingListing(t))
					info.ListingTypes.Add(t);
			}
		}

		/// <summary>
		/// Unknown types default to listed. Generic types that IsGenericOf matches against one of
		/// the entity definitions below are excluded. Each decision is cached.
		/// </summary>
		private bool IsUsingListing(Type t)
		{
			bool use;

			if (typeToUseListing.TryGetValue(t, out use))
				return use;

			use = true;
			
			if (t.IsGenericType)
			{
				if (t.IsInterface)
				{
					if  (
						t.IsGenericOf(typeof(IDisposableEntity<>)) ||
						t.IsGenericOf(typeof(IDisposableEntity<,>)) ||
						t.IsGenericOf(typeof(IDisposableEntity<,,>)) ||
						t.IsGenericOf(typeof(IDisposableEntity<,,,>)) ||
						t.IsGenericOf(typeof(IResettableEntity<>)) ||
						t.IsGenericOf(typeof(IResettableEntity<,>)) ||
						t.IsGenericOf(typeof(IResettableEntity<,,>)) ||
						t.IsGenericOf(typeof(IResettableEntity<,,,>))
						)
						use = false;
				}
				else
				{
					if  (
						t.IsGenericOf(typeof(DisposableEntity<>)) ||
						t.IsGenericOf(typeof(DisposableEntity<,>)) ||
						t.IsGenericOf(typeof(DisposableEntity<,,>)) ||
						t.IsGenericOf(typeof(ResettableEntity<>)) ||
						t.IsGenericOf(typeof(ResettableEntity<,>)) ||
						t.IsGenericOf(typeof(ResettableEntity<,,>)) ||
						t.IsGenericOf(typeof(PoolableEntity<>)) ||
						t.IsGenericOf(typeof(PoolableEntity<,>)) ||
						t.IsGenericOf(typeof(PoolableEntity<,,>)) ||
						t.IsGenericOf(typeof(PoolableEntity<,,,>))
						)
						use = false;
				}
			}

			// Add cannot collide here because the lookup above missed.
			typeToUseListing.Add(t, use);
			return use;
		}

		private void ExcludeInternals()
		{
			this.ExcludeListing<Module>();

			this.ExcludeListing<DisposableEntity>();
			this.ExcludeListing<ResettableEntity>();
			this.ExcludeListing<PoolableEntityBase>();

			this.ExcludeListing<Logger.IOutput>();

			this.ExcludeListing<IEntityBase>();
			this.ExcludeListing<IEntityUpdate>();
			this.ExcludeListing<IDisposableEntityBase>();
			this.ExcludeListing<IDisposableEntity>();
			this.ExcludeListing<IResettableEntityBase>();
			this.ExcludeListing<IResettableEntity>();
		}

		private void InspectMember(ClassInfo classInfo)
		{
			var members = classInfo.Type.GetMembers(FLAGS);
			foreach (var m in members)
			{
				RequirementAttribute requirementAttr = null;
				requirementAttr = m.GetAttribute<RequirementAttribute>(false);
				// Requirement is checked first, so a member with both attributes is treated only
				// as a requirement.
				if (requirementAttr != null)
				{
					InspectRequirementMember(classInfo, m, requirementAttr);
					continue;
				}

				InjectionAttribute injectionAttr = null;
				injectionAttr = m.GetAttribute<InjectionAttribute>(false);
				if (injectionAttr != null)
				{
					InspectInjectionMember(classInfo, m, injectionAttr);
					continue;
				}
			}
		}

		private void InspectRequirementMember(ClassInfo classInfo, MemberInfo m, RequirementAttribute attr)
		{
			var info = new RequirementInfo();
			FillInjectionInfo(info, m);
			info.Attribute = attr;
			
			// These three checks return before the entry is recorded, so a rejected member adds
			// nothing and does not mark the class unmet.
			if (info.IsVirtual)
			{
				UnityEngine.Debug.LogError("TypeCatalog.InspectRequirementMember(): Property with [Requirement] can't be virtual: " + m.DumpString());
				return;
			}

			if (info.MemberType.IsInterface)
			{
				UnityEngine.Debug.LogError("TypeCatalog.InspectRequirementMember(): [Requirement] can't be used with interface: " + m.DumpString());
				return;
			}

			if (!info.MemberType.HasInterface<IModule>())
			{
				UnityEngine.Debug.LogError("TypeCatalog.InspectRequirementMember(): [Requirement] currently only supports Module: " + m.DumpString());
				return;
			}
				
			// Recorded before its target is resolved; a target that cannot be built still leaves
			// the entry, with the class flagged through IsRequirementUnmet.
			classInfo.Requirements.Add(info);
				
			var requiredType = Get(info.MemberType);
			if (requiredType == null)
			{
				UnityEngine.Debug.LogError("TypeParser.InspectRequirementMember(): [Requirement] has cyclic dependency: " + m.DumpString());
				classInfo.IsRequirementUnmet = true;
				return;
			}

			// This check does not return, so a missing constructor and an unmet target can both be
			// logged.
			if (requiredType.DefaultConstructor == null)
			{
				UnityEngine.Debug.LogError("TypeParser.InspectRequirementMember(): Required type doesn't have default constructor: " + m.DumpString());
				classInfo.IsRequirementUnmet = true;
			}

			if (requiredType.IsRequirementUnmet)
			{
				UnityEngine.Debug.LogError("TypeParser.InspectRequirementMember(): Required type is unable to fullfill its own requirement: " + m.DumpString());
				classInfo.IsRequirementUnmet = true;
			}
		}

		private void InspectInjectionMember(ClassInfo classInfo, MemberInfo m, InjectionAttribute attr)
		{
			if (attr.PostInject && !attr.TypeName.IsNullOrEmpty())
			{
				UnityEngine.Debug.LogError("TypeCatalog.InspectMember(): PostInjection is not suppoorted by TypeName: " + m.DumpString());
				return;
			}

			var info = new InjectionInfo();
			FillInjectionInfo(info, m);
			info.Attribute = attr;

			// ListType keeps the declared collection type, and MemberType becomes the element type
			// returned by GetElementTypeEx.
			if (info.MemberType.IsList())
			{
				info.IsList = true;
				info.ListType = info.MemberType;
				info.MemberType = info.MemberType.GetElementTypeEx();
				// Any of these three settings drops the list member entirely.
				if (info.Attribute.Name != null)
				{
					UnityEngine.Debug.LogError("TypeCatalog.InspectInjectionMember(): Multiple-Injection SHOULD NOT have name: " + info.MemberInfo.DumpString());
					return;
				}
				if (info.Attribute.CanBeNull)
				{
					UnityEngine.Debug.LogError("TypeCatalog.InspectInjectionMember(): Multiple-Injection SHOULD NOT have CanBeNull: " + info.MemberInfo.DumpString());
					return;
				}
				if (info.Attribute.PostInject)
				{
					UnityEngine.Debug.LogError("TypeCatalog.InspectInjectionMember(): Multiple-Injection SHOULD NOT have PostInject: " + info.MemberInfo.DumpString());
					return;
				}
			}

			AddInjectionInfo(classInfo, info);
		}

		private void AddInjectionInfo(ClassInfo classInfo, InjectionInfo info)
		{
			var injections = info.IsList ? classInfo.ListInjections : classInfo.Injections;

			// virtual injection - remove base properties if already exists
			if (info.IsVirtual)
			{
				// Base definitions match when a subclass overrides an injected virtual property.
				// The copied parent entry is removed, and the override is appended at the end. An
				// override without the attribute leaves the base entry in place.
				var getMethod = info.Property.GetGetMethod(true);
				for (int i = 0; i < injections.Count; i++)
				{
					var baseInfo = injections[i];
					// Non-virtual entries are never replaced.
					if (!baseInfo.IsVirtual) continue;

					var baseGetMethod = baseInfo.Property.GetGetMethod(true);
					if (baseGetMethod.GetBaseDefinition() == getMethod.GetBaseDefinition())
					{
						injections.RemoveAt(i);
						break;
					}
				}
			}

			injections.Add(info);
		}

		/// <summary>
		/// Handles a property or a field; only properties can be virtual, through the IsVirtual
		/// extension.
		/// </summary>
		private void FillInjectionInfo(InjectionInfoBase info, MemberInfo m)
		{
			info.MemberInfo = m;

			info.Property = m as PropertyInfo;
			if (info.Property != null)
			{
				info.IsVirtual = info.Property.IsVirtual();
				info.MemberType = info.Property.PropertyType;
			}

			info.Field = m as FieldInfo;
			if (info.Field != null)
				info.MemberType = info.Field.FieldType;
		}
	}
}
