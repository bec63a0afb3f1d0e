/*
 * Keeps named groups of objects, links groups into a top/bottom hierarchy, and ties together
 * groups that share an exclusive tag. A group is activated while it has members. AddMember refuses
 * an object when any ancestor group is activated or when another group with the same tag is
 * activated, and RemoveMember refuses while an ancestor is activated. Hierarchy questions are
 * answered by recursive walks over TopGroups, and IsBottomOf caches its answers in a table that
 * SetBottomOf resets. Groups must be defined with DefineGroup before they are linked, tagged or
 * queried, since many lookups throw on an unknown id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using JetBrains.Annotations;

namespace Melvezo
{
	public class ObjectGroupManager
	{
		public const string DEFAULT_ID = "Default";

		public class Group
		{
			public string								Id;
			public List<object>							Members = new List<object>();							//What object to apply group setting
			public HashSet<Group>						TopGroups = new HashSet<Group>();						//What group to inherit group setting

			public ExclusiveGroup						ExclusiveGroup;																	//What group to exclusive when activated

			public Group(){}
			public bool IsDefault
			{
				get { return Id == DEFAULT_ID; }
			}
			public bool IsActivated
			{
				// No separate flag exists: a group counts as activated exactly when it has at
				// least one member.
				get { return 0 < Members.Count; }
			}
		}

		public class ExclusiveGroup
		{
			public string				Tag;
			public HashSet<Group>		Groups = new HashSet<Group>();

			public ExclusiveGroup(){}
		}

		#region Instance Members
		/// <summary>
		/// Each object belongs to at most one group at a time; AddMember checks this map before
		/// adding.
		/// </summary>
		private Dictionary<object, Group> objectToGroup = new Dictionary<object, Group>();
		private Dictionary<string, Group> groups = new Dictionary<string, Group>();
		private Dictionary<string, ExclusiveGroup> exclusiveGroups = new Dictionary<string, ExclusiveGroup>();
		/// <summary>
		/// Caches answers keyed by (bottom id, top id). A lookup that returns Unknown, the enum's
		/// zero value, is treated as not yet cached.
		/// </summary>
		private Table<string, ResultState> bottomOfTable = new Table<string, ResultState>();

		enum ResultState
		{
			Unknown,
			Yes,
			No,
		}

		public ObjectGroupManager()
		{
		}

		public void Initialize()
		{
			MakeDefaultGroup();
		}

		public void Cleanup()
		{
			bottomOfTable.Clear();
			exclusiveGroups.Clear();
			groups.Clear();
			objectToGroup.Clear();
		}


		/// <summary>
		/// Defining an id twice throws instead of replacing the existing group.
		/// </summary>
		public void DefineGroup(string groupId)
		{
			var group = groups.GetOrDefault(groupId);
			if (group != null)
			{
				ThrowException("Group already defined: " + groupId);
			}
			group = new Group();
			group.Id = groupId;
			groups.Add(group.Id, group);
		}

		public Group FindGroup(string groupId)
		{
			return groups.GetOrDefault(groupId);
		}

		public bool IsGroupActivated(string groupId)
		{
			return GetGroup(groupId).IsActivated;
		}

		/// <summary>
		/// Checks run in this order, and the first one that fails logs an error and returns false
		/// with nothing changed: the group must exist, no ancestor may have members, no group
		/// sharing its tag may have members, and the object must not already belong to any group.
		/// </summary>
		public bool AddMember(string groupId, object member)
		{
			var group = FindGroup(groupId);

			if (group == null)
			{
				return Failed("No such group: " + groupId);
			}

			if (IsAnyTopGroupActivated(group))
			{
				return Failed("Top group already activated: " + groupId);
			}

			if (IsAnyExclusiveGroupActivated(group))
			{
				return Failed("Exclusive group already activated: " + groupId);
			}

			if (objectToGroup.ContainsKey(member))
			{
				return Failed("Already added: " + groupId + " / " + member);
			}

			objectToGroup.Add(member, group);
			group.Members.Add(member);

			return true;
		}

		public bool IsAdded(object member)
		{
			return objectToGroup.GetOrDefault(member) != null;
		}

		public bool IsInGroup(object member, string groupId)
		{
			Group group = objectToGroup.GetOrDefault(member);
			if (group == null)
				return false;
			
			return group.Id == groupId;
		}

		/// <summary>
		/// An object that is in no group counts as removed and returns true. Removal is refused
		/// while any ancestor group has members.
		/// </summary>
		public bool RemoveMember(object member)
		{
			var group = objectToGroup.GetOrDefault(member);
			if (group == null)
			{
				return true;
			}
			if (IsAnyTopGroupActivated(group))
			{
				return Failed("Top group activated: " + group.Id);
			}

			group.Members.Remove(member);
			objectToGroup.Remove(member);

			return true;
		}

		public void SetBottomOf(string bottomGroupId, string topGroupId)
		{
			// This refuses any link that would make a group its own ancestor. Example: if B is
			// already below A, then SetBottomOf("A", "B") finds IsBottomOf("B", "A") true and
			// throws.
			if (IsBottomOf(topGroupId, bottomGroupId))
			{
				throw new Exception(topGroupId + " is bottom of " + bottomGroupId);
			}
			var bottomGroup = GetGroup(bottomGroupId);
			var topGroup = GetGroup(topGroupId);
			bottomGroup.TopGroups.Add(topGroup);
			// Answers cached earlier are dropped, since the new link may connect other pairs;
			// only this link is cached as Yes.
			bottomOfTable.Clear();
			bottomOfTable.Add(bottomGroupId, topGroupId, ResultState.Yes);
		}

		public bool IsBottomOf(string bottomGroupId, string topGroupId)
		{
			// On a cache miss the hierarchy is walked, and the Yes or No result is stored. Unknown
			// ids throw through GetGroup.
			ResultState state = bottomOfTable.GetOrDefault(bottomGroupId, topGroupId);
			if (state == ResultState.Unknown)
			{
				var bottomGroup = GetGroup(bottomGroupId);
				var topGroup = GetGroup(topGroupId);
				state = (IsTopGroup(bottomGroup, topGroup) ? ResultState.Yes : ResultState.No);
				bottomOfTable.Add(bottomGroupId, topGroupId, state);
			}
			return state == ResultState.Yes;
		}

		public bool IsTopOf(string topGroupId, string bottomGroupId)
		{
			return IsBottomOf(bottomGroupId, topGroupId);
		}

		public bool IsAnyTopGroupActivated(string groupId)
		{
			return IsAnyTopGroupActivated(GetGroup(groupId));
		}

		public void SetExclusiveTag(string groupId, string tag)
		{
			var group = GetGroup(groupId);
			if (group.ExclusiveGroup != null)
			{
				ThrowException(groupId + " Group already exist ExclusiveTag: " + group.ExclusiveGroup.Tag);
			}
			var exGroup = exclusiveGroups.GetOrDefault(tag);
			if (exGroup == null)
			{
				exGroup = new ExclusiveGroup();
				exGroup.Tag = tag;
				exclusiveGroups.Add(tag, exGroup);
			}
			exGroup.Groups.Add(group);
			group.ExclusiveGroup = exGroup;
		}

		/// <summary>
		/// Builds a top-first order in repeated passes: each pass appends every group whose tops
		/// are all already appended. Example: with C below B and B below A, A comes first, then B,
		/// then C.
		/// </summary>
		public List<Group> GetTopmostGroupList()
		{
			var topmostGroups = new List<Group>();
			var addedGroups = new HashSet<Group>();

			while (addedGroups.Count != groups.Count)
			{
				foreach (var iter in groups)
				{
					var group = iter.Value;
					if (addedGroups.Contains(group))
					{
						continue;
					}
					if (group.TopGroups.IsSubsetOf(addedGroups))
					{
						topmostGroups.Add(group);
						addedGroups.Add(group);
					}
				}
			}

			return topmostGroups;
		}

		public List<Group> GetTopmostGroupList(string groupId)
		{
			var topmostGroups = GetTopmostGroupList();
			var bottomGroup = GetGroup(groupId);
			// The loop runs backwards so that RemoveAt does not shift entries not yet visited.
			// What remains is the group itself plus its ancestors, still in top-first order.
			for (var i = topmostGroups.Count - 1; 0 <= i; i--)
			{
				var topGroup = topmostGroups[i];
				if (topGroup == bottomGroup)
				{
					continue;
				}
				if (!IsTopGroup(bottomGroup, topGroup))
				{
					topmostGroups.RemoveAt(i);
				}
			}
			return topmostGroups;
		}

		public string Dump(bool printMembers = false)
		{
			var sb = new StringBuilder();
			foreach(var group in GetTopmostGroupList())
			{
				sb.AppendFormat("Group: {0}/{1}\n", group.Id, group.Members.Count);
				// The BottomOf line lists the group's direct top groups, the ones it is below.
				sb.AppendFormat("  BottomOf: {0}\n", group.TopGroups.Select(e => e.Id).DumpString(", "));
				if (printMembers)
				{
					sb.AppendLine("  Members: ");
					foreach (var member in group.Members)
					{
						sb.AppendFormat(	"    {0}\n",	member.GetType().FullName);
					}
				}
			}
			return sb.ToString();
		}

		private void MakeDefaultGroup()
		{
		}


		// @brief get group struct
		//          if there is no group struct with given name, it leads crash
		// @param groupId - name of group
		// @return reference of group struct
		private Group GetGroup(string groupId)
		{
			Group group;
			if (groups.TryGetValue(groupId, out group))
				return group;

			throw new Exception("No such group: " + groupId);
		}

		// @ brief check the top group is direct(or indirect) top group of the bottom group
		// @param bottomGroup - the bottom group
		// @param topGroup - the top group or indirect top group of the bottom group
		// @return true if the specified bottom group is subgroup of the top group
		bool IsTopGroup(Group bottomGroup, Group topGroup)
		{
			if (bottomGroup.TopGroups.Contains(topGroup))
			{
				return true;
			}

			foreach (var group in bottomGroup.TopGroups)
			{
				var isTop = IsTopGroup(group, topGroup);
				if (isTop)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Depth-first search through all ancestors, stopping at the first one that has members.
		/// </summary>
		private bool IsAnyTopGroupActivated(Group group)
		{
			foreach(var topGroup in group.TopGroups)
			{
				if (topGroup.IsActivated)
				{
					return true;
				}
				if (IsAnyTopGroupActivated(topGroup))
				{
					return true;
				}
			}
			return false;
		}

		private Group GetAnyActivatedTopGroup(Group group)
		{
			foreach (var topGroup in group.TopGroups)
			{
				if (topGroup.IsActivated)
				{
					return topGroup;
				}
				var activeTop = GetAnyActivatedTopGroup(topGroup);
				if (activeTop != null)
				{
					return activeTop;
				}
			}
			return null;
		}

		private bool IsAnyExclusiveGroupActivated(Group group)
		{
			if (group.ExclusiveGroup == null)
			{
				return false;
			}
			foreach(var exc in group.ExclusiveGroup.Groups)
			{
				// The group itself is skipped, so its own members never block adding more members
				// to it.
				if (exc == group) continue;
				if (exc.IsActivated)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The halt contract tells JetBrains analysis that this method never returns, so code after
		/// a call is treated as unreachable.
		/// </summary>
		[ContractAnnotation("=> halt")]
		void ThrowException(string msg)
		{
			throw new Exception(msg);
		}
		/// <summary>
		/// Logs through Unity's Debug.LogError and returns false, so callers can return its result
		/// directly.
		/// </summary>
		bool Failed(string msg)
		{
			Debug.LogError("ObjectGroupManager: " + msg);
			return false;
		}
		#endregion // Instance Members
	}

}
