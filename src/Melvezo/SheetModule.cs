/*
 * Fetches a table list from a URL with an uncached GET, reports success when a response arrives
 * with a success status, and logs its text. Requests here derive from the nested RequestBase,
 * which adds the Success reply field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

namespace Melvezo
{
    public class SheetModule : Module
    {
        /// <summary>
        /// Nested base adds a Success reply flag that the shared Melvezo.RequestBase does not
        /// carry here.
        /// </summary>
        public class RequestBase : Melvezo.RequestBase
        {
            [Reply]
            public bool Success;
        }
        public class GetTableListReq : RequestBase
        {
            public string Url;

            [Reply]
            public List<string> TableNames;
        }

        public string DefaultUrl;

        public SheetModule() { }
        public override void OnRegistered() { }
        public override void Update() { }
        public override void OnUnregistering() { }

        [RequestHandler]
        IEnumerator Handler(GetTableListReq req)
        {
            var webReq = MakeWebRequest(req.Url);
            yield return WaitFor.Http(webReq);
            // Success requires a non-null response as well as its success flag, so a transport
            // failure that yields no response counts as failure.
            req.Success = webReq.Response != null && webReq.Response.IsSuccess;
            if (req.Success == true)
            {
                Debug.Log(webReq.Response.DataAsText);
            }

            req.Reply();
        }

        HTTPRequest MakeWebRequest(string url)
        {
            var req = new HTTPRequest(new Uri(url), HTTPMethods.Get) { DisableCache = true };
            return req;
        }
    }
}
