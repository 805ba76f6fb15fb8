/*
 * Builds and sends requests to the game server's REST API under BackendService.ServerAddress plus
 * "/api/rest/v1/". Each subclass fixes a resource path and, through CreateWebRequest, the HTTP
 * method and body; the small classes at the end only name a resource and, for posts, build the
 * JSON body. Callers set callbacks with the fluent methods, then Send adds the user id and access
 * token headers and, on completion, hands one callback the outcome.
 */
using System;
using System.Text;
using Assets.Scripts.Managers;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// A request to the game server's REST api. The callbacks get (ok, body): ok is false on a
    /// network or HTTP error, and body is then the error text. Every call returns the request, so
    /// calls can be chained.
    /// </summary>
    public abstract class ServerRequest<TSelf> where TSelf : ServerRequest<TSelf>
    {
        /// <summary>
        /// The path after the API prefix, such as "status" or "users/login".
        /// </summary>
        private readonly string resource;
        /// <summary>
        /// Either callback may stay null; the finished request then calls nothing for that outcome.
        /// </summary>
        private Action<bool, string> onSuccess;
        private Action<bool, string> onFailure;

        protected ServerRequest(string resource)
        {
            this.resource = resource;
        }

        protected abstract UnityWebRequest CreateWebRequest(string url);

        /// <summary>
        /// Sets both outcomes to one callback, which tells them apart by its ok argument; a later
        /// CallbackSuccess or CallbackFailure overrides one side.
        /// </summary>
        public TSelf Callback(Action<bool, string> callback)
        {
            onSuccess = callback;
            onFailure = callback;
            // The cast holds because each class here derives from the TSelf it was declared with.
            return (TSelf)this;
        }

        public TSelf CallbackSuccess(Action<bool, string> callback)
        {
            onSuccess = callback;
            return (TSelf)this;
        }

        public TSelf CallbackFailure(Action<bool, string> callback)
        {
            onFailure = callback;
            return (TSelf)this;
        }

        public TSelf Send()
        {
            // For example, the resource "status" gives ServerAddress + "/api/rest/v1/status".
            UnityWebRequest uwr = CreateWebRequest(BackendService.ServerAddress + "/api/rest/v1/" + resource);
            // The user id and token are read at send time, so a request built before login but
            // sent after carries the new values.
            uwr.SetRequestHeader("User-Id", Manager<BackendService>.Instance().UserId);
            uwr.SetRequestHeader("Access-Token", Manager<BackendService>.Instance().AccessToken);

            // Callbacks are read when the request finishes, so ones set after Send but before
            // completion still fire.
            uwr.SendWebRequest().completed += operation =>
            {
                bool ok = string.IsNullOrEmpty(uwr.error);
                // The body is read before Dispose, and the request is disposed before the
                // callback, which gets only the copied text.
                string body = ok ? uwr.downloadHandler.text : uwr.error;
                uwr.Dispose();

                Action<bool, string> callback = ok ? onSuccess : onFailure;
                if (callback != null)
                {
                    callback(ok, body);
                }
            };
            // Returns at once; the outcome arrives later through the callbacks.
            return (TSelf)this;
        }
    }

    public class ServerGetRequest : ServerRequest<ServerGetRequest>
    {
        public ServerGetRequest(string resource) : base(resource)
        {
        }

        protected override UnityWebRequest CreateWebRequest(string url)
        {
            return UnityWebRequest.Get(url);
        }
    }

    /// <summary>
    /// Posts a JSON body.
    /// </summary>
    public class ServerPostRequest : ServerRequest<ServerPostRequest>
    {
        /// <summary>
        /// Serialized once at construction, so later changes to the JSON node do not reach the
        /// request.
        /// </summary>
        private readonly string body;

        public ServerPostRequest(string resource, JSONNode body) : base(resource)
        {
            this.body = body.ToString();
        }

        protected override UnityWebRequest CreateWebRequest(string url)
        {
            // A buffer download handler is given so the response text can be read at completion.
            UnityWebRequest uwr = new UnityWebRequest(url, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)));
            uwr.SetRequestHeader("Content-Type", "application/json");
            return uwr;
        }
    }

    public class NetworkStatusRequest : ServerGetRequest
    {
        public NetworkStatusRequest() : base("status")
        {
        }
    }

    public class PlayGamesLoginRequest : ServerPostRequest
    {
        public PlayGamesLoginRequest(string id, string userName, string authCode) : base("users/login", LoginBody(id, userName, authCode))
        {
        }

        private static JSONNode LoginBody(string id, string userName, string authCode)
        {
            JSONObject json = new JSONObject();
            json["id"] = id;
            json["userName"] = userName;
            json["authCode"] = authCode;
            return json;
        }
    }

    public class UserGetSaveTimestampRequest : ServerGetRequest
    {
        public UserGetSaveTimestampRequest() : base("userstats/timestamp")
        {
        }
    }

    public class UserStatsPullRequest : ServerGetRequest
    {
        public UserStatsPullRequest() : base("userstats")
        {
        }
    }

    public class UserStatsPushRequest : ServerPostRequest
    {
        public UserStatsPushRequest(JSONNode save) : base("userstats", save)
        {
        }
    }

    public class ProductsPullRequest : ServerGetRequest
    {
        public ProductsPullRequest() : base("products")
        {
        }
    }

    public class PurchaseProductRequest : ServerPostRequest
    {
        /// <summary>
        /// The product id goes into the path, e.g. "products/gems/purchase", with an empty JSON
        /// object as body.
        /// </summary>
        public PurchaseProductRequest(string productId) : base("products/" + productId + "/purchase", new JSONObject())
        {
        }
    }

    public class FetchGiftsRequest : ServerGetRequest
    {
        public FetchGiftsRequest() : base("gifts")
        {
        }
    }

    public class GlobalRankingPullRequest : ServerGetRequest
    {
        public GlobalRankingPullRequest() : base("ranking")
        {
        }
    }

    public class AchievementsPullRequest : ServerGetRequest
    {
        public AchievementsPullRequest() : base("achievements")
        {
        }
    }

    public class GetAssetBundlesRequest : ServerGetRequest
    {
        public GetAssetBundlesRequest() : base("assetbundles")
        {
        }
    }

    public class QuestsPullRequest : ServerGetRequest
    {
        public QuestsPullRequest() : base("quests")
        {
        }
    }
}
