/*
 * Wraps the Toy SDK singleton for the game's module system and drives sign-in: Login calls
 * EnterToy, and the SDK callbacks chain through OnEnterToy, OnLogin, RecoverUser and
 * OnGetUserInfo, falling back by platform, ForceLoginType or AllowGuest until user info arrives or
 * LoginFailed runs. authStep records the current stage and must be None before Login can start
 * again; logined, isToyEntered and connectedSns hold the session state and are cleared on logout
 * or account change. After login, CheckSnsConnected fills connectedSns, fetches Facebook user info
 * and pages through the friend list. Billing, local push, banner, offerwall and help-center calls
 * are thin wrappers whose callbacks are mostly turned into message objects and dispatched.
 * OnRegistered must run first because it assigns toy, which every other call uses.
 */
namespace Melvezo
{

	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using NPA;
	using NPA.Auth;
	using NPA.Social;
	using NPA.Store;
	using NPA.Promotion;
	using System;
	using SimpleJSON;

	public class ToyModule : Module
	{
		/// <summary>
		/// IsMaintenanceError compares raw SDK error codes against this value; any other code,
		/// including success, sets IsMaintenance back to false.
		/// </summary>
		public const int MAINTENANCE_ERROR_CODE = -9;
		
		/// <summary>
		/// Only Change is tested, in OnConnectAccount, against loginResultType; any other value
		/// counts as a successful link.
		/// </summary>
		public enum NXPLoginResultType : int
		{
			NXPLoginResultTypeLogin = 0,
			NXPLoginResultTypeLink = 1,
			NXPLoginResultTypeChange = 2,
		}

		/// <summary>
		/// Stage of the sign-in flow in progress. Login refuses to start unless it is None.
		/// LoginFailed and a successful OnGetUserInfo put it back to None after copying it into
		/// LoginFinished.Step.
		/// </summary>
		public enum AuthStep
		{
			None,
			EnterToy,
			Login,
			Guest,
		}

		/// <summary>
		/// Copy of the SDK user record so listeners do not hold SDK types. It is built for the
		/// signed-in SNS user and for each friend on every page, and its Npsn is the key used to
		/// drop duplicate friends and the player's own entry.
		/// </summary>
		public class FacebookUserInfo
		{
			public string Email;
			public string Name;
			public string Birthday;
			public long Npsn;
			public string FirstName;
			public string LastName;
			public string PictureUrl;
			public int MaxAgeRange;
			public int MinAgeRange;
			public int Gender;
			public int MembershipType;
			public string SubId;
			public string MemberId;

			/// <summary>
			/// Copies field by field; a null userInfo throws a NullReferenceException here.
			/// </summary>
			public FacebookUserInfo(NXPToyUserInfo userInfo)
			{
				Email = userInfo.email;
				Name = userInfo.name;
				Birthday = userInfo.birthDay;
				Npsn = userInfo.npsn;
				FirstName = userInfo.firstName;
				LastName = userInfo.lastName;
				PictureUrl = userInfo.pictureUrl;
				MaxAgeRange = userInfo.age_range_max;
				MinAgeRange = userInfo.age_range_min;
				Gender = userInfo.gender;
				MembershipType = userInfo.memType;
				SubId = userInfo.subID;
				MemberId = userInfo.memID;
			}
		}

		/// <summary>
		/// Built only for products whose valid flag is ENABLED, in OnBillingRequestProducts, and
		/// sent out in ToyProductInfoUpdated.
		/// </summary>
		public class ProductInfo
		{
			public string ProductId;
			public long PriceAmountMicros;
			public string LocalizedDescription;
			public string LocalizedPrice;
			public string LocalizedTitle;
			public string PriceCurrencyCode;

			public ProductInfo(NXPToyBillingProduct productInfo)
			{
				ProductId = productInfo.productId;
				PriceAmountMicros = productInfo.priceAmountMicros;
				LocalizedDescription = productInfo.localizedDescription;
				LocalizedPrice = productInfo.localizedPrice;
				LocalizedTitle = productInfo.localizedTitle;
				PriceCurrencyCode = productInfo.priceCurrencyCode;
			}
		}

		//---------------------------------------
		// 메시지
		//---------------------------------------

		public class ToyResultMessageBase : SuccessMessageBase
		{
			public NPErrorCode ErrorCode;	// 실패 코드
			public NXPToyResult Result;		// NPToy 결과

			// 생성자
			public ToyResultMessageBase() { }
		}

		// Toy 로그인/로그아웃 결과
		public class LoginFinished : SuccessMessageBase
		{
			public NPErrorCode ErrorCode;	// 실패 코드
			/// <summary>
			/// Stage held when the result was produced. For example, a fallback guest login that
			/// ends in success reports Guest here.
			/// </summary>
			public AuthStep Step;

			// 생성자
			public LoginFinished() {}
		}

		// Toy 로그아웃 결과
		public class LogoutFinished : ToyResultMessageBase
		{
			// 생성자
			public LogoutFinished() {}
		}

		// Toy 계정 연동 결과
		public class ConnectAccountFinished : ToyResultMessageBase
		{
			// 생성자
			public ConnectAccountFinished() { }
		}

		// Toy 게임 종료 결과
		public class GameServiceClosed : ToyResultMessageBase
		{
			// 생성자
			public GameServiceClosed() { }
		}

		// Toy 알수 없는 결과
		public class UnknownResultReceived : ToyResultMessageBase
		{
			// 생성자
			public UnknownResultReceived() { }
		}

		/// <summary>
		/// Dispatched by OnEnterToyOnLoading when EnterToy fails. Its ErrorCode and Result are left
		/// unset there, so listeners only learn that the loading-time sign-in did not start.
		/// </summary>
		public class OnLoadingLoginFailed : ToyResultMessageBase
		{
			// 생성자
			public OnLoadingLoginFailed() { }
		}

		//---------------------------------------
		// Store
		//---------------------------------------
		public class BillingInformation
		{
			public string ProductId;
			public string StampToken;
			public string ServicePayload;
			public BillingInformation() { }
		}

		/// <summary>
		/// Shared by payment and restore results. ErrorCode is the cast of Result.errorCode, so
		/// either can be checked.
		/// </summary>
		public class ToyBillingResultMessageBase : MessageBase
		{
			public NPErrorCode ErrorCode;
			public NXPToyBillingResult Result;
			public ToyBillingResultMessageBase() { }
		}

		public class BillingResult : ToyBillingResultMessageBase
		{
			/// <summary>
			/// Null when the payment failed or the first transaction was not COMPLETE.
			/// </summary>
			public BillingInformation Information;
			public BillingResult() {}
		}

		public class BillingRestoreResult : ToyBillingResultMessageBase
		{
			/// <summary>
			/// An empty list when a restore succeeds with no completed transactions, and null when
			/// the restore fails, so listeners must check for null.
			/// </summary>
			public List<BillingInformation> Informations;
			public BillingRestoreResult() { }
		}

		//---------------------------------------
		// Push
		//---------------------------------------
		public class NotificationReceived : MessageBase
		{
			public JSONNode ReceiveNotification;
			public NotificationReceived() {}
		}

		//---------------------------------------
		// Banner
		//---------------------------------------
		public class BannerClicked : MessageBase
		{
			public string LandInfo;
			public BannerClicked() { }
		}

		public class BannerFailed : MessageBase
		{
			public NXPToyResult Result;
			public BannerFailed() { }
		}

		public class BannerDismissed : MessageBase
		{
			public BannerDismissed() { }
		}

		//---------------------------------------
		// SNS Feature
		//---------------------------------------
		public class FacebookUserInfoReceived : MessageBase
		{
			public FacebookUserInfo UserInfo;
			public FacebookUserInfoReceived() { }
		}

		public class FacebookFriendsReceived : MessageBase
		{
			public string FacebookId;
			/// <summary>
			/// Starts empty and grows across every friends page. GetSnsFriendsStart creates a new
			/// instance, so each fetch begins with no friends.
			/// </summary>
			public List<FacebookUserInfo> Friends = new List<FacebookUserInfo>();
			public FacebookFriendsReceived() { }
		}

		public class GetSnsFriendsFailed : MessageBase
		{
			public NPSnsType SnsType;
			public GetSnsFriendsFailed() { }
		}

		public class AccountLinkResult : MessageBase
		{
			public bool Result;
			public AccountLinkResult() { }
		}

		public class AccountUnlinkResult : MessageBase
		{
			public bool Result;
			public AccountUnlinkResult() { }
		}

		public class ToyProductInfoUpdated : MessageBase
		{
			public List<ProductInfo> ToyProducts;
			public ToyProductInfoUpdated() { }
		}

		public class AccountChanged : MessageBase
		{
			public AccountChanged() { }
		}

		public class OfferwallClosed : MessageBase
		{
			public NXPToyCloseResult Result;
			public OfferwallClosed() { }
		}

		public class EnterToyFinished : MessageBase
		{
			public EnterToyFinished() { }
		}

		public class AuthFinished : MessageBase
		{
			public AuthFinished() { }
		}

		// 점검 검사 요청
		public class IsMaintenanceReq : RequestBase
		{
			public IsMaintenanceReq() { }
		}

		public enum SnsStatus : int
		{
			NoConnection = 0,
			GetUserInfoFailed,
			GetFriendsInfoFailed,
			Success,
		}

		// 핸들러
		[RequestHandler]
		public void Handler(IsMaintenanceReq req)
		{
			// Enters the SDK only to learn the maintenance state. The reply carries no data, so
			// the requester reads IsMaintenance once the reply arrives.
			toy.EnterToy(r => {
				IsMaintenanceError(r.errorCode);
				req.Reply();
			});
		}

		public bool IsMaintenance { get; protected set; }

		/// <summary>
		/// Both conditions are required: logined becomes true only in a successful OnGetUserInfo,
		/// while the login type comes live from the SDK and can report not logged in on its own.
		/// </summary>
		public bool IsLogined
		{
			get
			{
				if (!logined) { return false; }
				if (CurrentLoginType == NPLoginType.NPLoginTypeNotLogined) { return false; }
				return true;
			}
		}

		public bool IsGuest
		{
			get { return logined && (CurrentLoginType == NPLoginType.NPLoginTypeGuest); }
		}
		/// <summary>
		/// Each access queries the SDK again; nothing is cached here.
		/// </summary>
		public NPLoginType CurrentLoginType { get { return toy.GetLoginType(); } }
		public AuthStep CurrentAuthStep { get { return authStep; } }

		public string Npsn { get; protected set; }
		public string NpaCode { get; protected set; }
		public string NpToken { get; protected set; }
		public string NpUserName { get; protected set; }
		/// <summary>
		/// Key/value pairs handed to ShowPlate and ShowHelpCenter. OnGetUserInfo adds "npsn" after
		/// login, and ClearUserInformation empties the collection.
		/// </summary>
		private NPCSInfo csInfo = new NPCSInfo();

		public NPCountry Country { get { return toy.GetCountry(); } }
		public string CountryCode { get { return toy.GetCountryLetterCode(); } }
		public NPLocale Locale { get { return toy.GetLocale(); } }

		public string PushSenderId { get; set; }
		public bool AllowGuest { get; set; }
		public bool AllowPushService { get; set; }
		public NPLoginType ForceLoginType { get; set; }

		/// <summary>
		/// Seconds before an SNS user-info or friends request is retried. Billing product retries
		/// use a delay of zero instead.
		/// </summary>
		private const float RETRY_DELAY = 10f;
		/// <summary>
		/// retryCount is incremented before this check. Starting from 0, calls one to five may
		/// schedule a retry and the sixth returns false.
		/// </summary>
		private const int MAX_RETRY_COUNT = 5;

		private NPA.Toy toy;

		private AuthStep authStep = AuthStep.None;

		private bool logined = false;
		private bool isConnectAccount = false;
		private bool isToyEntered = false;

		/// <summary>
		/// Paging cursor from the last friends response, sent back in the next GetFriends call.
		/// GetSnsFriendsStart resets it to 0.
		/// </summary>
		private int hasNext = 0;
		private string friendFilter;
		/// <summary>
		/// SNS types known to be linked. Entries are added in OnSnsConnected and removed only by a
		/// successful unlink or ClearUserInformation.
		/// </summary>
		private HashSet<NPSnsType> connectedSns = new HashSet<NPSnsType>();
		/// <summary>
		/// One instance reused for every user-info dispatch; only its UserInfo is replaced.
		/// </summary>
		private FacebookUserInfoReceived facebookUserInfoReceivedMsg = new FacebookUserInfoReceived();
		private FacebookFriendsReceived facebookFriendsReceivedMsg;

		/// <summary>
		/// At most one pending retry at a time. DelayedRetry refuses a new one while this chore is
		/// still running.
		/// </summary>
		[Managed]
		private Chore retryChore;
		private int retryCount = 0;

		/// <summary>
		/// The last list given to BillingRequestProducts(list), kept so the parameterless overload
		/// can re-send it on retry.
		/// </summary>
		private List<string> billingRequestList;

		//------------------------------------------------------------------------
		// NPA.Toy
		//------------------------------------------------------------------------

		public override void OnRegistered()
		{
			// Every other member calls through toy, so they all depend on this assignment.
			toy = Toy.Instance;

			// On Android the SDK's default login choices are limited to Facebook and Google.
			// ShowAccountMenu(NPSnsType) later replaces these options.
			if (UnityPlatform.IsAndroid)
			{
				var npOption = new NPOptions();
				var list = new List<NPLoginType>();
				list.Add(NPLoginType.NPLoginTypeFacebook);
				list.Add(NPLoginType.NPLoginTypeGoogle);
				npOption.DefaultLoginTypeList = list;

				toy.SetOptions(npOption);
			}

			// Registers for push only if AllowPushService is already true at this point. Login and
			// recovery paths call PushInit again.
			PushInit();
		}

		public override void OnUnregistering()
		{
			toy = null;
		}

		public void LoginOnLoading()
		{
			// Sets the stage without the authStep guard that Login uses. An entry failure
			// dispatches OnLoadingLoginFailed instead of LoginFinished, and success continues to
			// GetUserInfo with authStep still EnterToy.
			authStep = AuthStep.EnterToy;
			toy.EnterToy(r => OnEnterToyOnLoading(r));
		}

		/// <summary>
		/// Returns false when already logged in without force, or when a sign-in flow is already
		/// running. Otherwise it returns true and the outcome arrives later as LoginFinished.
		/// </summary>
		public bool Login(bool force=false)
		{
			if (IsLogined && (force == false))
			{
				Debug.Log("ToyModule.Login: IsLogined");
				return false;
			}

			if (authStep != AuthStep.None)
			{
				Debug.LogFormat("ToyModule.Login: authStep is {0}", authStep);
				return false;
			}

			Debug.LogFormat("ToyModule.Login: {0}", authStep);

			// After an earlier entry, for example after a failed login, guest sign-in is allowed
			// to skip EnterToy and go straight to a guest login.
			if (isToyEntered && AllowGuest)
			{
				authStep = AuthStep.Login;
				ToyLogin(NPLoginType.NPLoginTypeGuest);
				return true;
			}

			authStep = AuthStep.EnterToy;
			toy.EnterToy(r => OnEnterToy(r));
			return true;
		}

		public bool ShowAccountMenu()
		{
			// isConnectAccount blocks a second menu until OnConnectAccount clears it. Only a
			// logged-in guest can open the menu.
			if (isConnectAccount) { return false; }
			if (!logined || (CurrentLoginType != NPLoginType.NPLoginTypeGuest)) { return false; }

			isConnectAccount = true;
			toy.ShowAccountMenu(r => OnConnectAccount(r));
			return true;
		}

		public bool ShowAccountMenu(NPSnsType snsType)
		{
			
			if (isConnectAccount) { return false; }
			if (!logined || (CurrentLoginType != NPLoginType.NPLoginTypeGuest)) { return false; }

			// The new options hold just the requested provider: Facebook or Twitter. Any other
			// type leaves the list empty. These options replace the defaults set in OnRegistered.
			var npOptions = new NPOptions();
			var list = new List<NPLoginType>();
			if (snsType == NPSnsType.NPSnsTypeFacebook)
			{
				list.Add(NPLoginType.NPLoginTypeFacebook);
			}
			else if(snsType == NPSnsType.NPSnsTypeTwitter)
			{
				list.Add(NPLoginType.NPLoginTypeTwitter);
			}
			npOptions.DefaultLoginTypeList = list;
			toy.SetOptions(npOptions);

			isConnectAccount = true;
			toy.ShowAccountMenu(r => OnConnectAccount(r));
			return true;
		}

		public void Logout()
		{
			// logined is cleared before the SDK replies, so IsLogined is false even if logout
			// fails. The other state is cleared in OnLogout only on success.
			logined = false;
			toy.Logout(r => OnLogout(r));
		}

		public void ShowPlate()
		{
			// Passes 0 on the iPhone player and 1 on every other platform.
			int orientation = Application.platform == RuntimePlatform.IPhonePlayer ? 0 : 1;
			toy.ShowPlate(orientation, csInfo);
		}

		public void SetLocale(NPLocale npLocale)
		{
			//NOTE 안드로이드/iOS에서는 호출해도 적용되지 않기에, 별도로 toy_config파일로 제어하도록 합니다.
			if (UnityPlatform.IsPlayer && !UnityPlatform.IsStandalone)
			{
				toy.SetLocale(npLocale);
			}
		}

		public bool IsMaintenanceError(int errorCode)
		{
			// Has a side effect: every check overwrites IsMaintenance, so the last code checked
			// decides the property.
			IsMaintenance = errorCode == MAINTENANCE_ERROR_CODE;
			return IsMaintenance;
		}

		public bool IsNetworkError(NPErrorCode errorCode)
		{
			// True for five transport-level codes: interrupted network, gateway timeout, no
			// connection, socket error and SSL no connection.
			return errorCode == NPErrorCode.NPErrorCodeInterruptNetwork
				|| errorCode == NPErrorCode.NPErrorCodeGatewayTimeout
				|| errorCode == NPErrorCode.NPErrorCodeNoConnection
				|| errorCode == NPErrorCode.NPErrorCodeSocketError
				|| errorCode == NPErrorCode.NPErrorCodeSSLNoConnection;
		}

		//---------------------------------------
		// 배너 광고
		//---------------------------------------
		public void ShowBanner(int groupCode)
		{
			// Each banner outcome is turned into a dispatched message: BannerClicked, BannerFailed
			// or BannerDismissed.
			toy.ShowBanner(groupCode, str => OnBannerClick(str), r => OnBannerFailed(r), () => OnBannerDismiss());
		}

		//---------------------------------------
		// 문의 하기
		//---------------------------------------
		public void AddCsInfo(string key, string value)
		{
			csInfo.AddOrUpdate(key, value);
		}
			
		//---------------------------------------
		// 로컬 푸시
		//---------------------------------------
		public void ReserveLocalPush(NPNotificationData notiData)
		{
			toy.DispatchLocalPush(notiData);
		}

		public void ReserveLocalPush(List<NPNotificationData> notiList)
		{
			toy.DispatchLocalPush(notiList);
		}

		public void ReserveLocalPush(int notificationID, string message, string meta = null, int badgeNumber = 0)
		{
			// A null or empty message schedules nothing.
			if (message.IsNullOrEmpty()) { return; }
			// An all-zero time paired with the NOW push type delivers the push immediately.
			var notiTime = new NPNotificationTime(0, 0, 0, 0, 0, 0);
			var notiData = BuildLocalPushData(notificationID, message, meta ?? string.Empty, notiTime, NPAccount.LOCAL_PUSH_TYPE_NOW, badgeNumber);
			ReserveLocalPush(notiData);
		}

		public void ReserveLocalPush(int notificationID, string message, TimeSpan span, string meta = null, int badgeNumber = 0)
		{
			if (message.IsNullOrEmpty()) { return; }
			// Days, hours, minutes and seconds fill the last four slots and years and months stay
			// 0. For example, a span of 1 day 2 h 30 min gives (0, 0, 1, 2, 30, 0) with the AFTER
			// type. Milliseconds are dropped.
			var notiTime = new NPNotificationTime(0, 0, span.Days, span.Hours, span.Minutes, span.Seconds);
			var notiData = BuildLocalPushData(notificationID, message, meta ?? string.Empty, notiTime, NPAccount.LOCAL_PUSH_TYPE_AFTER, badgeNumber);
			ReserveLocalPush(notiData);
		}

		public void ReserveLocalPush(int notificationID, string message, DateTime date, string meta = null, int badgeNumber = 0)
		{
			if (message.IsNullOrEmpty()) { return; }
			// Takes the DateTime components as they stand, with no time-zone conversion, and uses
			// the ON push type.
			var notiTime = new NPNotificationTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
			var notiData = BuildLocalPushData(notificationID, message, meta ?? string.Empty, notiTime, NPAccount.LOCAL_PUSH_TYPE_ON, badgeNumber);
			ReserveLocalPush(notiData);
		}

		public NPNotificationData BuildLocalPushData(int notificationID, string message, string meta, NPNotificationTime notiTime, int pushType, int badgeNumber = 0)
		{
			// Title and group id are always empty strings. A null meta is turned into string.Empty
			// by the overloads above.
			return new NPNotificationData.Builder(notificationID)
				.setTitle(string.Empty)
				.setMessage(message)
				.setPushType(pushType)
				.setTime(notiTime)
				.setMeta(meta)
				.setBadgeNumber(badgeNumber)
				.setGroupId(string.Empty)
				.build();
		}

		public void CancelLocalPush(int id)
		{
			toy.cancelLocalPush(id);
		}

		public void CancelLocalPush(int[] ids)
		{
			toy.cancelLocalPush(ids);
		}

		public void CancelAllLocalPush()
		{
			toy.cancelAllLocalPush();
		}

		//---------------------------------------
		// SNS
		//---------------------------------------
		public void CheckSnsConnected()
		{
			// Guests are skipped, so connectedSns stays as it is for them.
			if (CurrentLoginType == NPLoginType.NPLoginTypeGuest)
			{
				return;
			}

			toy.GetSnsConnectionStatus(result => OnGetSnsConnection(result));
		}

		public void GetSnsUserInfo(NPSnsType snsType)
		{
			// The result always goes to the Facebook handler, which uses it to start the Facebook
			// friends fetch.
			toy.GetSnsUserInfo(snsType, r => OnGetSnsUserInfoFaceBook(r));
		}

		public void GetSnsFriendsStart(NPSnsType snsType, string userId, string filter)
		{
			// Resets the retry budget, cursor and filter, and creates a fresh message, so friends
			// gathered by an earlier fetch are dropped.
			ResetRetryCount();
			hasNext = 0;
			friendFilter = filter;
			facebookFriendsReceivedMsg = new FacebookFriendsReceived()
			{
				FacebookId = userId
			};
			toy.GetFriends(snsType, hasNext, friendFilter, r => OnGetFriendListFaceBook(r));
		}

		public void GetSnsFriendsContinue(NPSnsType snsType)
		{
			// Uses the hasNext and friendFilter stored by GetSnsFriendsStart or by the previous
			// page.
			toy.GetFriends(snsType, hasNext, friendFilter, r => OnGetFriendListFaceBook(r));
		}

		public bool IsSnsConnected(NPSnsType snsType)
		{
			return connectedSns.Contains(snsType);
		}

		/// <summary>
		/// sns 연동 요청
		/// </summary>
		/// <param name="snsType">연동할 sns 타입</param>
		/// <returns></returns>
		public bool ConnectToSns(NPSnsType snsType)
		{
			// The flow splits three ways: guests get the sign-up menu limited to this provider,
			// already-linked types return false, and the rest call the SDK link with
			// OnSnsConnected as the callback.
			if (!IsLogined)
			{
				return false;
			}

			// 비회원이라면 회원가입 화면으로 넘어감
			if (CurrentLoginType == NPLoginType.NPLoginTypeGuest)
			{
				return ShowAccountMenu(snsType);
			}

			// 이미 연동되어 있다면 실패
			if (IsSnsConnected(snsType))
			{
				return false;
			}

			// OnSnsConnected records the link, fetches user info and dispatches AccountLinkResult.
			toy.SnsConnect(snsType, r => OnSnsConnected(snsType, r.errorCode));
			return true;
		}

		/// <summary>
		/// sns 연동 해제 요청
		/// </summary>
		/// <param name="snsType">연동 해제할 sns 타입</param>
		/// <returns></returns>
		public bool DisconnectFromSns(NPSnsType snsType)
		{
			if (!IsLogined)
			{
				return false;
			}

			else if (!IsSnsConnected(snsType))
			{
				return false;
			}

			else if(snsType == NPSnsType.NPSnsTypeFacebook && CurrentLoginType == NPLoginType.NPLoginTypeFacebook)
			{
				Logout();
				return true;
			}
			else if(snsType == NPSnsType.NPSnsTypeTwitter && CurrentLoginType == NPLoginType.NPLoginTypeTwitter)
			{
				Logout();
				return true;
			}

			return SnsDisconnect(snsType);
		}

		/// <summary>
		/// Public, and skips the login and login-type checks made by DisconnectFromSns. It only
		/// requires the type to be in connectedSns.
		/// </summary>
		public bool SnsDisconnect(NPSnsType snsType)
		{
			if (!IsSnsConnected(snsType))
			{
				return false;
			}

			toy.SnsDisconnect(snsType, r => OnSnsDisconnected(snsType, r.errorCode));
			return true;
		}
		
		public void UnregisterService()
		{
			// The result goes to OnLogout, so a successful unregister clears local state and
			// dispatches LogoutFinished the same way a logout does.
			toy.UnregisterService(r => OnLogout(r));
		}

		//---------------------------------------
		// 구매 기능
		//---------------------------------------
		public void BillingRequestProducts(List<string> products)
		{
			// Starts a fresh retry budget for this request and stores the list for the retry path.
			ResetRetryCount();
			billingRequestList = products;
			toy.BillingRequestProducts(products, r => OnBillingRequestProducts(r));
		}

		public void BillingRequestProducts()
		{
			// Does nothing before a list has been given to the other overload.
			if (billingRequestList == null) { return; }
			toy.BillingRequestProducts(billingRequestList, r => OnBillingRequestProducts(r));
		}

		public void BillingPayment(string userId, string itemId)
		{
			// Meta carries the caller's userId and the current Npsn. Npsn is null before the first
			// login and empty after a logout. ServicePayload is sent empty.
			var paymentInfo = new NPA.NXPPaymentInfo(itemId);
			paymentInfo.Meta = new Dictionary<string, string>();
			paymentInfo.Meta.Add("userId", userId);
			paymentInfo.Meta.Add("npsn", Npsn);
			paymentInfo.ServicePayload = new Dictionary<string, string>();
			toy.BillingPayment(paymentInfo, r => OnBillingPayment(r));
		}

		public void BillingRestore()
		{
			toy.BillingRestore(r => OnBillingRestore(r));
		}

		public void ShowHelpCenter()
		{
			toy.ShowHelpCenter(csInfo);
		}

		public void GetPushPolicy()
		{
			toy.GetPushPolicy(r => OnGetPushPolicy(r));
		}

		public void SendFunnel(string name)
		{
			// Always logged. The SDK call is skipped in the editor and on standalone builds.
			Debug.Log("FUNNEL: " + name);

			// Standalone의 경우 Funnel 미지원이므로 호출하지 않음
			if (UnityPlatform.IsPlayer && !UnityPlatform.IsStandalone)
			{
				toy.SendFunnel(name);
			}
		}

		public bool IsAvailableOfferwall()
		{
			// Outside a player build this is always false, and the SDK is not asked.
			if (UnityPlatform.IsPlayer)
			{
				return toy.IsAvailableOfferwall();
			}
			else
			{
				return false;
			}
		}

		public void ShowOfferwall()
		{
			toy.ShowOfferwall(r => {
				// Only close results whose screenName is "offerwall" are dispatched; all other
				// screens are ignored.
				if (r.screenName.Equals("offerwall"))
				{
					OnOfferwallClosed(r);
				}
			});
		}

		public void ResetBadgeCount()
		{

			//NOTE Android / Standalone 의 경우에는 자동으로 BagdeCount를 0으로 수정됨.
			if (UnityPlatform.IsPlayer && !UnityPlatform.IsStandalone)
			{
				// Only runs on non-standalone player builds, per the note above.
				toy.ResetBadgeCount(0);	
			}
		}
		//------------------------------------------------------------------------
		// Private Method
		//------------------------------------------------------------------------
		#region Private Method

		private void LoginFailed(int errorCode)
		{
			// Records maintenance, copies the current stage into the message, then resets authStep
			// to None so Login can be called again before listeners react.
			IsMaintenanceError(errorCode);

			var msg = new LoginFinished()
			{
				ErrorCode = (NPErrorCode)errorCode,
				Step = authStep,
			};
			authStep = AuthStep.None;

			msg.DispatchResult(false);
		}

		/// <summary>
		/// The counter rises even when no retry is scheduled. It is shared by the SNS and billing
		/// retries and reset only by GetSnsFriendsStart, OnSnsConnected and
		/// BillingRequestProducts(list).
		/// </summary>
		private bool DelayedRetry(float delay, System.Action action)
		{
			retryCount++;
			if(MAX_RETRY_COUNT < retryCount) { return false; }

			if (retryChore == null || retryChore.IsDone)
			{
				// Frees the finished chore before replacing it, so the managed field holds only
				// the live one.
				Smart.Cleanup(ref retryChore);
				retryChore = Chore.Execute<float, System.Action>(DelayedRetryChore, delay, action);
				return true;
			}

			return false;
		}

		private void ResetRetryCount()
		{
			retryCount = 0;
		}

		private IEnumerator DelayedRetryChore(float delay, System.Action action)
		{
			// Waits the delay first, then runs the action. With a delay of 0 the action still runs
			// after a yield.
			yield return WaitFor.Seconds(delay);
			action();
		}

		/// <summary>
		/// Resets identity, CS info and the SNS link set. logined and isToyEntered are cleared by
		/// the callers.
		/// </summary>
		private void ClearUserInformation()
		{
			Npsn = string.Empty;
			NpToken = string.Empty;
			NpUserName = string.Empty;

			csInfo.Clear();
			connectedSns.Clear();
		}

		private void OnEnterToyOnLoading(NXPToyResult res)
		{
			// Success marks the SDK as entered and goes straight to user info. Because authStep
			// stays EnterToy, OnGetUserInfo can still fall back to a login.
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				isToyEntered = true;
				new AuthFinished().Dispatch();
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			else
			{
				authStep = AuthStep.None;
				new OnLoadingLoginFailed().Dispatch();
			}
		}

		private void OnEnterToy(NXPToyResult res)
		{
			// A maintenance code shows banner group 7 and ends this flow here.
			if (IsMaintenanceError(res.errorCode))
			{
				ShowBanner(7);
				return;
			}

			// 시작 성공
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				// Entry succeeded with a stored session, so user info is fetched without a
				// separate login.
				isToyEntered = true;
				new AuthFinished().Dispatch();
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			// 유저 정보가 없음
			else if (toy.IsAuthCrashError(res.errorCode))
			{
				isToyEntered = true;
				new EnterToyFinished().Dispatch();

				// 기존 유저 데이터로 로그인 강제
				if (ForceLoginType != NPLoginType.NPLoginTypeNone)
				{
                    ToyLogin(ForceLoginType);
					authStep = AuthStep.Guest;
				}
				else
				{
					// Android opens the SDK's default login with stage Login. iOS signs in as a
					// guest with stage Guest.
					if (UnityPlatform.IsAndroid)
					{
						ToyLogin();
						authStep = AuthStep.Login;
					}
					else if (UnityPlatform.IsIOS)
					{
						ToyLogin(NPLoginType.NPLoginTypeGuest);
						authStep = AuthStep.Guest;
					}
				}
			}
			// 알 수 없는 실패
			else
			{
				LoginFailed((int)res.errorCode);
			}
		}

		private void ToyLogin()
		{
			toy.Login(r => OnLogin(r));
		}

		private void ToyLogin(NPLoginType type)
		{
			toy.Login(type, r => OnLogin(r));
		}

		private void PushInit()
		{
			if (AllowPushService)
			{
				// Needs AllowPushService and PushSenderId to be set before it is called. Each call
				// registers OnRecvNotification again.
				toy.PushInit(json => OnRecvNotification(json), PushSenderId);
			}
		}
		
		private void OnLogin(NXPToyLoginResult res)
		{
			// 로그인 성공, 또는 계정 전환
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone || res.errorCode == (int)NPErrorCode.NPErrorCodeTimeMessage)
			{
				PushInit();
				new AuthFinished().Dispatch();
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			// NPSN 복구 조건
			else if (res.errorCode == (int)NPErrorCode.NPErrorCodeNotFoundSecurityUser)
			{
				// 1301, NPSN 복구
				RecoverUser();
			}
			// 정보 삭제 등의 이유로 로그인 실패
			else if (toy.IsAuthCrashError(res.errorCode) || res.errorCode == (int)NPErrorCode.NPErrorCodeSessionExpired)
			{
				// 기존 유저 데이터로 로그인 강제
				if (ForceLoginType != NPLoginType.NPLoginTypeNone)
				{
                    ToyLogin(ForceLoginType);
                    authStep = AuthStep.Guest;
				}
				else
				{
					if (UnityPlatform.IsAndroid)
					{
						ToyLogin();
						authStep = AuthStep.Login;
					}
					else if (UnityPlatform.IsIOS)
					{
						ToyLogin(NPLoginType.NPLoginTypeGuest);
						authStep = AuthStep.Guest;
					}
				}
			}
			// 알 수 없는 실패
			else
			{
				LoginFailed((int)res.errorCode);
			}
		}

		private void OnGetUserInfo(NXPToyUserInfoResult res)
		{
			// Maintenance ends the login right away, even though the user-info call returned.
			if (IsMaintenanceError(res.errorCode))
			{
				LoginFailed((int)res.errorCode);
				return;
			}

			// 유저 정보 획득 성공
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
                // Identity fields are set before LoginFinished is dispatched, so listeners can
                // read Npsn, NpToken and NpUserName. The numeric npsn is kept as a string.
                logined = true;
                Npsn = res.result.npsn.ToString();
                NpaCode = res.result.npaCode;
                NpToken = res.result.npToken;
                NpUserName = res.result.npsnUserInfo.name;
                AddCsInfo("npsn", Npsn);

                // Sent with the stage that led to success, then authStep returns to None.
                new LoginFinished() { ErrorCode = (NPErrorCode)res.errorCode, Step = authStep }.DispatchResult(true);
                authStep = AuthStep.None;

                PushInit();
                // After login, linked SNS accounts are looked up, which may go on to fetch
                // Facebook info and friends.
                CheckSnsConnected();
			}
			// 유저 정보가 없음
			else if (toy.IsAuthCrashError(res.errorCode))
			{
				// The fallback depends on the stage. EnterToy starts a login, Login retries once
				// as a guest when AllowGuest is set, and Guest or None fails. For example, Login
				// then crash moves to Guest, and a second crash calls LoginFailed.
				if (authStep == AuthStep.EnterToy)
				{
					// 기존 유저 데이터로 로그인 강제
					if (ForceLoginType != NPLoginType.NPLoginTypeNone)
					{
                        ToyLogin(ForceLoginType);
                        authStep = AuthStep.Guest;
					}
					else
					{
						if (UnityPlatform.IsAndroid)
						{
							ToyLogin();
							authStep = AuthStep.Login;
						}
						else if (UnityPlatform.IsIOS)
						{
							ToyLogin(NPLoginType.NPLoginTypeGuest);
							authStep = AuthStep.Guest;
						}
					}
				}
				else if (authStep == AuthStep.Login)
				{
					authStep = AuthStep.Guest;

					// 투명 로그인 지원
					if (AllowGuest)
					{
						ToyLogin(NPLoginType.NPLoginTypeGuest);
					}
					else
					{
						LoginFailed((int)res.errorCode);
					}
				}
				else
				{
					LoginFailed((int)res.errorCode);
				}
			}
			// 알 수 없는 실패
			else
			{
				LoginFailed((int)res.errorCode);
			}
		}

		private void OnLogout(NXPToyResult result)
		{
			// A crash-type result also counts as logged out, so local state is cleared.
			// LogoutFinished reports ok as its success flag.
			var res = (NXPResult)result;
			bool tr = toy.IsAuthCrashError(res.errorCode);
			bool ok = res.errorCode == (int)NPErrorCode.NPErrorCodeNone || tr;
			if (ok)
			{
				logined = false;
				isToyEntered = false;
				ClearUserInformation();
			}

			new LogoutFinished() { ErrorCode = (NPErrorCode)res.errorCode, Result = result }.DispatchResult(ok);
		}

		private void RecoverUser()
		{
			toy.RecoverUser(r => OnRecoverUser(r));
		}

		private void OnRecoverUser(NXPResult res)
		{
			// NPSN 복구 성공
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				// Recovery success re-registers push and fetches user info. authStep stays as it
				// was, and OnGetUserInfo uses it for any fallback.
				PushInit();
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			// 알 수 없는 실패
			else
			{
				LoginFailed((int)res.errorCode);
			}
		}

		private void OnConnectAccount(NXPToyLoginResult res)
		{
			// Cleared first so the account menu can open again whatever the outcome.
			isConnectAccount = false;
			// 계정 연동 시도 실패
			if (res.errorCode != (int)NPErrorCode.NPErrorCodeNone)
			{
				new AccountLinkResult() { Result = false }.Dispatch();
				return;
			}

			// 계정 전환
			if (res.result.loginResultType == (int)NXPLoginResultType.NXPLoginResultTypeChange)
			{
				logined = false;
				isToyEntered = false;
				ClearUserInformation();
				new AccountChanged().Dispatch();
				
				PushInit();
				toy.GetUserInfo(r => OnGetUserInfo(r));
			}
			// 계정 연동 성공
			else
			{
				// A plain link keeps the session and refreshes linked SNS state.
				new AccountLinkResult() { Result = true }.Dispatch();

				CheckSnsConnected();
			}
		}

		private void OnGetSnsConnection(NXPToyAuthConnectionStatusListResult res)
		{
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				// Entries are matched by the exact names "facebook" and "twitter" with isConnect
				// equal to 1. Each match goes through OnSnsConnected with the success code, so
				// each one dispatches AccountLinkResult true.
				var list = res.result.list;
				for (int i = 0; i < list.Count; ++i)
				{
					var item = list[i];
					if (item.name.Equals("facebook"))
					{
						if (item.isConnect == 1)
						{
							OnSnsConnected(NPSnsType.NPSnsTypeFacebook, res.errorCode);
						}
					}
					else if (item.name.Equals("twitter"))
					{
						if (item.isConnect == 1)
						{
							OnSnsConnected(NPSnsType.NPSnsTypeTwitter, res.errorCode);
						}
					}
				}
			}
		}

		private void OnSnsConnected(NPSnsType snsType, int errorCode)
		{
			// On success the link is recorded, the retry budget is reset, and user info is
			// fetched. The link result is dispatched either way.
			if (errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				ResetRetryCount();
				connectedSns.Add(snsType);
				GetSnsUserInfo(snsType);
			}
			new AccountLinkResult() { Result = errorCode == (int)NPErrorCode.NPErrorCodeNone }.Dispatch();
		}

		private void OnSnsDisconnected(NPSnsType snsType, int errorCode)
		{
			if (errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				// A failed unlink leaves the type in connectedSns.
				connectedSns.Remove(snsType);
			}
			new AccountUnlinkResult() { Result = errorCode == (int)NPErrorCode.NPErrorCodeNone }.Dispatch();
		}

		private void OnGetSnsUserInfoFaceBook(NXPToyUserInfoResult res)
		{
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				// The user's SubId becomes FacebookId for the friends fetch. That fetch starts
				// before the user-info message is dispatched.
				var userInfo = new FacebookUserInfo(res.result.npsnUserInfo);
				GetSnsFriendsStart(NPSnsType.NPSnsTypeFacebook, userInfo.SubId, NPAccount.FRIEND_FILTER_TYPE_FRIENDS);
				facebookUserInfoReceivedMsg.UserInfo = userInfo;
				facebookUserInfoReceivedMsg.Dispatch();
			}
			else
			{
				// Failures retry every 10 seconds while the shared budget allows. Once it runs
				// out, the failure is dropped with no message.
				DelayedRetry(RETRY_DELAY, () =>
				{
					GetSnsUserInfo(NPSnsType.NPSnsTypeFacebook);
				});
			}
		}

		private void OnGetFriendListFaceBook(NXPToyFriendsResult res)
		{
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				// Each page's friends are checked against those already gathered by Npsn, and the
				// player is left out by comparing the friend's npsn as a string with Npsn. For
				// example, npsn 123 is skipped when Npsn is "123".
				hasNext = res.result.hasNext;

				var friends = res.result.friends;
				Debug.LogFormat("ToyModule.OnGetFriendListFaceBook: count={0} hasNext={1}", friends.Count, hasNext);
				for (int i = 0; i < friends.Count; ++i)
				{
					bool find = false;
					var info = new FacebookUserInfo(friends[i]);
					foreach (var obj in facebookFriendsReceivedMsg.Friends)
					{
						if (obj.Npsn == info.Npsn)
						{
							find = true;
							break;
						}
					}

					if (!find && info.Npsn.ToString() != Npsn)
					{
						facebookFriendsReceivedMsg.Friends.Add(info);
					}
				}

				// Pages are fetched one after another until hasNext is no longer ENABLED, then one
				// message carries the whole list.
				if (hasNext == (int)NPAccount.HAS_NEXT.ENABLED)
				{
					GetSnsFriendsContinue(NPSnsType.NPSnsTypeFacebook);
				}
				else
				{
					facebookFriendsReceivedMsg.Dispatch();
				}
			}
			else
			{
				// A retry resumes from the stored cursor, so pages already gathered are kept.
				DelayedRetry(RETRY_DELAY, () =>
				{
					GetSnsFriendsContinue(NPSnsType.NPSnsTypeFacebook);
				});
			}
		}
		
		private void OnBillingRequestProducts(NXPToyRequestProductsResult result)
		{
			if (result.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				var products = result.result.products;
				var productList = new List<ProductInfo>();
				for (int i = 0; i < products.Count; ++i)
				{
					var product = products[i];
					// Products whose valid flag is not ENABLED are left out of
					// ToyProductInfoUpdated.
					if (product.valid == (int)NPAccount.VALID_TYPE.ENABLED)
					{
						productList.Add(new ProductInfo(product));
					}
				}
				new ToyProductInfoUpdated() { ToyProducts = productList }.Dispatch();
			}
			// 아이템 정보 조회 실패
			else
			{
				// Retries right away with the stored list while the shared budget lasts. Nothing
				// is dispatched on failure.
				DelayedRetry(0f, () =>
				{
					BillingRequestProducts();
				});
			}
		}

		private void OnBillingPayment(NXPToyBillingResult res)
		{
			// 성공적으로 결제가 확인됨
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				// Only the first transaction is read. A non-COMPLETE state still dispatches
				// success-coded BillingResult with null Information.
				var transaction = res.result.billingTransactions[0];
				if (transaction.state == NXPToyBillingTransaction.State.COMPLETE)
				{
					new BillingResult()
					{
						Result = res,
						ErrorCode = (NPErrorCode)res.errorCode,
						Information = new BillingInformation()
						{
							ProductId = transaction.productId,
							StampToken = transaction.stampToken,
							ServicePayload = transaction.servicePayload
						}
					}.Dispatch();
				}
				else
				{
					new BillingResult()
					{
						Result = res,
						ErrorCode = (NPErrorCode)res.errorCode
					}.Dispatch();
				}

			}
			// 결제 실패, 처리 중
			else
			{
				new BillingResult()
				{
					Result = res,
					ErrorCode = (NPErrorCode)res.errorCode
				}.Dispatch();
			}
		}

		private void OnBillingRestore(NXPToyBillingResult res)
		{
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				var transactions = res.result.billingTransactions;
				var informationList = new List<BillingInformation>();
				var result = new BillingRestoreResult()
				{
					Result = res,
					ErrorCode = (NPErrorCode)res.errorCode,
					Informations = informationList
				};
				// An empty restore is dispatched with an empty list.
				if (transactions.Count == 0)
				{
					result.Dispatch();
					return;
				}

				for (int i = 0; i < transactions.Count; ++i)
				{
					var transaction = transactions[i];
					// Only COMPLETE transactions are returned; all others are skipped.
					if (transaction.state == NXPToyBillingTransaction.State.COMPLETE)
					{
						informationList.Add(new BillingInformation()
						{
							ProductId = transaction.productId,
							StampToken = transaction.stampToken,
							ServicePayload = transaction.servicePayload
						});
					}
				}
				result.Dispatch();
			}
			// 복원 실패
			else
			{
				// Informations stays null on failure.
				new BillingRestoreResult()
				{
					Result = res,
					ErrorCode = (NPErrorCode)res.errorCode
				}.Dispatch();
			}
		}

		private void OnOfferwallClosed(NXPToyCloseResult res)
		{
			new OfferwallClosed { Result = res }.Dispatch();
		}

		private void OnGetPushPolicy(NXPToyGetPushPolicyResult res)
		{
			if (res.errorCode == (int)NPErrorCode.NPErrorCodeNone)
			{
				NXPPushPolicies policiesInfo = res.result.policies;

				if (policiesInfo != null)
				{
					// 광고/게임별 광고/야간 광고 수신여부 세팅 
					bool adPolicyEnalbe = policiesInfo.GetAdPolicy().Enable;
					bool nightPolicyEnable = policiesInfo.GetNightPolicy().Enable;
					var gamePolicyList = policiesInfo.GetGamePolicyList();
					for (int i = 0; i < gamePolicyList.Count; ++i)
					{
						NXPPushPolicy policy = gamePolicyList[i];
						string gameKey = policy.Key;
						string gameName = policy.Name;
						bool gameEnable = policy.Enable;
					}
				}
			}
		}

		// [PUSH] Foreground Notificaion
		public void OnRecvNotification(JSONNode recvNotification)
		{
			// Receives push payloads through the callback registered in PushInit and passes the
			// JSON on unchanged.
			new NotificationReceived()
			{
				ReceiveNotification = recvNotification
			}.Dispatch();
		}

		// [BANNER] Clicked
		public void OnBannerClick(string landInfo)
		{
			// landInfo comes from the SDK banner click and is passed on as is.
			new BannerClicked()
			{
				LandInfo = landInfo
			}.Dispatch();
		}

		// [BANNER] Failed
		public void OnBannerFailed(NXPToyResult result)
		{
			new BannerFailed()
			{
				Result = result
			}.Dispatch();
		}

		// [BANNER] Dismiss
		public void OnBannerDismiss()
		{
			// Has no fields; the message type alone signals that the banner closed.
			new BannerDismissed()
			{
			}.Dispatch();
		}
		#endregion
	}
}
