/*
 * Runs an anonymous XMPP group chat with a world room, a recruit room and an optional guild room.
 * Login builds the room addresses and the client, OnConnected joins the rooms, presence updates
 * keep a list of occupants per room, and incoming messages are queued as Jobs that route them to
 * the ChatPanel by room. serverIP must be set before Login, and the other room and send methods
 * rely on what Login builds.
 */
using System;
using System.Collections.Generic;
using ZenbeRio;
using UnityEngine;


[NotConverted, NotRenamed]
public class ChatClient
{
    /// <summary>
    /// Values index channelSuffix: World adds nothing and Recruit adds "_rc" to the room name.
    /// </summary>
    public enum Channel
    {
        World = 0,
        Recruit = 1
    }
    /// <summary>
    /// These prefixes join the domain to form the virtual host and the room addresses; Login
    /// switches both to beta values only when useBetaChat is set and forceProdChat is not.
    /// </summary>
    private static string xmppDomainPrefix = string.Empty;
    private static string globalIdDomainPrefix = "@conference.";
    private static bool forceProdChat = true;

    private ChatPanel chatPanel;
    private string login = string.Empty;
    private string domain = string.Empty;
    private List<JId> globalUsers = new List<JId>();
    private List<JId> guildUsers = new List<JId>();
    private List<JId> recruitUsers = new List<JId>();
    private JId guildJid;
    private JId globalJid;
    private JId recruitJid;
    private string[] channelSuffix = new string[] { string.Empty, "_rc" };
    private XMPPClient xmppClient;
    private bool connected;
    private static bool useBetaChat;
    /// <summary>
    /// Empty on production and "_b" otherwise; set in Login and appended to every room name.
    /// </summary>
    private string environmentSuffix = string.Empty;
    public static string serverIP;
    private bool policyFetched;
    /// <summary>
    /// Set by Logout so errors raised while shutting down do not queue a reconnect.
    /// </summary>
    private bool closing;

    public string[] ChannelSuffix { get { return channelSuffix; } }
    public static bool UseBetaChat { get { return useBetaChat; } }
    public static bool ForceProdChat { get { return forceProdChat; } }
    
    /// <param name="login">this is a string that represents player's nickname, for example "Hans"</param>
    /// <param name="globalID">this is a string that represents player's main tavern id, for example "12345" </param>
    /// <param name="domain">this is a string that represents server's domain which we are connecting to, for example "localhost"</param>
    [NotRenamed]
    public void Login(string login, string pwd, string globalID, string domain)
    {
        // Only the first call after construction or Logout builds a client; later calls just clear
        // closing. With no serverIP it returns before any other state changes.
        closing = false;
        if (xmppClient == null)
        {
            if (string.IsNullOrEmpty(serverIP))
                return;
            
            this.login = login;
            this.domain = domain;
            if (useBetaChat && !forceProdChat)
            {
                xmppDomainPrefix = "anon.";
                globalIdDomainPrefix = "@muc.";
            }
            if (GameManager.Instance.ServerEnviroment != "prod")
                environmentSuffix = "_b";
            globalJid = (JId)(globalID + ChannelSuffix[(int)Channel.World] + environmentSuffix+ globalIdDomainPrefix + domain);
            recruitJid = (JId)(globalID + ChannelSuffix[(int)Channel.Recruit] + environmentSuffix+ globalIdDomainPrefix + domain);

            // The MUC host is taken from the world room address, so every room is expected to
            // share its domain.
            XMPPClientConfiguration configuration = new XMPPClientConfiguration()
            {
                Host = serverIP,
                VirtualHost = xmppDomainPrefix + domain,
                MucVirtualHost = globalJid.Domain,

                UseAnonymousAuthorization = true
            };

            configuration.Connected += OnConnected;
            configuration.MessageReceived += OnMessage;
            configuration.PresenceReceived += OnPresence;
            configuration.ErrorOccured += OnError;

            connected = false;

            xmppClient = new XMPPClient(configuration);
        }
    }

    void OnConnected(XMPPClient xmppClient, JId asJid)
    {
        connected = true;
        // Rooms are joined with the login as nickname, which comes back as the Resource of message
        // senders.
        xmppClient.EnterRoom(globalJid.Node, "ROOM_PASSWORD", login);
        xmppClient.EnterRoom(recruitJid.Node, "ROOM_PASSWORD", login);

        // A guild set by ConnectGuild before the connection finished is joined here.
        if (guildJid != null)
        {
            xmppClient.EnterRoom(guildJid.Node, "ROOM_PASSWORD", login);
            xmppClient.RequestInstantRoom(guildJid.Node);
        }
        RequestNumberOfUsers();
    }
    
    void OnPresence(XMPPClient xmppClient, JId from, JId to, string type)
    {
        // Rooms are matched on the bare address, ignoring the occupant nickname after the slash;
        // presences from any other room are ignored.
        if (globalJid.BareEquals(from))
        {
            PresenceHandlerGlobal(from, type);
        }
        else
        if (recruitJid.BareEquals(from))
        {
            PresenceHandlerRecruit(from, type);
        }
        else
        if ((guildJid != null) && guildJid.BareEquals(from))
        {
            PresenceHandlerGuild(from, type);
        }
    }

    void OnError(XMPPClient xmppClient, System.Exception e)
    {
        // Only XMPPClientException queues a reconnect, and only while a panel is attached and
        // Logout has not begun; other exceptions are just logged.
        if (e is XMPPClientException)
        {
            if (!closing && chatPanel != null)
            {
                Job job = new Job(new Job.ExecuteDelegate(resultFromPrevJob => 
                {
                    if (chatPanel != null)
                        chatPanel.ReconnectChat();
                    return null;
                }));
                GameManager.Instance.JobsManager.AddJob(job);
            }
        }
        else
        {
            Debug.LogError("Chat Exception: " + e);
        }
    }
    
    public void PresenceHandlerGlobal(JId from, string type)
    {
        // "unavailable" removes the occupant and any other type adds it once, so repeated
        // presences do not duplicate entries; the guild and recruit handlers keep the same rule.
        if (type == "unavailable")
        {
            globalUsers.Remove(from);
        }
        else
        if (!globalUsers.Contains(from))
        {
            globalUsers.Add(from);
        }
    }

    public void PresenceHandlerGuild(JId from, string type)
    {
        if(type == "unavailable") 
        {
            guildUsers.Remove(from);
        }
        else 
        if (!guildUsers.Contains(from)) 
        {    
            guildUsers.Add(from);
        }
    }
    
    public void PresenceHandlerRecruit(JId from, string type)
    {
        if (type == "unavailable") 
        {
            recruitUsers.Remove(from);
        }
        else 
        if (!recruitUsers.Contains(from)) 
        {
            recruitUsers.Add(from);
        }
    }

    #region Public methods
    public void SetChatPanel(ChatPanel chatPanel)
    {
        this.chatPanel = chatPanel;
    }

    [NotRenamed]
    public void ConnectGuild(int gid)
    {
        guildJid = (JId)(gid + environmentSuffix + globalIdDomainPrefix + domain);
        if (connected)
        {
            xmppClient.EnterRoom(guildJid.Node, "ROOM_PASSWORD", login);
            xmppClient.RequestInstantRoom(guildJid.Node);
        }
    }

    [NotRenamed]
    public void ConnectGlobal(string globalID)
    {
        // Does nothing until connected; otherwise it leaves both current rooms, clears their
        // occupant lists and joins the rooms for the new globalID.
        if (connected && !string.IsNullOrEmpty(login))
        {
            if (globalJid != null)
            {
                globalUsers.Clear();
                xmppClient.LeaveRoom(globalJid.Node, login);
            }
            if (recruitJid != null)
            {
                recruitUsers.Clear();
                xmppClient.LeaveRoom(recruitJid.Node, login);
            }
            globalJid = (JId)(globalID + ChannelSuffix[(int)Channel.World] + environmentSuffix + globalIdDomainPrefix + domain);
            recruitJid = (JId)(globalID + ChannelSuffix[(int)Channel.Recruit] + environmentSuffix + globalIdDomainPrefix + domain);

            xmppClient.EnterRoom(globalJid.Node, "ROOM_PASSWORD", login);
            xmppClient.EnterRoom(recruitJid.Node, "ROOM_PASSWORD", login);
        }
    }

    [NotRenamed]
    public void RequestNumberOfUsers()
    {
        // The count is read when the job runs, not when it is queued.
        Job job = new Job(new Job.ExecuteDelegate(resultFromPrevJob =>
        {
            if (chatPanel != null)
                chatPanel.SetGuildUsersInternal(guildUsers.Count.ToString());
            return null;
        }));
        GameManager.Instance.JobsManager.AddJob(job);
    }

    [NotRenamed]
    public void DisconnectGuild()
    {
        if (connected && !string.IsNullOrEmpty(login))
        {
            // Clearing guildJid keeps OnConnected and OnMessage from using the old guild room.
            if ((xmppClient != null) && (guildJid != null))
            {
                xmppClient.LeaveRoom(guildJid.Node, login);
                guildUsers.Clear();
                guildJid = null;
            }
        }
    }

    [NotRenamed]
    public void Logout()
    {
        // Rooms are left only when connected, but the client is always closed and dropped, so the
        // next Login builds a new one.
        closing = true;
        if (connected && !string.IsNullOrEmpty(login))
        {
            if (xmppClient != null)
            {
                if (globalJid != null)
                {
                    xmppClient.LeaveRoom(globalJid.Node, login);
                }
                if (recruitJid != null)
                {
                    xmppClient.LeaveRoom(recruitJid.Node, login);
                }
                if (guildJid != null)
                {
                    xmppClient.LeaveRoom(guildJid.Node, login);
                }
            }
            globalJid = null;
            recruitJid = null;
            guildJid = null;
            connected = false;
        }
        if (xmppClient != null)
        {
            xmppClient.Close();
        }
        xmppClient = null;
    }
    
    void OnMessage(XMPPClient xmppClient, JId from, JId to, string type, string message, bool delayed)
    {
        // Filtering and routing happen when the job runs, so a message for a room left in the
        // meantime is dropped.
        Job job = new Job(new Job.ExecuteDelegate(resultFromPrevJob =>
        {
            if (chatPanel != null)
            {
                // Only non-empty groupchat messages with a sender nickname pass; the nickname is
                // shown as the author, and delayed marks history replayed after joining.
                if (!string.IsNullOrEmpty(message) && !string.IsNullOrEmpty(type) && type == "groupchat" && from != null && !string.IsNullOrEmpty(from.Resource))
                {
                    if (globalJid != null && globalJid.BareEquals(from))
                    {
                        chatPanel.OnMessageWorldInternal(from.Resource, message, delayed);
                    }
                    else if (guildJid != null && guildJid.BareEquals(from))
                    {
                        chatPanel.OnMessageGuildInternal(from.Resource, message, delayed);
                    }
                    else if (recruitJid != null && recruitJid.BareEquals(from))
                    {
                        chatPanel.OnMessageRecruitInternal(from.Resource, message, delayed);
                    }
                }
            }
            return null;
        }));
        job.JobPriority = JobPriority.High;
        GameManager.Instance.JobsManager.AddJob(job);
    }

    [NotRenamed]
    public void SendMessageWorld(string message)
    {
        SendMessage(message, Channel.World);
    }

    [NotRenamed]
    public void SendMessageRecruit(string message)
    {
        SendMessage(message, Channel.Recruit);
    }

    private void SendMessage(string message, Channel channel)
    {
        // Any channel other than Recruit goes to the world room.
        string node = channel == Channel.Recruit ? recruitJid.Node : globalJid.Node;
        xmppClient.SendRoomChatMessage(node, message);
    }

    [NotRenamed]
    public void SendMessageGuild(string message)
    {
        xmppClient.SendRoomChatMessage(guildJid.Node, message);
    }

    public void SendKeepAlive()
    {
        xmppClient.KeepAlive();
    }
    #endregion

    /// <summary>
    /// ChatClient is not a MonoBehaviour, so Unity never calls this; whoever owns it must call it
    /// to log out.
    /// </summary>
    public void OnDestroy()
    {
        Logout();
    }
}
