/*
 * Wraps the SocketIOComponent on the same object and manages one game room on the server. Start
 * subscribes the connection and room event names; each subscribed name is routed to
 * MessageCallback, which updates _IsOpen, RoomCode and CurrentRoomState and forwards the event to
 * OnMessageReceived subscribers. SocketConnect connects and waits for "open", then rejoins the
 * stored room or requests a new one and hands off to RoomRequestLoop, which waits for
 * MessageCallback to settle the room state before raising OnRoomJoined. Every SendEvent stamps the
 * room code and refreshes an inactivity timestamp that Update checks against a two-hour limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SocketIO;
using UnityEngine;

public class WebSocketsManager : Singleton<WebSocketsManager>
{
    public enum RoomState : int
    {
        None = 0,
        Ready = 1,
        Error = 2
    }

    /// <summary>
    /// In seconds, compared against Unix-second timestamps: 7200 s is two hours without a send.
    /// </summary>
    private const int RoomInactiveTime = 7200;
    private const int MaxReconnectionAttempts = 2;

    /// <summary>
    /// Set by the "open" event and cleared by "disconnect" or "close". SocketConnect waits on it
    /// and RequestNewRoom does nothing without it.
    /// </summary>
    private bool _IsOpen;

    /// <summary>
    /// Event names already hooked to the socket, so each name is attached to MessageCallback at
    /// most once.
    /// </summary>
    private List<String> _SubscribedEvents = new List<String>();

    [System.NonSerialized]
    public static volatile bool NetworkBusy;

    [System.NonSerialized]
    public static volatile bool NetworkReachable;

    /// <summary>
    /// Unix seconds of the last send or room join; 0 turns the inactivity check off.
    /// </summary>
    private int _CurrentTimestamp;
    private int _ReconnectionAttempts;

    private SocketIOComponent _CachedSocket;

    #region Properties
    public string RoomCode { get; private set; }
    public RoomState CurrentRoomState { get; private set; }

    public bool IsConnected
    {
        get
        {
            return _CachedSocket != null && _CachedSocket.IsConnected;
        }
    }
    #endregion

    #region Delegates
    public delegate void MessageDelegate(String messageID, JSONObject jsonObject);
    public event MessageDelegate OnMessageReceived = delegate { };

    public delegate void RoomDelegate(String roomCode);
    public event RoomDelegate OnRoomJoined = delegate { };

    public delegate void UserDelegate(JSONObject jsonObject);

    public delegate void BaseDelegate();
    /// <summary>
    /// Unlike the other events it has no default handler, which is why it is null-checked before
    /// being raised.
    /// </summary>
    public event BaseDelegate OnSocketClosed;
    #endregion

    #region Routines
    protected override void Init()
    {
        base.Init();

        // Every other member depends on this cached component. RegisterEvent and UnregisterEvent
        // do nothing without it, and the Unity bool conversion also treats a destroyed component
        // as absent.
        _CachedSocket = GetComponent<SocketIOComponent>();
    }

    private void Start()
    {
        RegisterEvent("connect");
        RegisterEvent("disconnect");
        RegisterEvent("open");
        RegisterEvent("close");
        RegisterEvent("server.requestedRoom");
        RegisterEvent("server.rejoinedRoom");
    }

    private void Update()
    {
        // check for room inactivity
        if (_CurrentTimestamp > 0 && !ErrorController.Instance.IsOpen && ConvertDateTimeToUnixTimestamp(DateTime.UtcNow) - _CurrentTimestamp >= RoomInactiveTime)
        {
            _CurrentTimestamp = 0;

            StartCoroutine(HandleRoomInactiveInternal());
        }
    }

    private void OnApplicationQuit()
    {
        DestroyRoom();
    }

    protected override void OnWillBeDestroyed()
    {
        base.OnWillBeDestroyed();

        UnregisterEvent("connect");
        UnregisterEvent("disconnect");
        UnregisterEvent("open");
        UnregisterEvent("close");
        UnregisterEvent("server.requestedRoom");
        UnregisterEvent("server.rejoinedRoom");

        // free the room space
        DestroyRoom();
    }

    /// <summary>
    /// Connects without the spinner; the full room setup runs inside SocketConnect.
    /// </summary>
    public IEnumerator StartConnectionCoroutine()
    {
        Debug.Log("WebSocketsManager : 122");
        yield return SocketConnect();
    }
    #endregion

    #region Public
    public void RegisterCallback(MessageDelegate eventCallback)
    {
        OnMessageReceived += eventCallback;
    }

    public void UnregisterCallback(MessageDelegate eventCallback)
    {
        OnMessageReceived -= eventCallback;
    }

    public void RegisterEvent(String eventName)
    {
        if (_CachedSocket && !_SubscribedEvents.Contains(eventName))
        {
            _CachedSocket.On(eventName, MessageCallback);
            _SubscribedEvents.Add(eventName);
        }
    }

    public void UnregisterEvent(String eventName)
    {
        if (_CachedSocket && _SubscribedEvents.Contains(eventName))
        {
            _CachedSocket.Off(eventName, MessageCallback);
            _SubscribedEvents.Remove(eventName);
        }
    }

    /// <summary>
    /// Writes a "room" field into the caller's object before emitting, so the passed object is
    /// modified. Each send also restarts the inactivity clock.
    /// </summary>
    public void SendEvent(string eventName, JSONObject jsonObject)
    {
        jsonObject["room"] = JSONObject.CreateStringObject(RoomCode);
        _CachedSocket.Emit(eventName, jsonObject);

        RefreshCurrentTimestamp();
    }

    /// <summary>
    /// Like the overload above, but also overwrites "id" with the target socket ID so the event is
    /// addressed to one client.
    /// </summary>
    public void SendEvent(string eventName, string socketID, JSONObject jsonObject)
    {
        jsonObject["room"] = JSONObject.CreateStringObject(RoomCode);
        jsonObject["id"] = JSONObject.CreateStringObject(socketID);
        _CachedSocket.Emit(eventName, jsonObject);

        RefreshCurrentTimestamp();
    }

    public IEnumerator AttemptRoomReconnection()
    {
        Debug.Log("WebSocketsManager : 181");
        yield return SocketConnect();
    }

    /// <summary>
    /// Only acts while connected. Clearing RoomCode makes the next SocketConnect request a new room
    /// instead of rejoining. Passing false keeps the socket open.
    /// </summary>
    public void DestroyRoom(bool destroySocket = true)
    {
        if (_CachedSocket && _CachedSocket.IsConnected)
        {
            if (!String.IsNullOrEmpty(RoomCode))
            {
                JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
                jsonObject.AddField("room", RoomCode);
                _CachedSocket.Emit("game.destroyRoom", jsonObject);

                RoomCode = null;
                CurrentRoomState = RoomState.None;
            }

            if (destroySocket)
            {
                _CachedSocket.Close();
            }
        }
    }

    /// <summary>
    /// Does nothing until the socket has opened; the wait for the server's answer runs without the
    /// spinner.
    /// </summary>
    public void RequestNewRoom()
    {
        if (_IsOpen)
        {
            _CachedSocket.Emit("game.requestRoom");
            StartCoroutine(RoomRequestLoop(false));
        }
    }

    public void UpdateWaitMessage(String msg, bool forSpectators = false)
    {
        JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
        jsonObject.AddField("message", msg);
        if (forSpectators)
            SendEvent("game.spectatorMessage", jsonObject);
        else
            SendEvent("game.updateWaitMessage", jsonObject);
    }
    #endregion

    #region Internal
    /// <summary>
    /// Waits one second, connects, then polls once per frame until the "open" event sets _IsOpen.
    /// </summary>
    private IEnumerator SocketConnect(bool withSpinner = false)
    {
        if (withSpinner)
        {
            SpinnerController.Instance.SetActive(true);
        }

        yield return Yielders.Seconds(1f);
        _CachedSocket.Connect();

        for (int i = 0; i < _SubscribedEvents.Count; i++)
        {
            RegisterEvent(_SubscribedEvents[i]);
        }

        bool isRejoining = false;

        float currentTime = 0f;
        float timeout = 4f;

        while (!_IsOpen)
        {
            // After 4 s of frame time without "open", the error dialog is shown and the code waits
            // for it. If the socket never connected it connects again; otherwise it closes and
            // reconnects. The timer restarts each round, so this repeats until the socket opens.
            if (currentTime >= timeout)
            {
                currentTime = 0f;

                if (!_CachedSocket.IsConnected)
                {
                    if (withSpinner)
                    {
                        SpinnerController.Instance.SetActive(false);
                    }

                    yield return ErrorController.Instance.ShowErrorAndWait("Connection Failed", "A connection to the server could not be established. Please check your internet connection and try again.", NavigationHelper.CurrentHelper);

                    if (withSpinner)
                    {
                        SpinnerController.Instance.SetActive(true);
                    }

                    _CachedSocket.Connect();
                }
                else
                {
                    if (withSpinner)
                    {
                        SpinnerController.Instance.SetActive(false);
                    }

                    yield return ErrorController.Instance.ShowErrorAndWait("Connection Failed", "A connection to the server could not be established. Please check your internet connection and try again.", NavigationHelper.CurrentHelper);

                    // close the socket and try again
                    _CachedSocket.Close();
                    _CachedSocket.Connect();

                    if (withSpinner)
                    {
                        SpinnerController.Instance.SetActive(true);
                    }
                }
            }
            else
            {
                currentTime += Time.deltaTime;
            }

            yield return null;
        }

        // if there was a previous room code, emit a rejoin event
        if (!String.IsNullOrEmpty(RoomCode))
        {
            JSONObject jsonObject = new JSONObject();
            jsonObject.AddField("roomCode", RoomCode);
            _CachedSocket.Emit("game.rejoinRoom", jsonObject);
            isRejoining = true;
        }
        else
        {
            _CachedSocket.Emit("game.requestRoom");
        }

        _ReconnectionAttempts = 0;
        yield return RoomRequestLoop(withSpinner, isRejoining);
    }

    /// <summary>
    /// Polls CurrentRoomState, which only MessageCallback sets from server replies. If it stays
    /// None for 5 s, an error is shown and the socket is closed. A fresh SocketConnect is then
    /// started and this coroutine ends, so OnRoomJoined comes from the new chain. An Error state
    /// shows a dialog, re-requests a room and resets the state and timer. Ready ends the loop.
    /// </summary>
    private IEnumerator RoomRequestLoop(bool withSpinner, bool isRejoining = false)
    {
        // wait for a room code to become available (message will be received by the message callback)
        float currentTime = 0f;
        float timeout = 5f; // connection receive timeout in seconds

        while (true)
        {
            RoomState currentRoomState = CurrentRoomState;

            if (currentRoomState == RoomState.None)
            {
                if (currentTime >= timeout)
                {
                    currentTime = 0f;

                    if (isRejoining)
                    {
                        if (withSpinner)
                        {
                            SpinnerController.Instance.SetActive(false);
                        }

                        yield return ErrorController.Instance.ShowErrorAndWait("Room Rejoin Failed", "The request to rejoin the room failed. Press the button below to try again.", NavigationHelper.CurrentHelper);

                        if (withSpinner)
                        {
                            SpinnerController.Instance.SetActive(true);
                        }

                        // close the socket and try again
                        _CachedSocket.Close();
                        StartCoroutine(SocketConnect(false));
                        yield break;
                    }
                    else
                    {
                        if (withSpinner)
                        {
                            SpinnerController.Instance.SetActive(false);
                        }

                        yield return ErrorController.Instance.ShowErrorAndWait("Room Creation Failed", "The request to create a room failed. Press the button below to try again.", NavigationHelper.CurrentHelper);

                        if (withSpinner)
                        {
                            SpinnerController.Instance.SetActive(true);
                        }

                        // close the socket and try again
                        _CachedSocket.Close();
                        StartCoroutine(SocketConnect(false));
                        yield break;
                    }
                }
                else
                {
                    currentTime += Time.deltaTime;
                    yield return null;
                }
            }
            else if (currentRoomState == RoomState.Ready)
            {
                // we are ready to go!
                break;
            }
            else if (currentRoomState == RoomState.Error)
            {
                if (withSpinner)
                {
                    SpinnerController.Instance.SetActive(false);
                }

                yield return ErrorController.Instance.ShowErrorAndWait("Room Creation Failed", "The request to create a room failed. Press the button below to try again.", NavigationHelper.CurrentHelper);

                if (withSpinner)
                {
                    SpinnerController.Instance.SetActive(true);
                }

                _CachedSocket.Emit("game.requestRoom");
                CurrentRoomState = RoomState.None;
                currentTime = 0f;
            }
        }

        // initiate the rest of the game by sending the room code to any subscribers
        OnRoomJoined(RoomCode);

        RefreshCurrentTimestamp();

        if (withSpinner)
        {
            SpinnerController.Instance.SetActive(false);
        }
    }

    private void MessageCallback(SocketIOEvent e)
    {
        if (e.name.Equals("connect"))
        {
            // do nothing
        }
        else if (e.name.Equals("disconnect"))
        {
            Debug.Log("[Socket] Disconnecto!");
            if (_CachedSocket && _CachedSocket.IsConnected)
            {
                _CachedSocket.Close();
            }
            // Disconnect and close are handled the same way. Only the first of them while open
            // raises OnSocketClosed, because _IsOpen is cleared here. The room state goes back to
            // None so a reconnect waits for a fresh confirmation.
            if (_IsOpen)
            {
                _IsOpen = false;

                if (!String.IsNullOrEmpty(RoomCode))
                {
                    CurrentRoomState = RoomState.None;
                }

                if (OnSocketClosed != null)
                    OnSocketClosed();
            }
        }
        else if (e.name.Equals("open"))
        {
            _IsOpen = true;
        }
        else if (e.name.Equals("close"))
        {
            Debug.Log("[Socket] El Closeo!");
            if (_CachedSocket && _CachedSocket.IsConnected)
            {
                _CachedSocket.Close();
            }

            if (_IsOpen)
            {
                _IsOpen = false;

                if (!String.IsNullOrEmpty(RoomCode))
                {
                    CurrentRoomState = RoomState.None;
                }

                if (OnSocketClosed != null)
                    OnSocketClosed();
            }
        }
        else if (e.name.Equals("server.requestedRoom"))
        {
            // A reply without an "id" field means the server could not create the room.
            if (e.data["id"] == null)
            {
                // failed to create a new game room
                CurrentRoomState = RoomState.Error;
            }
            else
            {
                RoomCode = e.data["id"].str;
                CurrentRoomState = RoomState.Ready;

                if (e.data["exclude"] != null)
                {
                    // The exclusion list arrives escaped; it is unescaped before being passed to
                    // the content manager.
                    String excludedIDs = e.data["exclude"].str;
                    excludedIDs = System.Text.RegularExpressions.Regex.Unescape(excludedIDs);
                    ContentManager.Instance.ExcludeContent(excludedIDs);
                }
            }
        }
        else if (e.name.Equals("server.rejoinedRoom"))
        {
            CurrentRoomState = RoomState.Ready;
        }

        // Every event, including the connection ones handled above, is forwarded to subscribers
        // after local state is updated.
        OnMessageReceived(e.name, e.data);
    }

    private void RefreshCurrentTimestamp()
    {
        _CurrentTimestamp = ConvertDateTimeToUnixTimestamp(DateTime.UtcNow);
    }

    /// <summary>
    /// Whole seconds since the Unix epoch, truncated to int.
    /// </summary>
    private int ConvertDateTimeToUnixTimestamp(DateTime dateTime)
    {
        return (int)dateTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds;
    }

    /// <summary>
    /// Shows the expiry dialog, then returns to the lobby once it is dismissed.
    /// </summary>
    private IEnumerator HandleRoomInactiveInternal()
    {
        yield return ErrorController.Instance.ShowErrorAndWait("Room Expired", "The room has expired due to inactivity.", null);

        yield return GameManager.Instance.BackToLobby();
    }
    #endregion
}
