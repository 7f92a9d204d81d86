/*
 * Wraps the Facebook SDK's initialization, login, logout, friend invites and friend queries for
 * the game, and reports login changes to the owning manager as game events. The constructor calls
 * Initialize, which clears the login flag and starts FB.Init. Every write to IsLogin raises
 * FBLogin or FBLoginOut. Invite either sends a request at once or logs in first with a handler
 * that sends it afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public class FaceBookSDKSystem : IGameSystem
{
    private bool isLogin = false;
    public FaceBookSDKSystem(MatchGameSubSystemMgr mGame) : base(mGame)
    {
        Initialize();
    }

    public bool IsLogin
    {
        get
        {
            return isLogin;
        }
        // Raises an event on every assignment, even when the value is unchanged, so listeners can
        // see repeated FBLogin or FBLoginOut events.
        set
        {
            isLogin = value;
            GameEvent ge = new GameEvent();
            if (isLogin)
            {
                ge.eventType = GameEventType.FBLogin;
            }
            else
            {
                ge.eventType = GameEventType.FBLoginOut;
            }
            m_MGame.NotifyGameEvent(ge);

        }
    }

    public override void Initialize()
    {
        // Goes through the setter, so an FBLoginOut event is raised during construction, before
        // the SDK has started.
        IsLogin = false;
        FB.Init(OnFBInitComplete);
    }

    void OnFBInitComplete()
    {
        if (FB.IsInitialized)
        {

        }
    }

    public override void Release()
    {

    }

    public override void Update()
    {

    }

    static FacebookDelegate<IGraphResult> delstr;
    public void Login(FacebookDelegate<ILoginResult> callBack = null)
    {
        var perms = new List<string>() { "public_profile", "email", "user_friends" };
        // Without a callback nothing updates IsLogin, so callers wanting the flag set should pass
        // HandleLoginResult or HandleLoginResultThenInvite.
        FB.LogInWithReadPermissions(perms, callBack);
    }
    public void HandleLoginResult(IResult result)
    {
        // A non-empty raw response without an error and not cancelled counts as a login.
        if (result != null && string.IsNullOrEmpty(result.Error) && !result.Cancelled && !string.IsNullOrEmpty(result.RawResult))
        {
            IsLogin = true;
        }
    }
    public void HandleLoginResultThenInvite(IResult result)
    {
        if (result != null && string.IsNullOrEmpty(result.Error) && !result.Cancelled && !string.IsNullOrEmpty(result.RawResult))
        {
            IsLogin = true;
            FriendInvite();
        }
    }

    private void FriendInvite()
    {
        // Only the message and the callback are set; the other arguments are left null or empty.
        FB.AppRequest("Test Message", null, null, null, null, string.Empty, string.Empty, this.HandleInviteResult);
    }
    /// <summary>
    /// Only logs the outcome. Error is checked before cancellation, and a result with neither that
    /// also has an empty raw response logs nothing.
    /// </summary>
    private void HandleInviteResult(IResult result)
    {
        if (result == null)
        {
            Debug.Log("Null Response");
            return;
        }
        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("Error Response:\n" + result.Error);
        }
        else if (result.Cancelled)
        {
            Debug.Log("Cancelled Response:\n" + result.RawResult);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            Debug.Log("Success Response:\n" + result.RawResult);
        }
    }

    public void LogOut()
    {
        FB.LogOut();
        // Cleared after the SDK logout call so that listeners get FBLoginOut.
        IsLogin = false;
    }
    /// <summary>
    /// Logs in first when needed; the invite is then sent from HandleLoginResultThenInvite.
    /// </summary>
    public void Invite()
    {
        // Uses this class's own flag rather than FB.IsLoggedIn, so a session the SDK already holds
        // still goes through Login.
        if (IsLogin)
        {
            FriendInvite();
        }
        else
        {
            Login(HandleLoginResultThenInvite);
        }
    }

    #region 访问FaceBook 的 某个API 
    /// <summary>
    /// 玩家的好友信息的API获取
    /// </summary>
    public void GetFriends()
    {
        Debug.Log("FaceBook 好友信息列表获取");
        // Checks the SDK's own session state, so nothing is requested or logged when the SDK
        // reports no login.
        if (FB.IsLoggedIn)
        {
            FB.API("me/friends?fields=id,name,picture", HttpMethod.GET, (IGraphResult result) =>
            {
                Debug.Log(result.RawResult);
                // The raw JSON text is passed on without parsing.
                onGotFBFriendInGame(result.RawResult);
            });
            FB.API("/me/invitable_friends?fields=id,name,picture", HttpMethod.GET, (IGraphResult result) =>
            {
                Debug.Log("result: ");
                Debug.Log(result.RawResult);
            });
        }
    }
    private void onGotFBFriendInGame(string result)
    {
    }
    #endregion
}
