// Stand-in for the publisher SDK's NPA.Toy: a local guest account kept under the persistent data path; billing answers unpaid, with the store's prices from its catalog; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SimpleJSON;
using UnityEngine;

namespace NPA
{
    public class Toy
    {
        public static Toy Instance { get; } = new Toy();

        /// <summary>
        /// Test hook: when a test sets it, BillingPayment answers with its result. Otherwise every
        /// payment is refused as cancelled by the user.
        /// </summary>
        public static Func<NXPPaymentInfo, NXPToyBillingResult> TestPayment;

        private NPLoginType loginType = NPLoginType.NPLoginTypeNotLogined;
        private long npsn;
        private string npToken;
        private NPLocale locale = NPLocale.Unknown;
        private NPOptions options;
        private Action<JSONNode> onNotification;
        private readonly List<NPNotificationData> localPushes = new List<NPNotificationData>();

        public List<NPNotificationData> LocalPushes => localPushes;

        private static string AccountPath => Path.Combine(Application.persistentDataPath, "PublisherSDK", "guest.txt");

        /// <summary>
        /// Starts the SDK and signs in the device's guest account, made on first use.
        /// </summary>
        public void EnterToy(Action<NXPToyResult> callback)
        {
            SignInGuest();
            Answer(callback, new NXPToyResult());
        }

        public void Login(Action<NXPToyLoginResult> callback)
        {
            Login(NPLoginType.NPLoginTypeGuest, callback);
        }

        /// <summary>
        /// Only the guest account exists here; a social login finds no connection.
        /// </summary>
        public void Login(NPLoginType type, Action<NXPToyLoginResult> callback)
        {
            var result = new NXPToyLoginResult();
            if (type == NPLoginType.NPLoginTypeGuest || type == NPLoginType.NPLoginTypeNone)
                SignInGuest();
            else
                result.errorCode = (int)NPErrorCode.NPErrorCodeNoConnection;
            Answer(callback, result);
        }

        public void Logout(Action<NXPToyResult> callback)
        {
            loginType = NPLoginType.NPLoginTypeNotLogined;
            npToken = null;
            Answer(callback, new NXPToyResult());
        }

        /// <summary>
        /// Deletes the guest account; the next sign-in makes a new one.
        /// </summary>
        public void UnregisterService(Action<NXPToyResult> callback)
        {
            if (File.Exists(AccountPath))
                File.Delete(AccountPath);
            npsn = 0;
            loginType = NPLoginType.NPLoginTypeNotLogined;
            npToken = null;
            Answer(callback, new NXPToyResult());
        }

        public void RecoverUser(Action<NXPResult> callback)
        {
            SignInGuest();
            Answer(callback, new NXPResult());
        }

        public void GetUserInfo(Action<NXPToyUserInfoResult> callback)
        {
            var result = new NXPToyUserInfoResult();
            if (loginType == NPLoginType.NPLoginTypeNotLogined)
            {
                result.errorCode = (int)NPErrorCode.NPErrorCodeSessionExpired;
            }
            else
            {
                result.result.npsn = npsn;
                result.result.npaCode = "guest-" + npsn;
                result.result.npToken = npToken;
                result.result.npsnUserInfo = new NXPToyUserInfo { npsn = npsn, name = "Guest" + npsn % 100000, memType = 0 };
            }
            Answer(callback, result);
        }

        public NPLoginType GetLoginType()
        {
            return loginType;
        }

        /// <summary>
        /// No error of this stand-in means a lost account.
        /// </summary>
        public bool IsAuthCrashError(int errorCode)
        {
            return false;
        }

        public void ShowAccountMenu(Action<NXPToyLoginResult> callback)
        {
            Answer(callback, new NXPToyLoginResult { errorCode = (int)NPErrorCode.NPErrorCodeUserCancelled });
        }

        public void SetOptions(NPOptions npOptions)
        {
            options = npOptions;
        }

        public void SetLocale(NPLocale npLocale)
        {
            locale = npLocale;
        }

        public NPLocale GetLocale()
        {
            return locale;
        }

        public NPCountry GetCountry()
        {
            return NPCountry.Unknown;
        }

        public string GetCountryLetterCode()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        public void GetSnsConnectionStatus(Action<NXPToyAuthConnectionStatusListResult> callback)
        {
            Answer(callback, new NXPToyAuthConnectionStatusListResult());
        }

        public void SnsConnect(NPSnsType snsType, Action<NXPToyResult> callback)
        {
            Answer(callback, new NXPToyResult { errorCode = (int)NPErrorCode.NPErrorCodeNoConnection });
        }

        public void SnsDisconnect(NPSnsType snsType, Action<NXPToyResult> callback)
        {
            Answer(callback, new NXPToyResult { errorCode = (int)NPErrorCode.NPErrorCodeNoConnection });
        }

        public void GetSnsUserInfo(NPSnsType snsType, Action<NXPToyUserInfoResult> callback)
        {
            Answer(callback, new NXPToyUserInfoResult { errorCode = (int)NPErrorCode.NPErrorCodeNoConnection });
        }

        public void GetFriends(NPSnsType snsType, int hasNext, string filter, Action<NXPToyFriendsResult> callback)
        {
            Answer(callback, new NXPToyFriendsResult { errorCode = (int)NPErrorCode.NPErrorCodeNoConnection });
        }

        /// <summary>
        /// The store's catalog (ToyProducts.json beside the program): each product with its price in US dollars.
        /// </summary>
        private class CatalogProduct
        {
            public string productId;
            public decimal price;
            public string title;
        }

        private static Dictionary<string, CatalogProduct> catalog;

        /// <summary>
        /// Answers each asked product from the store's catalog; one the catalog does not list is not valid.
        /// </summary>
        public void BillingRequestProducts(List<string> productIds, Action<NXPToyRequestProductsResult> callback)
        {
            if (catalog == null)
            {
                catalog = new Dictionary<string, CatalogProduct>();
                foreach (var product in Newtonsoft.Json.JsonConvert.DeserializeObject<List<CatalogProduct>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ToyProducts.json"))))
                    catalog[product.productId] = product;
            }
            var result = new NXPToyRequestProductsResult();
            foreach (var id in productIds)
            {
                CatalogProduct product;
                if (!catalog.TryGetValue(id, out product))
                {
                    result.result.products.Add(new NXPToyBillingProduct { productId = id, valid = (int)NPAccount.VALID_TYPE.DISABLED });
                    continue;
                }
                result.result.products.Add(new NXPToyBillingProduct
                {
                    productId = id,
                    valid = (int)NPAccount.VALID_TYPE.ENABLED,
                    priceAmountMicros = (long)(product.price * 1000000),
                    priceCurrencyCode = "USD",
                    localizedPrice = "$" + product.price.ToString("0.00", CultureInfo.InvariantCulture),
                    localizedTitle = product.title,
                    localizedDescription = product.title,
                });
            }
            Answer(callback, result);
        }

        public void BillingPayment(NXPPaymentInfo paymentInfo, Action<NXPToyBillingResult> callback)
        {
            var result = TestPayment != null
                ? TestPayment(paymentInfo)
                : new NXPToyBillingResult { errorCode = (int)NPErrorCode.NPErrorCodeUserCancelled };
            Answer(callback, result);
        }

        public void BillingRestore(Action<NXPToyBillingResult> callback)
        {
            Answer(callback, new NXPToyBillingResult());
        }

        /// <summary>
        /// Registers for remote pushes; none arrive on this device.
        /// </summary>
        public void PushInit(Action<JSONNode> onReceive, string senderId)
        {
            onNotification = onReceive;
        }

        public void GetPushPolicy(Action<NXPToyGetPushPolicyResult> callback)
        {
            Answer(callback, new NXPToyGetPushPolicyResult());
        }

        /// <summary>
        /// Keeps the push until it is cancelled; nothing is shown on this device.
        /// </summary>
        public void DispatchLocalPush(NPNotificationData data)
        {
            cancelLocalPush(data.Id);
            localPushes.Add(data);
            Debug.Log("Toy: local push " + data.Id + " reserved: " + data.Message);
        }

        public void DispatchLocalPush(List<NPNotificationData> list)
        {
            foreach (var data in list)
                DispatchLocalPush(data);
        }

        public void cancelLocalPush(int id)
        {
            localPushes.RemoveAll(p => p.Id == id);
        }

        public void cancelLocalPush(int[] ids)
        {
            foreach (var id in ids)
                cancelLocalPush(id);
        }

        public void cancelAllLocalPush()
        {
            localPushes.Clear();
        }

        /// <summary>
        /// This device shows no badge.
        /// </summary>
        public void ResetBadgeCount(int count)
        {
        }

        public void SendFunnel(string name)
        {
        }

        /// <summary>
        /// The device has an offerwall.
        /// </summary>
        public bool IsAvailableOfferwall()
        {
            return true;
        }

        /// <summary>
        /// The offerwall has nothing to show and closes at once.
        /// </summary>
        public void ShowOfferwall(Action<NXPToyCloseResult> callback)
        {
            Answer(callback, new NXPToyCloseResult { screenName = "offerwall" });
        }

        /// <summary>
        /// No banner is pending, so it is dismissed at once.
        /// </summary>
        public void ShowBanner(int groupCode, Action<string> onClick, Action<NXPToyResult> onFailed, Action onDismiss)
        {
            LibraryDriver.Ensure();
            LibraryDriver.Post(onDismiss);
        }

        public void ShowHelpCenter(NPCSInfo csInfo)
        {
        }

        public void ShowPlate(int orientation, NPCSInfo csInfo)
        {
        }

        private void SignInGuest()
        {
            if (npsn == 0)
            {
                var path = AccountPath;
                if (File.Exists(path))
                {
                    npsn = long.Parse(File.ReadAllText(path).Trim(), CultureInfo.InvariantCulture);
                }
                else
                {
                    npsn = 1 + (long)(new System.Random().NextDouble() * 999999999999L);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, npsn.ToString(CultureInfo.InvariantCulture));
                }
            }
            loginType = NPLoginType.NPLoginTypeGuest;
            if (npToken == null)
                npToken = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// SDK answers come on a later frame, as from the device's SDK.
        /// </summary>
        private static void Answer<T>(Action<T> callback, T result)
        {
            LibraryDriver.Ensure();
            LibraryDriver.Post(() => callback(result));
        }
    }
}
