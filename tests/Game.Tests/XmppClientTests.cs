using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;
using ZenbeRio;

namespace Game.Tests
{
	public class XmppClientTests
	{
		/// <summary>
		/// Holds what the callbacks report, so the test thread can wait with a timeout until a
		/// callback arrives.
		/// </summary>
		class Events
		{
			public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();
			public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
			public readonly BlockingCollection<string> Presences = new BlockingCollection<string>();
			public readonly BlockingCollection<Exception> Errors = new BlockingCollection<Exception>();
			public JId Jid;
		}

		/// <summary>
		/// Handlers are attached before the client is built, because building the client starts the
		/// connection.
		/// </summary>
		static XMPPClient Connect(string user, string password, string host, bool anonymous, Events events)
		{
			var configuration = new XMPPClientConfiguration
			{
				Host = "127.0.0.1",
				UserName = user,
				Password = password,
				VirtualHost = host,
				MucVirtualHost = "conference.chat.example",
				UseAnonymousAuthorization = anonymous
			};
			configuration.Connected += (c, jid) => { events.Jid = jid; events.Connected.Set(); };
			// Stored as "type from message", the same layout the groupchat assertion below
			// matches.
			configuration.MessageReceived += (c, from, to, type, message, delayed) => events.Messages.Add(type + " " + from + " " + message);
			// Stored as "from type", so "/bob " matches the room JID whose resource is bob.
			configuration.PresenceReceived += (c, from, to, type) => events.Presences.Add(from + " " + type);
			configuration.ErrorOccured += (c, e) => events.Errors.Add(e);
			return new XMPPClient(configuration);
		}

		[Fact]
		public void ClientsLogInEnterARoomAndExchangeAMessage()
		{
			var alice = new Events();
			var bob = new Events();
			XMPPClient a = Connect("tester", "secret", "localhost", false, alice);
			// An anonymous login has the server choose the node, so only bob's domain is checked.
			XMPPClient b = Connect("guest", string.Empty, "chat.example", true, bob);
			try
			{
				Assert.True(alice.Connected.Wait(10000), "PLAIN login and bind");
				Assert.True(bob.Connected.Wait(10000), "ANONYMOUS login and bind");
				Assert.Equal("tester", alice.Jid.Node);
				Assert.Equal("localhost", alice.Jid.Domain);
				Assert.False(string.IsNullOrEmpty(alice.Jid.Resource));
				Assert.Equal("chat.example", bob.Jid.Domain);

				// The "N" format gives 32 hex digits, so each run joins a fresh room.
				string room = "lobby" + Guid.NewGuid().ToString("N");
				// one after the other: the client may hold the last stanza of a burst until more data comes
				b.EnterRoom(room, "bob");
				Assert.True(WaitFor(bob.Presences, "/bob "), "bob is in the room");
				a.EnterRoom(room, "alice");
				Assert.True(WaitFor(bob.Presences, "/alice "), "bob sees alice enter");

				a.SendRoomChatMessage(room, "hello <all> & more");
				Assert.True(WaitFor(bob.Messages, "groupchat " + room + "@conference.chat.example/alice hello <all> & more"));
				Assert.Empty(alice.Errors);
				Assert.Empty(bob.Errors);
			}
			finally
			{
				a.Close();
				b.Close();
			}
		}

		[Fact]
		public void WrongPasswordNeverConnects()
		{
			var events = new Events();
			XMPPClient client = Connect("tester", "wrong", "localhost", false, events);
			try
			{
				// the server answers <failure/>, which the client does not act on: it stays unbound
				Assert.False(events.Connected.Wait(3000));
			}
			finally
			{
				client.Close();
			}
		}

		[Fact]
		public void UnreachableServerEndsInTheErrorPath()
		{
			var events = new Events();
			// Port 1 is expected to refuse the connection.
			var configuration = new XMPPClientConfiguration { Host = "127.0.0.1", Port = 1, UserName = "tester", VirtualHost = "localhost" };
			configuration.ErrorOccured += (c, e) => events.Errors.Add(e);
			XMPPClient client = new XMPPClient(configuration);
			Assert.True(events.Errors.TryTake(out Exception error, 10000));
			Assert.IsType<XMPPClientConnectException>(error);
			Assert.False(client.Connected);
		}

		/// <summary>
		/// Polls every 200 ms for up to 10 seconds. Entries that don't match are consumed and
		/// discarded, so a later wait cannot find them.
		/// </summary>
		static bool WaitFor(BlockingCollection<string> items, string expected)
		{
			var deadline = DateTime.UtcNow.AddSeconds(10);
			while (DateTime.UtcNow < deadline)
				if (items.TryTake(out string item, 200) && item.Contains(expected))
					return true;
			return false;
		}
	}
}
