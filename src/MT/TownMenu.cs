/*
 * Owns the fifteen town menu buttons, sets each one up, and keeps them in one list. Every
 * visibility or enable request is sent to each entry, and the entry tests its own MenuType bit in
 * the request's masks. Requests arrive as SetVisibleCall, SetEnableCall, RefreshMenuVisibleCall
 * and events from other modules. The buttons stay disabled under this class's own tag until the
 * town tutorial begins. A stack of MenuDepth layers adds a second filter under the tag "ByDepth",
 * and only the top layer's mask applies. Entering or leaving the JustinStudio region pushes or
 * pops the NonstopEvent layer.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Melvezo;
using ObscuredTypes;

namespace MT
{
	public class TownMenu : Module
	{
		public class SetVisibleCall : MessageBase
		{
			public string Tag;
			public MenuType VisibleStatus = MenuType.All;
			public MenuType ForcedVisibleStatus = MenuType.None;
			public bool IsInstant = false;
			/// <summary>
			/// When true, the same masks and tag are also applied to button enabling.
			/// </summary>
			public bool ChangeEnable = false;
		}

		public class RefreshMenuVisibleCall : MessageBase
		{
			public bool IsInstant = false;
		}

		public class SetEnableCall : MessageBase
		{
			public string Tag;
			public MenuType EnableStatus = MenuType.All;
			public MenuType ForcedEnableStatus = MenuType.None;
		}

		public class MenuVisibleStateChanged : MessageBase
		{
			public MenuType VisibleStatus;
		}

		[SceneObject("UIRoot/TownMenuCanvas")]
		private RectTransform canvasTr = null;

		/// <summary>
		/// Holds the last mask passed to SetEnableMenuButtons, whatever its tag.
		/// </summary>
		public MenuType CurrentEnableStatus { get; private set; }

		GameSettingMenu gameSettingMenu = new GameSettingMenu();
		StoryQuestMenu storyQuestMenu = new StoryQuestMenu();
		WorldMapMenu worldMapMenu = new WorldMapMenu();
		WardrobeMenu wardrobeMenu = new WardrobeMenu();
		PlayStageMenu playStageMenu = new PlayStageMenu();
		PlayRepeatStageMenu playRepeatStageMenu = new PlayRepeatStageMenu();
		MailBoxMenu mailBoxMenu = new MailBoxMenu();
		OfferGroupMenu offerGroupMenu = new OfferGroupMenu();
		RegularEventGroupMenu regularEventGroupMenu = new RegularEventGroupMenu();
		SeasonEventGroupMenu seasonEventGroupMenu = new SeasonEventGroupMenu();
		NonstopEventInfoMenu nonstopEventInfoMenu = new NonstopEventInfoMenu();
		PlayNonstopEventMenu playNonstopEventMenu = new PlayNonstopEventMenu();
		BackMenu backMenu = new BackMenu();
		OfferwallMenu offerwallMenu = new OfferwallMenu();
		TicketMachineMenu ticketMachineMenu = new TicketMachineMenu();

		[Injection]
		TownModule townModule;

		private List<MenuEntity> menuEntities = new List<MenuEntity>();
		/// <summary>
		/// Layered visibility filters; only the top layer's mask is applied to the entries.
		/// </summary>
		private Stack<MenuDepth> menuDepth = new Stack<MenuDepth>();
		/// <summary>
		/// Set at registration and cleared on the first TownTutorial.Begin, so the self-imposed
		/// block is lifted only once.
		/// </summary>
		private bool isBlockButtonsBySelf;

		public override void OnRegistered() {
			gameSettingMenu.Setup();
			storyQuestMenu.Setup();
			worldMapMenu.Setup();
			wardrobeMenu.Setup();
			playStageMenu.Setup();
			playRepeatStageMenu.Setup();
			mailBoxMenu.Setup();
			offerGroupMenu.Setup();
			regularEventGroupMenu.Setup();
			seasonEventGroupMenu.Setup();
			nonstopEventInfoMenu.Setup();
			playNonstopEventMenu.Setup();
			backMenu.Setup();
			offerwallMenu.Setup();
			ticketMachineMenu.Setup();

			menuEntities.Add(gameSettingMenu);
			menuEntities.Add(storyQuestMenu);
			menuEntities.Add(worldMapMenu);
			menuEntities.Add(wardrobeMenu);
			menuEntities.Add(playStageMenu);
			menuEntities.Add(playRepeatStageMenu);
			menuEntities.Add(mailBoxMenu);
			menuEntities.Add(offerGroupMenu);
			menuEntities.Add(regularEventGroupMenu);
			menuEntities.Add(seasonEventGroupMenu);
			menuEntities.Add(nonstopEventInfoMenu);
			menuEntities.Add(playNonstopEventMenu);
			menuEntities.Add(backMenu);
			menuEntities.Add(offerwallMenu);
			menuEntities.Add(ticketMachineMenu);

			// Every button starts disabled under the tag "TownMenu" until the tutorial begins.
			isBlockButtonsBySelf = true;
			SetEnableMenuButtons(nameof(TownMenu), MenuType.None, MenuType.None);

			// Must run after menuEntities is filled, since pushing a depth walks that list.
			InitializeMenuDepth();
			canvasTr.SetActive(true);
		}

		public override void Update() {
			foreach (var menu in menuEntities) menu.Update();
		}

		public override void OnUnregistering() {
			// Each entry is cleaned up and then the list is cleared, so later broadcasts reach no
			// entries.
			canvasTr.SetActive(false);

			foreach (var menu in menuEntities) menu.Cleanup();
			menuEntities.Clear();
		}

		[Handler]
		private void Handler(SetVisibleCall msg) {
			SetVisibleStatus(msg.Tag, msg.VisibleStatus, msg.ForcedVisibleStatus, msg.IsInstant, msg.ChangeEnable);
		}

		[Handler]
		private void Handler(RefreshMenuVisibleCall msg) {
			RefreshMenuVisible(false);
		}

		[Handler]
		private void Handler(StageProgressModule.RepeatStageUnlocked msg) {
			RefreshMenuVisible();
			RefreshEnable();
		}

		[Handler]
		private void Handler(ButterflyCollectingEventModule.StateChanged msg) {
			RefreshMenuVisible();
		}

		[Handler]
		private void Handler(SetEnableCall msg) {
			SetEnableMenuButtons(msg.Tag, msg.EnableStatus, msg.ForcedEnableStatus);
		}

		[Handler]
		private void Handler(WorldMapModule.RegionUpdating msg) {
			// Entering JustinStudio from another region pushes the NonstopEvent layer and leaving
			// it pops that layer. A move between two other regions changes nothing.
			if (msg.Before != "JustinStudio" && msg.After == "JustinStudio") PushMenuDepth(MenuDepth.NonstopEvent);
			else if (msg.Before == "JustinStudio" && msg.After != "JustinStudio") PopMenuDepth(MenuDepth.NonstopEvent);
		}

		[Handler]
		private void Handler(TownTutorial.Begin msg) {
			if (isBlockButtonsBySelf) {
				isBlockButtonsBySelf = false;
				SetEnableMenuButtons(nameof(TownMenu), MenuType.All, MenuType.None);
			}
		}

		[Handler]
		private void Handler(TownTutorial.End msg) {
			gameSettingMenu.SetActiveDirectly(true);
		}

		public static Transform GetStoryQuestButton() {
			var townMenu = Melvezo.GameSystem.FindModule<TownMenu>();
			// The null-conditional gives null when no TownMenu module is found.
			return townMenu?.storyQuestMenu.RectTr;
		}

		public MenuEntity.State GetMenuState(MenuType menuType) {
			foreach (var menu in menuEntities) {
				if (menu.MenuType != menuType) continue;
				return menu.GetCurrentState();
			}
			// An unknown type reports Hide; if two entries shared a type, the first one in the
			// list answers.
			return MenuEntity.State.Hide;
		}

		private void SetVisibleStatus(string tag, MenuType visibleStatus, MenuType forcedVisibleStatus, bool isInstant, bool changeEnable = false) {
			foreach (var menu in menuEntities) {
				// Each entry reads its own bit from both the normal and the forced mask.
				menu.SetVisible(tag, visibleStatus.HasFlag(menu.MenuType), forcedVisibleStatus.HasFlag(menu.MenuType), isInstant);
			}

			if (changeEnable) SetEnableMenuButtons(tag, visibleStatus, forcedVisibleStatus);

			// The notification carries only the requested mask, not each entry's resulting state.
			new MenuVisibleStateChanged { VisibleStatus = visibleStatus}.Dispatch();
		}

		private void SetEnableMenuButtons(string tag, MenuType enableType, MenuType forcedEnableType) {
			CurrentEnableStatus = enableType;
			foreach (var menu in menuEntities) {
				menu.SetEnable(tag, enableType.HasFlag(menu.MenuType), forcedEnableType.HasFlag(menu.MenuType));
			}
		}

		private void RefreshMenuVisible(bool instant = false) {
			foreach (var menu in menuEntities) {
				menu.RefreshVisible(instant);
			}
		}

		private void RefreshEnable() {
			foreach (var menu in menuEntities) {
				menu.RefreshEnable();
			}
		}

		private void PushMenuDepth(MenuDepth depth, bool isInstant = false) {
			// A depth that is already anywhere in the stack is ignored, so pushing the same layer
			// twice has no effect.
			if (menuDepth.Contains(depth)) return;

			// Resets every entry's ByDepth visibility to true before the new layer's mask is
			// applied.
			if (0 < menuDepth.Count) RemoveDepthFlag();

			menuDepth.Push(depth);
			// Each MenuDepth value is cast directly to MenuType, so it doubles as a visibility
			// mask.
			AddDepthFlag((MenuType)depth);

			// Depth flags are set instantly, and this refresh then lets each entry re-evaluate its
			// visibility, animated unless isInstant is set.
			RefreshMenuVisible(isInstant);
		}

		private void PopMenuDepth(MenuDepth depth, bool isInstant = false) {
			// Only the top layer can be popped, and a buried layer is left in place. The stack
			// must not be empty here, because Stack.Peek throws when it is.
			if (menuDepth.Peek() != depth) return;

			RemoveDepthFlag();

			menuDepth.Pop();

			if (0 < menuDepth.Count) {
				// The layer underneath becomes active again; popping NonstopEvent, for example,
				// restores Default's mask.
				AddDepthFlag((MenuType)menuDepth.Peek());
			}

			RefreshMenuVisible(isInstant);
		}

		private void AddDepthFlag(MenuType menuType) {
			foreach (var menu in menuEntities)
				menu.SetVisible("ByDepth", menuType.HasFlag(menu.MenuType), isInstant: true);
		}

		private void RemoveDepthFlag() {
			foreach (var menu in menuEntities)
				menu.SetVisible("ByDepth", true, isInstant: true);
		}

		private void InitializeMenuDepth() {
			// Default is always the bottom layer. Starting inside JustinStudio adds NonstopEvent
			// on top, and both pushes are instant.
			PushMenuDepth(MenuDepth.Default, true);

			if (townModule.GetCurrentRegionId() == "JustinStudio") PushMenuDepth(MenuDepth.NonstopEvent, true);
		}

		[DevCommand("MT TOWN", "타운 메뉴 상태 로그")]
		private void PrintCurrentState() {
			foreach (var menu in menuEntities) menu.PrintCurrentState();
		}
	}
}
