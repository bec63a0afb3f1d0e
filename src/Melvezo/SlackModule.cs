/*
 * Handles SendMessageReq by posting a JSON payload to a Slack incoming-webhook URL and replying
 * with a success flag. The handler checks HookUrl and Text first, then builds the payload with
 * MakePayload and waits for the HTTP request. It then fills Result with either the response body
 * or the exception text.
 */
using System.Text;
using BestHTTP;

namespace Melvezo
{
    public class SlackModule : Module
    {
        /// <summary>
        /// A shared builder that is reset at the start of each MakePayload. The payload string is
        /// taken before the handler yields, so overlapping requests do not mix their text.
        /// </summary>
        private StringBuilder sb = new StringBuilder();

        [RequestHandler]
        private System.Collections.IEnumerator Handler(SendMessageReq req)
        {
            if( req.HookUrl.IsNullOrEmpty() )
            {
                UnityEngine.Debug.LogError("SlackModule.Handler(): HookUrl is empty.");
                req.ReplyResult(false);
                yield break;
            }

            if( req.Text.IsNullOrEmpty() )
            {
                UnityEngine.Debug.LogError("SlackModule.Handler(): Text is empty.");
                req.ReplyResult(false);
                yield break;
            }

            HTTPRequest r = new HTTPRequest(new System.Uri(req.HookUrl), HTTPMethods.Post);
            r.UseAlternateSSL = false;
            // Sent as a UTF-8 form field named payload, not as a raw JSON body.
            r.AddField("payload", MakePayload(req), Encoding.UTF8);

            yield return WaitFor.Http(r);

            // A null Response means no reply arrived, and Result then holds the exception text.
            if( r.Response == null )
            {
                req.Result = r.Exception.ToString();
                req.ReplyResult(false);
                yield break;
            }

            // Any response that arrives counts as success whatever its status code; Result carries
            // the body text.
            req.Result = r.Response.DataAsText;
            req.ReplyResult(true);
        }

        /// <summary>
        /// Optional keys are written only when non-empty, each one ending in a comma, and text
        /// comes last without one. Every mix of fields therefore stays valid JSON; for example,
        /// Channel and Text alone give just two keys.
        /// </summary>
        private string MakePayload(SendMessageReq req)
        {
            sb.Length = 0;
            sb.AppendLine("{");

            if( !string.IsNullOrEmpty(req.Channel))
            {
                sb.AppendFormat("  \"channel\": \"{0}\",\n", JsonUtilityEx.Escape(req.Channel));
            }

            if (!string.IsNullOrEmpty(req.UserName))
            {
                sb.AppendFormat("  \"username\": \"{0}\",\n", JsonUtilityEx.Escape(req.UserName));
            }

            if( !string.IsNullOrEmpty(req.Icon))
            {
                sb.AppendFormat("  \"icon_emoji\": \"{0}\",\n", JsonUtilityEx.Escape(req.Icon));
            }

            sb.AppendFormat("  \"text\": \"{0}\"\n", JsonUtilityEx.Escape(req.Text));
            sb.AppendLine("}");

            return sb.ToString();
        }

        public class SendMessageReq : SuccessRequestBase
        {
            public string HookUrl;
            public string Text;
            public string Channel;
            public string UserName;
            public string Icon;

            [Reply] public string Result;
        }
    }
}
