// Stand-in for the console's network session services (system link, player match and local
// sessions, and the packets sent through them). It is a plain stand-in that works inside this
// process only: every session created is findable by any other console made in the process, and a
// packet is handed straight to the receiving gamer's queue.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local, SystemLink, PlayerMatch
    }

    public enum NetworkSessionState
    {
        Lobby, Ended
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut, HostEndedSession, Disconnected
    }

    public enum SendDataOptions
    {
        None, Reliable, InOrder, ReliableInOrder
    }

    /// <summary>Accepted by Create and Find, and ignored.</summary>
    public class NetworkSessionProperties
    {
    }

    /// <summary>One gamer in a shared session, as every console sees it.</summary>
    internal class SessionMember
    {
        internal byte Id;
        internal SignedInGamer SignedInGamer;
        internal bool Left;
        internal Queue<KeyValuePair<SessionMember, byte[]>> Inbox =
            new Queue<KeyValuePair<SessionMember, byte[]>>();
    }

    /// <summary>A session shared by the consoles of this process.</summary>
    internal class SharedSession
    {
        internal NetworkSessionType Type;
        internal int MaxGamers;
        internal List<SessionMember> Members = new List<SessionMember>();
        internal SessionMember Host;
        internal bool Ended;
        internal NetworkSessionEndReason EndReason;
        internal bool AllowHostMigration;
        internal int NextId;

        internal bool IsOpenTo(NetworkSessionType type, IEnumerable<SignedInGamer> gamers)
        {
            if (Ended || Type != type || Members.Count >= MaxGamers)
            {
                return false;
            }
            foreach (SignedInGamer gamer in gamers)
            {
                if (Members.Exists(m => m.SignedInGamer == gamer))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>One console's view of a session.</summary>
    public class NetworkSession : IDisposable
    {
        // Every open session in the process; a session leaves it when it ends or empties.
        private static readonly List<SharedSession> sessions = new List<SharedSession>();

        private readonly SharedSession shared;
        private readonly Dictionary<SessionMember, NetworkGamer> gamers =
            new Dictionary<SessionMember, NetworkGamer>();
        private readonly HashSet<SessionMember> announced = new HashSet<SessionMember>();
        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private SessionMember knownHost;
        private bool endAnnounced;
        private bool disposed;

        private NetworkSession(SharedSession shared, IEnumerable<SignedInGamer> localGamers)
        {
            this.shared = shared;
            foreach (SignedInGamer gamer in localGamers)
            {
                AddLocalGamer(gamer);
            }
            knownHost = shared.Host;
        }

#pragma warning disable 67 // Nothing in this stand-in sends invites.
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
#pragma warning restore 67

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>The gamers this view has announced and not yet dropped.</summary>
        public ReadOnlyCollection<NetworkGamer> AllGamers
        {
            get { return allGamers.AsReadOnly(); }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers
        {
            get { return localGamers.AsReadOnly(); }
        }

        public int MaxGamers { get { return shared.MaxGamers; } }

        public NetworkSessionState SessionState
        {
            get { return shared.Ended ? NetworkSessionState.Ended : NetworkSessionState.Lobby; }
        }

        public bool AllowHostMigration
        {
            get { return shared.AllowHostMigration; }
            set { shared.AllowHostMigration = value; }
        }

        public bool AllowJoinInProgress { get; set; }

        internal SharedSession Shared { get { return shared; } }

        /// <summary>Opens a session hosted by the first of the gamers.</summary>
        public static NetworkSession Create(NetworkSessionType sessionType,
            IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots,
            NetworkSessionProperties sessionProperties)
        {
            SharedSession session = new SharedSession();
            session.Type = sessionType;
            session.MaxGamers = maxGamers;
            NetworkSession view = new NetworkSession(session, localGamers);
            sessions.Add(session);
            return view;
        }

        /// <summary>Open, not full sessions of the type that none of the gamers is in.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType,
            IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            List<SignedInGamer> joining = new List<SignedInGamer>(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (SharedSession session in sessions)
            {
                if (session.IsOpenTo(sessionType, joining))
                {
                    found.Add(new AvailableNetworkSession(session, joining));
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Joins with the gamers that were given to Find.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            return new NetworkSession(availableSession.Session, availableSession.Gamers);
        }

        /// <summary>Joins the newest open player-match session the gamers are not in.</summary>
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            List<SignedInGamer> joining = new List<SignedInGamer>(localGamers);
            for (int i = sessions.Count - 1; i >= 0; i--)
            {
                if (sessions[i].IsOpenTo(NetworkSessionType.PlayerMatch, joining))
                {
                    return new NetworkSession(sessions[i], joining);
                }
            }
            throw new InvalidOperationException("There is no session to join.");
        }

        public void AddLocalGamer(SignedInGamer gamer)
        {
            if (shared.Members.Count >= shared.MaxGamers)
            {
                throw new InvalidOperationException("The session is full.");
            }
            SessionMember member = new SessionMember();
            member.Id = (byte)shared.NextId++;
            member.SignedInGamer = gamer;
            shared.Members.Add(member);
            if (shared.Host == null)
            {
                shared.Host = member;
            }
            LocalNetworkGamer local = new LocalNetworkGamer(this, member);
            gamers.Add(member, local);
            localGamers.Add(local);
        }

        /// <summary>
        /// Drops the gamers that have left, then raises GamerJoined for every gamer not yet
        /// announced, HostChanged if the host changed, and SessionEnded if the session ended.
        /// </summary>
        public void Update()
        {
            allGamers.RemoveAll(g => g.Member.Left);
            foreach (SessionMember member in shared.Members.ToArray())
            {
                if (announced.Add(member))
                {
                    NetworkGamer gamer = GamerFor(member);
                    allGamers.Add(gamer);
                    GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer));
                }
            }
            if (shared.Host != knownHost)
            {
                knownHost = shared.Host;
                HostChanged?.Invoke(this, new HostChangedEventArgs());
            }
            if (shared.Ended && !endAnnounced)
            {
                endAnnounced = true;
                SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs(shared.EndReason));
            }
        }

        /// <summary>
        /// Takes this view's gamers out of the session. A leaving host hands over to the next
        /// gamer when host migration is on; otherwise the session ends for everyone.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            bool hostLeft = false;
            foreach (LocalNetworkGamer local in localGamers)
            {
                local.Member.Left = true;
                shared.Members.Remove(local.Member);
                hostLeft |= shared.Host == local.Member;
            }
            if (shared.Members.Count == 0)
            {
                sessions.Remove(shared);
            }
            else if (hostLeft && shared.AllowHostMigration)
            {
                shared.Host = shared.Members[0];
            }
            else if (hostLeft)
            {
                shared.Ended = true;
                shared.EndReason = NetworkSessionEndReason.HostEndedSession;
                sessions.Remove(shared);
            }
        }

        /// <summary>This view's gamer object for a member, made when first needed.</summary>
        internal NetworkGamer GamerFor(SessionMember member)
        {
            NetworkGamer gamer;
            if (!gamers.TryGetValue(member, out gamer))
            {
                gamer = new NetworkGamer(this, member);
                gamers.Add(member, gamer);
            }
            return gamer;
        }
    }

    /// <summary>A session found by Find, remembering the gamers that looked for it.</summary>
    public class AvailableNetworkSession
    {
        internal readonly SharedSession Session;
        internal readonly List<SignedInGamer> Gamers;

        internal AvailableNetworkSession(SharedSession session, List<SignedInGamer> gamers)
        {
            Session = session;
            Gamers = gamers;
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>,
        IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A gamer in the session, as one console's view sees it.</summary>
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession Session;
        internal readonly SessionMember Member;

        internal NetworkGamer(NetworkSession session, SessionMember member)
            : base(member.SignedInGamer.Gamertag)
        {
            Session = session;
            Member = member;
        }

        public byte Id { get { return Member.Id; } }
        public bool IsLocal { get { return this is LocalNetworkGamer; } }
        public bool IsHost { get { return Session.Shared.Host == Member; } }
        public bool HasLeftSession { get { return Member.Left; } }
        public bool HasVoice { get { return false; } }
        public bool IsTalking { get { return false; } }
    }

    /// <summary>A gamer of this console, who sends and receives the packets.</summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(NetworkSession session, SessionMember member)
            : base(session, member)
        {
        }

        public SignedInGamer SignedInGamer { get { return Member.SignedInGamer; } }
        public bool IsDataAvailable { get { return Member.Inbox.Count > 0; } }

        /// <summary>Gives every gamer in the session, its own console's too, a copy.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] packet = data.TakeBytes();
            foreach (SessionMember member in Session.Shared.Members)
            {
                member.Inbox.Enqueue(new KeyValuePair<SessionMember, byte[]>(Member, packet));
            }
        }

        /// <summary>Gives one gamer a copy of the packet.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] packet = data.TakeBytes();
            recipient.Member.Inbox.Enqueue(new KeyValuePair<SessionMember, byte[]>(Member, packet));
        }

        /// <summary>Loads the reader with the next packet; returns its byte count.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<SessionMember, byte[]> packet = Member.Inbox.Dequeue();
            sender = Session.GamerFor(packet.Key);
            data.Load(packet.Value);
            return packet.Value.Length;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        /// <summary>Returns the bytes written so far and empties the writer.</summary>
        internal byte[] TakeBytes()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            return new Vector2(x, y);
        }

        /// <summary>Replaces the reader's contents with a packet, positioned at 0.</summary>
        internal void Load(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class HostChangedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }
}
