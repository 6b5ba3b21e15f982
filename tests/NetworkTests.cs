/*
 * Exercises the client's network layers from the bytes up: decoding length-prefixed packets, the
 * MessageCenter queue, the mapping of server message names onto typed UnityMessageGather messages,
 * and RequestGather's HTTP callbacks against a local HttpListener. Packet and Listen are the
 * shared helpers. Delivered messages only show up after Engine.Step or StepUntil advances frames,
 * so the tests step before they assert on anything that arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("World")]
    public class NetworkTests
    {
        /// <summary>
        /// Frames json as a four-byte length followed by its UTF-8 bytes. BitConverter gives host
        /// byte order, so on a little-endian host the reverse puts the most significant byte first.
        /// Example: the 34-byte countdown text with data 125 gets the header 00 00 00 22, which
        /// makes a 38-byte packet.
        /// </summary>
        static byte[] Packet(string json)
        {
            var body = Encoding.UTF8.GetBytes(json);
            var len = BitConverter.GetBytes(body.Length);
            Array.Reverse(len);
            return len.Concat(body).ToArray();
        }

        /// <summary>
        /// Registers a handler that appends each message delivered under name, and returns the list
        /// it fills so the caller can watch it grow while stepping.
        /// </summary>
        static List<UnityMessageBase> Listen(string name)
        {
            var got = new List<UnityMessageBase>();
            SingletonMonobehaviour<MessageCenter>.Instance.RegisterMessage(name, m => got.Add(m));
            return got;
        }

        [Fact]
        public void BinaryPacketsSplitOrJoinedAreDecodedAndDispatched()
        {
            var client = GameManager.Instance.networkClient;
            var got = Listen(UnityMessageGather.CountTime);
            var one = Packet("{\"message\":\"countdown\",\"data\":125}");
            // The first three bytes end inside the length header, so the decoder must keep them
            // until the rest arrives in the next call.
            client.ReceiveData(one, 0, 3);
            client.ReceiveData(one, 3, one.Length - 3);
            // Two whole packets in one buffer must come out as two messages, in order.
            var two = Packet("{\"message\":\"countdown\",\"data\":7}").Concat(Packet("{\"message\":\"countdown\",\"data\":8}")).ToArray();
            client.ReceiveData(two, 0, two.Length);
            Assert.True(Engine.StepUntil(() => got.Count == 3, 5));
            Assert.Equal(new[] { 125, 7, 8 }, got.Select(m => ((UnityMessageBase<int>)m).Data));

            // Read the way Packet writes lengths, this header declares 0x7F000000 bytes while only
            // two follow. The call must throw, and the whole packet sent after it must still
            // decode, so the failure leaves no partial bytes behind.
            var bad = new byte[] { 0x7f, 0, 0, 0, 1, 2 };
            Assert.Throws<Exception>(() => client.ReceiveData(bad, 0, bad.Length));
            client.ReceiveData(one, 0, one.Length);
            Assert.True(Engine.StepUntil(() => got.Count == 4, 5));
        }

        [Fact]
        public void MessageCenterDeliversToEveryListenerOnTheMainThread()
        {
            var center = SingletonMonobehaviour<MessageCenter>.Instance;
            int a = 0, b = 0;
            Action<UnityMessageBase> la = m => a++, lb = m => b++;
            center.RegisterMessage("c2test", la);
            center.RegisterMessage("c2test", lb);
            // SendMessage only queues the message, so neither listener runs before the next step,
            // and a name with no listeners is dropped without an exception.
            center.SendMessage(new UnityMessageBase { MessageName = "c2test" });
            center.SendMessage(new UnityMessageBase { MessageName = "c2unknown" });
            Assert.Equal(0, a);
            Engine.Step(1);
            Assert.Equal((1, 1), (a, b));
            center.UnRegisterMessage("c2test", la);
            center.SendMessage(new UnityMessageBase { MessageName = "c2test" });
            Engine.Step(1);
            Assert.Equal((1, 2), (a, b));
        }

        [Fact]
        public void DispatchMapsServerNamesAndTypesPayloads()
        {
            // The game's own handlers need a level; only the dispatch is under test here.
            GameManager.Instance.UnRegisterMessages();
            var events = Listen(UnityMessageGather.RandomEvent);
            var grid = Listen(UnityMessageGather.LossGrid);
            var ended = Listen(UnityMessageGather.LastGameEnded);
            var dispatch = new MessageDispatch();
            // Dispatch must map ramdomevent to the RandomEvent message, turn data 2 into
            // RandomEventType.EventBreak and carry ticker 9 as a long.
            dispatch.Dispatch(JsonConvert.DeserializeObject<NetMessage>("{\"message\":\"ramdomevent\",\"data\":2,\"ticker\":9}"));
            dispatch.Dispatch(JsonConvert.DeserializeObject<NetMessage>("{\"message\":\"lossgrid\",\"data\":{\"id\":3,\"loss_grid_num\":4}}"));
            dispatch.Dispatch(new NetMessage { message = "lastgameended" });
            // An unknown name must be ignored without throwing, and it must not reach any of the
            // three lists checked below.
            dispatch.Dispatch(new NetMessage { message = "nosuchmessage" });
            Engine.Step(1);
            // The handlers are restored before the asserts run, so a failing assert cannot leave
            // later tests in the collection without them.
            GameManager.Instance.RegisterMessages();
            var ev = Assert.IsType<UnityMessageBase<RandomEventType>>(Assert.Single(events));
            Assert.Equal((RandomEventType.EventBreak, 9L), (ev.Data, ev.Ticker));
            Assert.Equal(4, Assert.IsType<UnityMessageBase<LossGrid>>(Assert.Single(grid)).Data.loss_grid_num);
            Assert.Single(ended);
        }

        /// <summary>A local HTTP server: /ok answers 200 with the body, /err answers 500.</summary>
        static (HttpListener, string) Serve(string body)
        {
            int port = World.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Answers one request at a time until Stop makes GetContextAsync throw, which ends the
            // task. Both paths send the same body and differ only in status.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                    ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath.StartsWith("/ok") ? 200 : 500;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.OutputStream.Write(bytes);
                    ctx.Response.Close();
                }
            });
            return (listener, $"http://127.0.0.1:{port}");
        }

        [Fact]
        public void RequestGather_SuccessParsesData_FailGivesTheCode()
        {
            var (listener, url) = Serve("{\"teams\":[{\"team_id\":5,\"company_id\":\"ACME\",\"team_name\":\"Rockets\"}]}");
            try
            {
                var gather = new RequestGather();
                TeamInfo[] teams = null;
                var codes = new List<int>();
                // The base URL carries the path, so the request made by GetTeams starts with /ok
                // here and with /err below.
                gather.SetBaseUrl(url + "/ok");
                gather.GetTeams(t => teams = t, e => codes.Add(-1));
                gather.SetBaseUrl(url + "/err");
                gather.GetTeams(t => codes.Add(-2), e => codes.Add(e.code));
                // Nothing listens on a freshly freed port, so StartGame cannot connect, and the
                // test expects its error code to be 0.
                gather.SetBaseUrl($"http://127.0.0.1:{World.FreePort()}");
                gather.StartGame(() => codes.Add(-3), e => codes.Add(e.code));
                Assert.True(Engine.StepUntil(() => teams != null && codes.Count == 2, 10));
                Assert.Equal(("ACME", "Rockets", 5), (teams[0].companyName, teams[0].teamName, teams[0].teamid));
                // The codes are sorted because the 500 and the failed connection can finish in
                // either order. The negative sentinels make any wrong callback show up here.
                Assert.Equal(new[] { 0, 500 }, codes.OrderBy(c => c));
            }
            finally { listener.Stop(); }
        }
    }
}
