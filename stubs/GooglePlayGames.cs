// Stand-in for Google Play Games: sign-in (local, no server), real-time rooms, invitations and the leaderboard, which
// keeps the scores reported to it. Two programs on this machine meet in a room on 127.0.0.1, port GPG_PORT (default
// 26100): the first in opens it by listening, the second connects; each message goes over TCP as a frame, a 4-byte
// little-endian length and the bytes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace GooglePlayGames
{
    public static class PlayGamesPlatform
    {
        public static bool IsAuthenticated { get; private set; }
        public static void Authenticate() { IsAuthenticated = true; }
        public static void SignOut() { IsAuthenticated = false; }
    }

    public static class Leaderboard
    {
        static readonly List<int> scores = new List<int>();
        public static void ReportScore(int score) { scores.Add(score); scores.Sort((a, b) => b - a); }
        public static List<int> LoadScores() { return new List<int>(scores); }
    }

    /// <summary>A room of two programs. Nothing in it blocks: its owner polls it, e.g. each frame.</summary>
    public class Room
    {
        TcpListener listener;
        TcpClient client;

        public bool IsOpener { get { return listener != null; } }
        static int Port { get { return int.Parse(Environment.GetEnvironmentVariable("GPG_PORT") ?? "26100"); } }

        /// <summary>Joins the room that another program opened; null where there is none.</summary>
        public static Room AcceptInvitation()
        {
            TcpClient c = new TcpClient();
            try { c.Connect(IPAddress.Loopback, Port); }
            catch (SocketException) { c.Dispose(); return null; }
            c.NoDelay = true;
            return new Room { client = c };
        }

        /// <summary>Joins the room that another program opened, else opens one.</summary>
        public static Room CreateQuickGame()
        {
            Room room = AcceptInvitation() ?? new Room { listener = new TcpListener(IPAddress.Loopback, Port) };
            try { if (room.IsOpener) room.listener.Start(1); }
            catch (SocketException) { return AcceptInvitation(); } // the other program opened it meanwhile
            return room;
        }

        /// <summary>True while the other program is in; the opener lets it in here.</summary>
        public bool IsConnected()
        {
            if (client == null && listener.Pending())
            {
                client = listener.AcceptTcpClient();
                client.NoDelay = true;
                listener.Stop();
            }
            return client != null && !(client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0);
        }

        public void Send(byte[] data)
        {
            byte[] frame = new byte[4 + data.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, data.Length);
            data.CopyTo(frame, 4);
            try { client.GetStream().Write(frame, 0, frame.Length); }
            catch (IOException) { } // the other has left: IsConnected tells
        }

        /// <summary>The next message from the other program, once its frame has come (whole, on loopback).</summary>
        public bool TryReceive(out byte[] data)
        {
            BinaryReader reader = new BinaryReader(client.GetStream());
            data = client.Available < 4 ? null : reader.ReadBytes(reader.ReadInt32());
            return data != null;
        }

        public void Leave()
        {
            if (client != null) client.Close();
            if (listener != null) listener.Stop();
        }
    }
}
