/*
 * Wraps a BestHTTP request as a ChoreSignal that triggers when the response callback arrives, and
 * keeps the request and response for later inspection.
 */
using BestHTTP;

namespace Melvezo
{
    public class ChoreSignalHTTP : ChoreSignal
    {
        public HTTPRequest Request;
        public HTTPResponse Response;

        public ChoreSignalHTTP(HTTPRequest request)
        {
            IsSharable = true;
            Request = request;

            request.Callback += Callback;
            request.Send();
        }
        
        public bool IsResultOK()
        {
            // Before the callback, Response is null, and StatusCodeOK treats null as a failure.
            return Response.StatusCodeOK() && Request.Exception == null;
        }

        private void Callback(HTTPRequest request, HTTPResponse response)
        {
            Request = request;
            Response = response;

            request.Callback -= Callback;
            Trigger();
        }

        public override void Cancel()
        {
            // Detaching the callback keeps a late response from triggering a cancelled signal.
            HTTPRequest req = Request;
            req.Callback -= Callback;
            base.Cancel();
        }
    }
}
