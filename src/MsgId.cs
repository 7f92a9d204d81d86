/*
 * Integer command codes exchanged with the native Android layer, used both as outgoing request ids
 * and as the ids matched on incoming messages.
 */
using UnityEngine;

public enum MsgId
{
    Other = 0,
    //Video
    ShowVideo = 3,
    AdAvailable = 4,
    VideoClose = 501,
    VideoListener = 20,
    //Exit
    ExitActivity = 45,
    //Data
    SaveProgress = 23,
    //Other
    PhoneInfo = 24,
    AdId = 25,
    //has action
    HasVideo = 26,
    /// <summary>
    /// HasVideoCallback, HasInterCallBack and OnKeyDown reuse the values of HasVideo, HasInter and
    /// ExitActivity, so one number serves both directions.
    /// </summary>
    HasVideoCallback = 26,
    StartLevel = 28,
    FailLevel = 29,
    SuccessLevel = 30,
    Toast = 34,
    ShowInter = 35,
    ShowInter_Home = 2,
    ShowInter_Success = 15,
    ShowInter_Failed = 16,
    Pay = 39,
    PayResult = 40,
    HasInter = 44,
    HasInterCallBack = 44,
    OnKeyDown = 45,
    SetCrossPromotion = 46,
    ShowInter_Pause = 14,
    UMStart = 42,
    UMOnPurchaseStartA = 43,
}
