/*
 * Keeps a list of callbacks for each event type and calls them in the order they were added when
 * an event of that type is broadcast. Listeners register with AddEventListener and detach with
 * RemoveEventListener. Release clears every registration, and Initialize only recreates the
 * dictionary when it is null.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
//事件系统
public class GameEventSystem : IGameSystem
{
    Dictionary<GameEventType, List<CallBackFunction>> m_EventListenerDict =
        new Dictionary<GameEventType, List<CallBackFunction>>();

    public GameEventSystem(MatchGameSubSystemMgr mGame) : base(mGame)
    {
        Initialize();
    }

    public override void Initialize()
    {
        if (m_EventListenerDict == null)
        {
            m_EventListenerDict = new Dictionary<GameEventType, List<CallBackFunction>>();
        }
    }

    public override void Release()
    {
        if (m_EventListenerDict != null)
        {
            m_EventListenerDict.Clear();
        }
    }

    public override void Update()
    {

    }

    public void AddEventListener(GameEventType eventType, CallBackFunction callBackFunc)
    {
        // A None type or a null callback is ignored. A callback already in the list is not added
        // twice, so each delegate fires at most once per broadcast.
        if (eventType == GameEventType.None || callBackFunc == null)
        {
            return;
        }
        if (!m_EventListenerDict.ContainsKey(eventType))
        {
            List<CallBackFunction> CallBackFuncList = new List<CallBackFunction>();
            CallBackFuncList.Add(callBackFunc);
            m_EventListenerDict[eventType] = CallBackFuncList;
        }
        else
        {
            if (!m_EventListenerDict[eventType].Contains(callBackFunc))
            {
                m_EventListenerDict[eventType].Add(callBackFunc);
            }
        }
    }
    public void RemoveEventListener(GameEventType eventType, CallBackFunction callBackFunc)
    {
        // Removing a pair that was never registered does nothing. A list that becomes empty stays
        // in the dictionary, and NotifyEvent handles it with its Count check.
        if (m_EventListenerDict.ContainsKey(eventType)
            && m_EventListenerDict[eventType].Contains(callBackFunc))
        {
            m_EventListenerDict[eventType].Remove(callBackFunc);
        }
    }
    /// <summary>
    ///     广播事件
    /// </summary>
    public void NotifyEvent(GameEvent e)
    {
        if (e == null)
        {
            return;
        }
        if (m_EventListenerDict.ContainsKey(e.eventType))
        {
            List<CallBackFunction> callBackFuncList = m_EventListenerDict[e.eventType];
            if (callBackFuncList == null || callBackFuncList.Count == 0)
            {
                return;
            }
            // Count is read again on each pass, so a listener added to this type during the
            // broadcast also runs in the same loop.
            for (int i = 0; i < callBackFuncList.Count; i++)
            {
                callBackFuncList[i](e);
            }
        }
    }
}
