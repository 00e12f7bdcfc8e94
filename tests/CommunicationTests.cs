using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ControllerStandIn;
using MK500IODevices;
using StaticNames;
using Xunit;

namespace fallover.Tests
{
    /// <summary>
    /// SharpPcapHandler against the controller stand-in on the loopback device; needs root and
    /// libpcap. The tests of this class run one after another, as the stand-in holds its port.
    /// </summary>
    public class CommunicationTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own handler and
        /// empty lists.
        /// </summary>
        private readonly SharpPcapHandler handler = new SharpPcapHandler();
        /// <summary>
        /// The handler raises its events from its listener threads, so both lists are only touched
        /// under their own lock.
        /// </summary>
        private readonly List<string> found = new List<string>();
        private readonly List<string> events = new List<string>();

        public CommunicationTests()
        {
            handler.DefineDeviceId(handler.allDevicesIpAddresses.FindIndex(item => item.Value == "lo"));
            handler.onNewActiveCPU501Detected += (sender, key) => { lock (found) found.Add(key); };
            handler.onCPU501AnswerReceived += (sender, key) => Record("answer");
            handler.onWrongAnswerReceived += (sender, e) => Record("wrong");
            handler.TimeIsUp += (sender, e) => Record("timeout");
            handler.sendingNoWaitComand += (sender, e) => Record("nowait");
            handler.queueIsEmpty += (sender, e) => Record("empty");
        }

        private void Record(string name)
        {
            lock (events) events.Add(name);
        }

        /// <summary>
        /// This returns quietly when time runs out; the assertions that follow report the failure.
        /// It polls every 20 ms for at most 6 s.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int milliseconds = 6000)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < until)
            {
                Thread.Sleep(20);
            }
        }

        private string[] Events()
        {
            lock (events) return events.ToArray();
        }

        private CPU50x_LLDPDevice FindByIp()
        {
            Assert.True(handler.ReloadUdpDevice());
            handler.startUDPListener();
            handler.sendBroadcastMessage("127.0.0.1");
            WaitFor(() => found.Count > 0);
            Assert.Single(found);
            return handler.getCPU(found[0]);
        }

        private CPU50x_LLDPDevice Request(CPU50x_LLDPDevice cpu, string command, string expected)
        {
            // Clearing first leaves only this request's events, so the assertion below can match
            // them exactly.
            lock (events) events.Clear();
            handler.RequestEnqueue(cpu, command, OthersParameters.ANSWER_TIMEOUT);
            // "empty" is raised when the queue is drained, so it marks the end of the request.
            WaitFor(() => Events().Contains("empty"));
            Assert.Equal(new[] {expected, "empty"}, Events());
            return cpu;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ControllerIsFoundByIpWithEitherKey(bool newKey)
        {
            using (var controller = new Controller(newKey ? new[] {"--new-key"} : new string[0]))
            {
                controller.Start();
                var cpu = FindByIp();
                // A second reply from the same controller must not add a second key. The pause
                // gives that reply time to arrive before the count is checked.
                handler.sendBroadcastMessage("127.0.0.1");
                Thread.Sleep(500);
                handler.stopUDPListener();

                Assert.Single(found);
                Assert.True(cpu.useUdp);
                var row = cpu.createTableItem();
                Assert.Equal("CPU503", row.Name);
                Assert.Equal("127.0.0.1|0.0.0.0", row.ETH0);
                Assert.Equal("RESOURCE1", row.ResourceName);
                Assert.Equal("Да", row.PowerlinkSupport);
                Assert.Equal(found[0], row.Key);
            }
        }

        [Fact]
        public void RequestIsAnsweredAndCarriesThePrefix()
        {
            using (var controller = new Controller(new string[0]))
            {
                controller.Start();
                var cpu = FindByIp();
                var hash = PasswordManager.HashValue(cpu, "Abcdefgh12");

                Request(cpu, "set password " + hash, "answer");
                // Setting the password needs no prefix. The "set ntp" right after it is refused
                // until the hash is set as the prefix.
                Assert.Equal("ok", cpu.lastResponseFull);
                Request(cpu, "set ntp 10.0.0.1;10.0.0.2;", "answer");
                // A refused command still counts as an answer, not as a wrong one.
                Assert.Equal("fail", cpu.lastResponseFull);
                cpu.Prefix = hash;
                Request(cpu, "set ntp 10.0.0.1;10.0.0.2;", "answer");
                Assert.Equal("ok", cpu.lastResponseFull);
                Request(cpu, "get ntp;", "answer");
                handler.stopUDPListener();

                Assert.StartsWith("ntp;10.0.0.1;10.0.0.2;", cpu.lastResponseFull);
            }
        }

        [Fact]
        public void RequestStartsTheCaptureOfItsPath()
        {
            using (var controller = new Controller(new string[0]))
            {
                controller.Start();
                var cpu = FindByIp();
                foreach (var command in new[] {"get eth_count;", "get route_count;", "get ntp;"})
                {
                    // The listener is stopped before each request, so every answer shows that the
                    // request restarted the capture itself.
                    handler.stopUDPListener();
                    Request(cpu, command, "answer");
                    // This strips "get " and the ';', so "get eth_count;" must be answered by a
                    // reply starting "eth_count".
                    Assert.StartsWith(command.Substring(4).TrimEnd(';'), cpu.lastResponseFull);
                }

                handler.stopUDPListener();
            }
        }

        [Fact]
        public void PartitionedReplyIsAnsweredPartByPart()
        {
            using (var controller = new Controller(new[] {"--partition"}))
            {
                controller.Start();
                var cpu = FindByIp();
                var parts = new List<string>();
                // This handler is added after Record, so it runs after Record for each part.
                handler.onCPU501AnswerReceived += (sender, key) => parts.Add(handler.getCPU(key).lastResponseFull);
                handler.RequestEnqueue(cpu, "get apps_version;", OthersParameters.ANSWER_TIMEOUT);
                WaitFor(() => Events().Contains("empty"));
                handler.stopUDPListener();

                Assert.True(cpu.PartitionSupport);
                Assert.True(parts.Count > 1);
                Assert.Equal(Enumerable.Repeat("answer", parts.Count).Append("empty"), Events());
                // Each part reads "index:total:payload". The split stops at three pieces so that
                // colons inside the payload are kept.
                var payloads = parts.Select(part => part.Split(new[] {':'}, 3)).ToList();
                var reply = string.Concat(payloads.Select(part => part[2]));
                // The parts arrive in order and are numbered from 1.
                Assert.Equal(Enumerable.Range(1, parts.Count).Select(part => part.ToString()), payloads.Select(part => part[0]));
                // Every part carries the length of the whole joined reply, not its own length.
                Assert.All(payloads, part => Assert.Equal(reply.Length.ToString(), part[1]));
                Assert.StartsWith("apps_version;1.2.0.0;", reply);
            }
        }

        [Fact]
        public void QueueGoesOnWhenAnAnswerHandlerThrows()
        {
            using (var controller = new Controller(new string[0]))
            {
                controller.Start();
                var cpu = FindByIp();
                // Record was subscribed earlier, so it still logs each answer before this handler
                // throws. The queue must still go on to the second request and to "empty".
                handler.onCPU501AnswerReceived += (sender, key) => throw new InvalidOperationException();
                handler.RequestEnqueue(cpu, "get eth_count;", OthersParameters.ANSWER_TIMEOUT);
                handler.RequestEnqueue(cpu, "get ntp;", OthersParameters.ANSWER_TIMEOUT);
                WaitFor(() => Events().Contains("empty"));
                handler.stopUDPListener();

                Assert.Equal(new[] {"answer", "answer", "empty"}, Events());
            }
        }

        [Fact]
        public void ReplyThatAnswersAnotherRequestIsWrong()
        {
            using (var controller = new Controller(new string[0]))
            {
                controller.Start();
                var cpu = Request(FindByIp(), "get no_such_key;", "wrong");
                handler.stopUDPListener();

                Assert.Equal("fail", cpu.lastResponseFull);
            }
        }

        [Fact]
        public void UnansweredRequestsTimeOutAndTheQueueGoesOn()
        {
            CPU50x_LLDPDevice cpu;
            using (var controller = new Controller(new string[0]))
            {
                controller.Start();
                cpu = FindByIp();
            }

            handler.RequestEnqueue(cpu, "get ntp;", 300);
            handler.RequestEnqueue(cpu, "get currentdt;", 300);
            WaitFor(() => Events().Contains("empty"));
            handler.stopUDPListener();

            Assert.Equal(new[] {"timeout", "timeout", "empty"}, Events());
        }

        [Fact]
        public void NoWaitCommandIsNotAwaited()
        {
            using (var controller = new Controller(new string[0]))
            {
                controller.Start();
                var cpu = FindByIp();
                // A command without a trailing ';' is sent without waiting for a reply.
                handler.RequestEnqueue(cpu, "apply netconfig", 300);
                WaitFor(() => Events().Contains("empty"));
                // The sleep outlasts the 300 ms timeout, so a timeout raised late would still show
                // up in the events.
                Thread.Sleep(500);
                handler.stopUDPListener();

                Assert.Equal(new[] {"nowait", "empty"}, Events());
                Assert.Equal("apply netconfig", cpu.lastRequest);
            }
        }

        [Fact]
        public void ControllerIsFoundByLldpAndAnswersOverAcp()
        {
            using (var controller = new Controller(new[] {"--pcap", "lo"}))
            {
                controller.Start();
                Assert.True(handler.ReloadLldpDevice());
                Assert.True(handler.ReloadAcpDevice());
                handler.startLLDPListener();
                handler.startACPListener();
                WaitFor(() => found.Count > 0);
                var cpu = handler.getCPU(found.Single());
                Request(cpu, "get eth_count;", "answer");
                handler.stopLLDPListener();
                handler.stopACPListener();

                Assert.False(cpu.useUdp);
                // The key is the MAC as hex without separators, followed by the management IP:
                // 02-00-00-05-03-01 and 127.0.0.1.
                Assert.Equal("020000050301127.0.0.1", cpu.tableKey);
                Assert.Equal("eth_count;3", cpu.lastResponseFull);
            }
        }
    }
}
