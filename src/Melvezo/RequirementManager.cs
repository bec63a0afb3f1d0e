/*
 * Keeps one module instance per type alive through reference counts: the instance is built with
 * its default constructor and registered with the cord on first demand, then unregistered through
 * the inner API once nothing holds it. Each instance tracks two counts. Manual counts come from
 * AssureType and ReleaseType, and automatic counts are taken for types that list it as a
 * requirement. A resident flag can keep the instance alive at zero. Assuring a type first assures
 * its requirements recursively, and releasing mirrors that, so Initialize must supply the parser,
 * cord and inner API first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;


namespace Melvezo
{
	public class RequirementManager
	{
		public RequirementManager() {}


		public void Initialize(TypeParser parser_, Cord cord_, ICordInnerAPI innerApi_)
		{
			this.parser = parser_;
			this.cord = cord_;
			this.innerApi = innerApi_;
		}


		/// <summary>
		/// Drops every entry without unregistering its module; passing true logs any still-live
		/// instances first, since they are forgotten afterwards.
		/// </summary>
		public void Cleanup(bool printUnreleased = false)
		{
			if (printUnreleased)
				this.PrintUnreleased();

			this.typeToInstanceInfo.Clear();
			this.innerApi = null;
			this.cord = null;
			this.parser = null;
		}


		public bool AssureType(Type type)
		{
			return this.AssureInstance(type, false, true);
		}


		public void ReleaseType(Type type)
		{
			this.ReleaseInstance(type, true);
		}


		/// <summary>
		/// Assures only the requirements of obj's type, not obj itself, and returns true when all
		/// are in place; pair with ReleaseRequirement.
		/// </summary>
		public bool AssureRequirement(object obj)
		{
			Type type = obj.GetType();
			return (this.AssureBaseCondition(type) != null);
		}


		public void ReleaseRequirement(object obj)
		{
			Type type = obj.GetType();
			this.ReleaseBaseCondition(type);
		}


		/// <summary>
		/// Returns false when the type has no live instance; clearing residency on an instance
		/// whose counts are both zero unregisters it at once.
		/// </summary>
		public bool SetResident(Type type, bool value)
		{
			RequirementManager.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(type);
			if ((instanceInfo == null) || (instanceInfo.Instance == null))
			{
				Debug.LogError("RequirementManager.SetResident(): No such type: " + type.FullName);
				return false;
			}

			this.DoSetResident(instanceInfo, value);
			return true;
		}


		/// <summary>
		/// Residents held only by automatic counts, or by none, lose the flag, and any left at zero
		/// count are unregistered by DoSetResident; residents with a manual count stay.
		/// </summary>
		public void ReleaseAllAutoResidents()
		{
			foreach (KeyValuePair<Type, RequirementManager.InstanceInfo> pair in this.typeToInstanceInfo)
			{
				RequirementManager.InstanceInfo instanceInfo = pair.Value;
				if (instanceInfo.IsResident && instanceInfo.ManualCount == 0)
					this.DoSetResident(instanceInfo, false);
			}
		}


		/// <summary>
		/// Unregisters every resident whatever its counts, zeroing them first; the requirements
		/// those instances took are not released here.
		/// </summary>
		public void ReleaseAllResidents()
		{
			foreach (KeyValuePair<Type, RequirementManager.InstanceInfo> pair in this.typeToInstanceInfo)
			{
				RequirementManager.InstanceInfo instanceInfo = pair.Value;
				if (instanceInfo.IsResident)
				{
					instanceInfo.ResetCount();
					this.ReleaseInstance(instanceInfo);
				}
			}
		}


		/// <summary>
		/// True only when obj is the very instance held for its exact runtime type.
		/// </summary>
		public bool IsManaged(object obj)
		{
			RequirementManager.InstanceInfo info = this.typeToInstanceInfo.GetOrDefault(obj.GetType());
			return ((info != null) && (info.Instance == obj));
		}


		public string Dump()
		{
			StringBuilder builder = new StringBuilder();

			// Entries stay in the map after release with a null Instance, so only live ones are
			// counted and listed, each as "type: auto,manual".
			int count = this.typeToInstanceInfo.Count(p => (p.Value.Instance != null));
			builder.AppendFormat("Requirement Status: Count={0}", (int)count).AppendLine();

			foreach (KeyValuePair<Type, RequirementManager.InstanceInfo> pair in this.typeToInstanceInfo)
			{
				Type type = pair.Key;
				RequirementManager.InstanceInfo instanceInfo = pair.Value;
				if (instanceInfo.Instance == null)
					continue;
				builder.AppendFormat("  {0}: {1},{2}", (object)type.FullName, (int)instanceInfo.AutoCount, (int)instanceInfo.ManualCount).AppendLine();
			}

			return builder.ToString();
		}



		private void PrintUnreleased()
		{
			int count = this.typeToInstanceInfo.Count(p => (p.Value.Instance != null));
			if (count == 0)
				return;

			StringBuilder builder = new StringBuilder();

			builder.AppendFormat("RequirementManager: {0} instances unreleased.", count);
			builder.AppendLine();

			foreach (KeyValuePair<Type, RequirementManager.InstanceInfo> pair in this.typeToInstanceInfo)
			{
				Type type = pair.Key;
				RequirementManager.InstanceInfo instanceInfo = pair.Value;
				if (instanceInfo.Instance == null)
					continue;
				builder.AppendFormat("  {0}: {1},{2}", (object)type.FullName, (int)instanceInfo.AutoCount, (int)instanceInfo.ManualCount).AppendLine();
			}

			Debug.LogError(builder.ToString());
		}



		/// <summary>
		/// Takes one automatic count on each requirement, passing its Resident attribute along;
		/// returns null if the type is unmet or a requirement fails, and requirements assured
		/// before the failure keep their counts.
		/// </summary>
		private TypeParser.ClassInfo AssureBaseCondition(Type type)
		{
			TypeParser.ClassInfo classInfo = this.parser.Get(type);
			if (classInfo.IsRequirementUnmet)
			{
				Debug.LogError("RequirementManager.AssureBaseCondition(): Requirement of this type is unmet: " + type.FullName);
				return null;
			}

			foreach (TypeParser.RequirementInfo rqmInfo in classInfo.Requirements)
			{
				if (! this.AssureInstance(rqmInfo.MemberType, rqmInfo.Attribute.Resident, false))
				{
					Debug.LogError("RequirementManager.AssureBaseCondition(): WTH. Shouldn't fail: " + type.FullName);
					return null;
				}
			}

			return classInfo;
		}



		/// <summary>
		/// Uses Find instead of Get so an unseen type is not parsed here; unmet types return false,
		/// matching AssureBaseCondition, which took no counts for them.
		/// </summary>
		private bool ReleaseBaseCondition(Type type)
		{
			TypeParser.ClassInfo classInfo = this.parser.Find(type);
			if (classInfo == null)
			{
				Debug.LogError("RequirementManager.ReleaseBaseCondition(): Type not used before: " + type.FullName);
				return false;
			}
			
			if (classInfo.IsRequirementUnmet)
			{
				return false;
			}

			foreach (TypeParser.RequirementInfo rqmInfo in classInfo.Requirements)
			{
				this.ReleaseInstance(rqmInfo.MemberType, false);
			}

			return true;
		}


		/// <summary>
		/// Example: if A requires B, AssureType(A) first gives B an automatic count of 1, creating
		/// and registering it, then creates A with a manual count of 1. Later calls only add to a
		/// count and never clear a resident flag.
		/// </summary>
		private bool AssureInstance(Type type, bool isResident, bool isManual)
		{
			TypeParser.ClassInfo classInfo = this.AssureBaseCondition(type);
			if (classInfo == null)
				return false;

			RequirementManager.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrNew(type);
			if (instanceInfo.Instance == null)
			{
				IModule module = classInfo.DefaultConstructor.Invoke(null) as IModule;
				instanceInfo.Instance = module;
				this.cord.ExtendedRegisterModule(module, null, 3000);
			}
			instanceInfo.Increase(isManual);
			instanceInfo.IsResident |= isResident;
			return true;
		}



		/// <summary>
		/// Requirements are released before this type's own count is touched. Continuing the
		/// example, ReleaseType(A) brings B's automatic count to 0 and unregisters B unless
		/// resident, then brings A's manual count to 0 and unregisters A.
		/// </summary>
		private void ReleaseInstance(Type type, bool isManual)
		{
			if (! this.ReleaseBaseCondition(type))
				return;

			RequirementManager.InstanceInfo instanceInfo = this.typeToInstanceInfo.GetOrDefault(type);
			if (instanceInfo == null)
			{
				Debug.LogError("RequirementManager.ReleaseInstance(): No such type: " + type.FullName);
				return;
			}

			// Decrease will not go below zero on the chosen counter, so an unmatched release is
			// logged and the instance is left as it is.
			if (! instanceInfo.Decrease(isManual))
			{
				Debug.LogError("RequirementManager.ReleaseInstance(): RefCount INVALID: " + type.FullName + " / " + instanceInfo.AutoCount + " / " + instanceInfo.ManualCount);
				return;
			}

			if ((instanceInfo.TotalCount == 0) && (! instanceInfo.IsResident))
				this.ReleaseInstance(instanceInfo);
		}


		/// <summary>
		/// Forgets the instance but keeps the map entry and its counts; callers make sure the
		/// counts are zero or reset them.
		/// </summary>
		private void ReleaseInstance(RequirementManager.InstanceInfo instanceInfo)
		{
			this.innerApi.UnregisterModule(instanceInfo.Instance as IModule);
			instanceInfo.Instance = null;
			instanceInfo.IsResident = false;
		}


		private void DoSetResident(RequirementManager.InstanceInfo instanceInfo, bool isResident)
		{
			instanceInfo.IsResident = isResident;

			// no use
			if ((! isResident) && (instanceInfo.TotalCount == 0))
				this.ReleaseInstance(instanceInfo);
		}



		/// <summary>
		/// Per-type record of the live instance, its manual and automatic counts, and the resident
		/// flag that keeps it registered when both counts reach zero.
		/// </summary>
		private class InstanceInfo
		{
			public InstanceInfo() {}

			public int TotalCount { get { return this.AutoCount + this.ManualCount; } }
			public void Increase(bool isManual) { if (isManual) ManualCount++; else AutoCount++; }
			public bool Decrease(bool isManual) { if (isManual) { if (ManualCount == 0) return false; ManualCount--; return true; } else { if (AutoCount == 0) return false; AutoCount--; return true; } }
			public void ResetCount() { this.AutoCount = this.ManualCount = 0; }

			public object Instance;
			public bool IsResident;
			public int AutoCount;
			public int ManualCount;
		}


		#region Private datas...


		private Dictionary<Type, RequirementManager.InstanceInfo> typeToInstanceInfo = new Dictionary<Type, RequirementManager.InstanceInfo>();

		private TypeParser parser;
		private Cord cord;
		private ICordInnerAPI innerApi;


		#endregion
	}
}
