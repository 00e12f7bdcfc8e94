/*
 * Finds controllers on the network and exchanges requests and replies with them, using three pcap
 * captures opened on the one interface that DefineDeviceId selects. LLDP frames give each
 * controller's MAC and IP. A handshake then goes to that MAC, and a valid reply is stored in the
 * device table and announced once per search. Requests are queued by RequestEnqueue and sent one
 * by one from the timer's CheckQueue. ReplyArrived matches each reply to the one awaited request,
 * raises the answer events and releases the request for the next tick. The devices, announced and
 * acpIps collections share lock(devices), and the request queue state shares queueLock, because
 * capture threads, timer threads and the caller all reach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using MK500IODevices;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;
using StaticNames;
using Timer = System.Timers.Timer;

namespace fallover
{
    /// <summary>
    /// The program's link to the controllers. Controllers are found by their LLDP frames or by a
    /// handshake sent to an IP address, and each is then spoken to over its own path: raw Ethernet
    /// frames of ACP_ETHER_TYPE to and from its MAC, or UDP datagrams to ACP_UDP_PORT of its IP,
    /// whose replies are captured so that their source MAC is known. Requests go out one at a time
    /// from a queue, Blowfish-CBC encrypted and base64 encoded, each behind the controller's prefix
    /// in a field of KEY_LEN characters; sending starts the capture of the controller's path. Events
    /// are raised on the capture and timer threads.
    /// </summary>
    public class SharpPcapHandler
    {
        /// <summary>
        /// Serves as the EtherType of the frames that are sent and as the protocol in the ACP
        /// capture filter, where interpolation writes it as a decimal number.
        /// </summary>
        public const ushort ACP_ETHER_TYPE = 0x88B5;
        /// <summary>
        /// Datagrams are sent to this port, and the UDP capture keeps only packets whose source
        /// port is this one, which are the controllers' replies.
        /// </summary>
        public const int ACP_UDP_PORT = 5050;
        private const int READ_TIMEOUT = 100;
        private const string LLDP_FILTER = "ether proto 0x88cc";
        /// <summary>
        /// Six bytes of destination MAC, six of source MAC and two of EtherType, skipped to reach
        /// the frame's payload.
        /// </summary>
        private const int ETHERNET_HEADER_LENGTH = 14;

        public event EventHandler<string> onNewActiveCPU501Detected;
        public event EventHandler<string> onCPU501AnswerReceived;
        public event EventHandler onWrongAnswerReceived;
        public event EventHandler TimeIsUp;
        public event EventHandler sendingNoWaitComand;
        public event EventHandler queueIsEmpty;

        /// <summary>
        /// Built once in the constructor; the index given to DefineDeviceId is a position in this
        /// list.
        /// </summary>
        public List<ComboboxItem> allDevicesIpAddresses { get; }
        /// <summary>
        /// Set by the first failed SendFrame so that the reload and retry happen once; clearing it
        /// allows another retry.
        /// </summary>
        public bool triedToReloadPcapDevices;
        public bool udpCommunicatorStarts
        {
            get
            {
                return udpDevice?.Started == true;
            }
        }
        /// <summary>
        /// While false, queued requests wait; the one awaited is still answered.
        /// </summary>
        public bool queueIsReady = true;

        /// <summary>
        /// Deadline is set only when the request is sent and awaited. Answered blocks a second
        /// reply while one is handled. Received sums the payload characters of a partitioned reply.
        /// </summary>
        private class Request
        {
            public CPU50x_LLDPDevice Cpu;
            public string Command;
            public int Timeout;
            public DateTime Deadline;
            public bool Answered;
            public int Received;
        }

        private readonly LogWriter logger = LogWriter.SingletonPoint;
        /// <summary>
        /// Used only to send; replies are taken from the UDP capture rather than read from this
        /// client.
        /// </summary>
        private readonly UdpClient udpClient = new UdpClient();
        private readonly Timer queueTimer = new Timer(OthersParameters.QUEUE_CHECKING_TIMER_TICK);
        private readonly object queueLock = new object();
        private readonly Queue<Request> queue = new Queue<Request>();
        /// <summary>
        /// The one request sent and waiting for its reply or its deadline; while it is set, nothing
        /// else is sent.
        /// </summary>
        private Request awaited;
        /// <summary>
        /// Set when a request is dequeued and cleared when the queue is found empty, so
        /// queueIsEmpty is raised once per run of requests.
        /// </summary>
        private bool queueBusy;
        /// <summary>
        /// Keyed by tableKey; this dictionary also serves as the lock object for announced and
        /// acpIps.
        /// </summary>
        private readonly Dictionary<string, CPU50x_LLDPDevice> devices = new Dictionary<string, CPU50x_LLDPDevice>();
        private readonly HashSet<string> announced = new HashSet<string>();
        /// <summary>
        /// IP read from a controller's LLDP frame, keyed by its MAC, because an ACP handshake reply
        /// reaches us only with a MAC.
        /// </summary>
        private readonly Dictionary<PhysicalAddress, string> acpIps = new Dictionary<PhysicalAddress, string>();
        private LibPcapLiveDevice lldpDevice, acpDevice, udpDevice;
        private string deviceName;

        public SharpPcapHandler()
        {
            // Shows the description, or the name when there is none, followed by the first IPv4
            // address. When no IPv4 address exists, FirstOrDefault yields null and nothing follows
            // the space.
            allDevicesIpAddresses = LibPcapLiveDeviceList.Instance.Select(device => new ComboboxItem
            {
                Text = (string.IsNullOrEmpty(device.Description) ? device.Name : device.Description) + " " +
                       device.Addresses.Select(address => address.Addr?.ipAddress)
                           .FirstOrDefault(ip => ip?.AddressFamily == AddressFamily.InterNetwork),
                Value = device.Name
            }).ToList();
            // While started, the timer calls CheckQueue on a pool thread at every
            // QUEUE_CHECKING_TIMER_TICK milliseconds.
            queueTimer.Elapsed += (sender, e) => CheckQueue();
        }

        public void DefineDeviceId(int index)
        {
            // This must be called before any Reload or start call, since deviceName is the key
            // that opens the pcap device.
            deviceName = allDevicesIpAddresses[index].Value;
        }

        public bool ReloadLldpDevice()
        {
            return Reload(ref lldpDevice, LLDP_FILTER, LldpPacketArrived);
        }

        public bool ReloadAcpDevice()
        {
            return Reload(ref acpDevice, $"ether proto {ACP_ETHER_TYPE}", AcpPacketArrived);
        }

        public bool ReloadUdpDevice()
        {
            return Reload(ref udpDevice, $"udp src port {ACP_UDP_PORT}", UdpPacketArrived);
        }

        /// <summary>
        /// Closes the old device and opens a new one by name from a freshly built device list. Any
        /// failure lands in the catch and leaves the field null. A reloaded device is not capturing
        /// until a start method is called.
        /// </summary>
        private bool Reload(ref LibPcapLiveDevice device, string filter, PacketArrivalEventHandler handler)
        {
            try
            {
                StopCapture(device);
                device?.Close();
                device = null;
                var opened = LibPcapLiveDeviceList.New()[deviceName];
                opened.Open(new DeviceConfiguration
                    {Mode = DeviceModes.Promiscuous, ReadTimeout = READ_TIMEOUT, Immediate = true});
                opened.Filter = filter;
                // Exceptions thrown by a handler are logged here, so one bad packet does not leave
                // the capture callback.
                opened.OnPacketArrival += (sender, e) =>
                {
                    try
                    {
                        handler(sender, e);
                    }
                    catch (Exception ex)
                    {
                        logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                    }
                };
                // The field is assigned only after opening and setting the filter both succeed.
                device = opened;
                return true;
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, $"Can't open pcap device {deviceName} with filter \"{filter}\".");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// A search starts here: each controller found is announced again, once.
        /// </summary>
        public void startLLDPListener()
        {
            lock (devices)
            {
                // Only the announced set is cleared; the controllers already stored in devices
                // stay in the table.
                announced.Clear();
            }
            StartCapture(ref lldpDevice, ReloadLldpDevice);
        }

        public void stopLLDPListener()
        {
            StopCapture(lldpDevice);
        }

        public void startACPListener()
        {
            StartCapture(ref acpDevice, ReloadAcpDevice);
        }

        public void stopACPListener()
        {
            StopCapture(acpDevice);
        }

        public void startUDPListener()
        {
            StartCapture(ref udpDevice, ReloadUdpDevice);
        }

        public void stopUDPListener()
        {
            StopCapture(udpDevice);
        }

        private static void StartCapture(ref LibPcapLiveDevice device, Func<bool> reload)
        {
            // The ref aliases the field that reload assigns. For example, after ReloadAcpDevice
            // succeeds, device is the newly opened acpDevice, and that is the device whose capture
            // starts.
            if (device?.Started != true && reload())
            {
                device.StartCapture();
            }
        }

        private static void StopCapture(LibPcapLiveDevice device)
        {
            if (device != null && device.Started)
            {
                device.StopCapture();
            }
        }

        /// <summary>
        /// Asks the controller at this MAC for its identity over the ACP path; the reply is keyed
        /// by this MAC and IP.
        /// </summary>
        public void sendBroadcastMessage(PhysicalAddress mac, string ip)
        {
            lock (devices)
            {
                // The IP is stored before sending, so that a reply arriving on the capture thread
                // finds it.
                acpIps[mac] = ip;
            }
            SendFrame(mac, Encoding.ASCII.GetBytes(GlobalCommands.CMD_ACP_HANDSHAKE));
        }

        /// <summary>
        /// Asks the controller at this IP address for its identity over UDP.
        /// </summary>
        public void sendBroadcastMessage(string ip)
        {
            // IPAddress.Parse throws a FormatException on text it cannot parse, and that exception
            // is not caught here.
            SendDatagram(IPAddress.Parse(ip), Encoding.ASCII.GetBytes(GlobalCommands.CMD_ACP_HANDSHAKE));
        }

        public CPU50x_LLDPDevice getCPU(string key)
        {
            lock (devices)
            {
                return devices.TryGetValue(key, out var cpu) ? cpu : null;
            }
        }

        public void sendEncryptedMessage(CPU50x_LLDPDevice cpu, string command, string arguments)
        {
            // The prefix is padded with spaces to KEY_LEN characters and then followed by the
            // command and arguments. PadRight never shortens a prefix that is longer than KEY_LEN.
            var plain = Encoding.UTF8.GetBytes(cpu.Prefix.PadRight(OthersParameters.KEY_LEN) + command + arguments);
            var payload = Encoding.ASCII.GetBytes(Convert.ToBase64String(cpu.blowfishCrypter.Encrypt_CBC(plain)));
            // The matching capture is started before sending, so that the reply is not missed.
            if (cpu.useUdp)
            {
                startUDPListener();
                SendDatagram(cpu.IP, payload);
            }
            else
            {
                startACPListener();
                SendFrame(cpu.MAC, payload);
            }
        }

        private void SendDatagram(IPAddress ip, byte[] payload)
        {
            try
            {
                // Send errors are logged and swallowed, and no retry is made.
                udpClient.Send(payload, payload.Length, new IPEndPoint(ip, ACP_UDP_PORT));
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, $"Can't send to {ip}.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
            }
        }

        /// <summary>
        /// A failed send reloads the devices and tries once more, until the flag is cleared.
        /// </summary>
        private void SendFrame(PhysicalAddress mac, byte[] payload)
        {
            try
            {
                // The device is opened here if needed but not started; sending does not need a
                // running capture.
                if (acpDevice == null)
                {
                    ReloadAcpDevice();
                }

                acpDevice.SendPacket(new EthernetPacket(acpDevice.MacAddress ?? new PhysicalAddress(new byte[6]), mac,
                    (EthernetType) ACP_ETHER_TYPE) {PayloadData = payload});
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.None, $"Can't send to {mac}.");
                logger.LogWrite(LogWriter.logLevel.Testing, ex.ToString());
                // All three devices are reopened and the frame is sent once more. The flag is set
                // first, so the nested call cannot retry again. The reopened captures stay stopped
                // until they are started again.
                if (!triedToReloadPcapDevices)
                {
                    triedToReloadPcapDevices = true;
                    if (ReloadLldpDevice() && ReloadAcpDevice() && ReloadUdpDevice())
                    {
                        SendFrame(mac, payload);
                    }
                }
            }
        }

        private void LldpPacketArrived(object sender, PacketCapture e)
        {
            var raw = e.GetPacket();
            var mac = ((EthernetPacket) raw.GetPacket()).SourceHardwareAddress;
            // Everything after the Ethernet header is handed to the device constructor, which
            // decides IsValid.
            var lldp = new CPU50x_LLDPDevice(raw.Data.SubArray(ETHERNET_HEADER_LENGTH, raw.Data.Length - ETHERNET_HEADER_LENGTH), mac, false);
            if (!lldp.IsValid)
            {
                return;
            }

            lock (devices)
            {
                // A controller not yet announced gets a handshake for every LLDP frame it sends,
                // until its reply is announced.
                if (announced.Contains(lldp.tableKey))
                {
                    return;
                }
            }
            sendBroadcastMessage(mac, lldp.IP.ToString());
        }

        private void AcpPacketArrived(object sender, PacketCapture e)
        {
            var raw = e.GetPacket();
            var mac = ((EthernetPacket) raw.GetPacket()).SourceHardwareAddress;
            // Trailing zero bytes are removed, such as the padding that fills short frames up to
            // the Ethernet minimum length.
            var text = Encoding.ASCII.GetString(raw.Data, ETHERNET_HEADER_LENGTH, raw.Data.Length - ETHERNET_HEADER_LENGTH).TrimEnd('\0');
            if (IsHandshakeReply(text))
            {
                string ip;
                lock (devices)
                {
                    acpIps.TryGetValue(mac, out ip);
                }
                // A handshake reply from a MAC that was never sent a handshake has no IP and is
                // dropped.
                if (ip != null)
                {
                    HandshakeReplyArrived(mac, IPAddress.Parse(ip), text, false);
                }
            }
            else
            {
                ReplyArrived(text, cpu => !cpu.useUdp && mac.Equals(cpu.MAC));
            }
        }

        private void UdpPacketArrived(object sender, PacketCapture e)
        {
            var packet = e.GetPacket().GetPacket();
            var ip = packet.Extract<IPv4Packet>();
            var udp = packet.Extract<UdpPacket>();
            // Packets that are not IPv4 and UDP are dropped.
            if (ip == null || udp == null)
            {
                return;
            }

            var text = Encoding.ASCII.GetString(udp.PayloadData);
            if (IsHandshakeReply(text))
            {
                // The source MAC is taken from the captured frame, which is the reason UDP replies
                // are captured rather than read from udpClient.
                HandshakeReplyArrived(((EthernetPacket) packet).SourceHardwareAddress, ip.SourceAddress, text, true);
            }
            else
            {
                ReplyArrived(text, cpu => cpu.useUdp && ip.SourceAddress.Equals(cpu.IP));
            }
        }

        private static bool IsHandshakeReply(string text)
        {
            // Text that lacks this handshake start is treated as an encrypted reply.
            return text.StartsWith(GlobalCommands.CMD_ACP_HANDSHAKE + OthersParameters.SEPARATOR_STR);
        }

        private void HandshakeReplyArrived(PhysicalAddress mac, IPAddress ip, string reply, bool udp)
        {
            var cpu = new CPU50x_LLDPDevice(mac, ip, reply, udp);
            if (!cpu.IsValid)
            {
                logger.LogWrite(LogWriter.logLevel.Testing, $"Invalid handshake reply from {mac} {ip}: {reply}");
                return;
            }

            lock (devices)
            {
                // The first record stored under a key is kept. getCPU keeps returning it even when
                // a later handshake is announced again after a new search.
                if (!devices.ContainsKey(cpu.tableKey))
                {
                    cpu.setLastRequest(GlobalCommands.CMD_ACP_HANDSHAKE);
                    cpu.setLastResponse(reply);
                    devices[cpu.tableKey] = cpu;
                }

                // Add returns false when the key has already been announced in this search.
                if (!announced.Add(cpu.tableKey))
                {
                    return;
                }
            }
            // The event is raised outside the lock, so a handler may call getCPU without blocking.
            onNewActiveCPU501Detected?.Invoke(this, cpu.tableKey);
        }

        public void RequestEnqueue(CPU50x_LLDPDevice cpu, string command, int timeout)
        {
            lock (queueLock)
            {
                queue.Enqueue(new Request {Cpu = cpu, Command = command, Timeout = timeout});
            }
            // Starting a timer that is already running does nothing harmful, so every enqueue may
            // call Start.
            queueTimer.Start();
        }

        /// <summary>
        /// One step of the queue: a timeout of the awaited request, else the next request sent
        /// while the queue is ready, else the news that the queue has run empty.
        /// </summary>
        public void CheckQueue()
        {
            Request next = null;
            EventHandler raise = null;
            lock (queueLock)
            {
                if (awaited != null)
                {
                    // While Answered is true, a reply is being handled, and the request is never
                    // timed out during that time.
                    if (awaited.Answered || DateTime.Now < awaited.Deadline)
                    {
                        return;
                    }

                    // After a timeout the queue moves on: the next request is sent on a later
                    // tick, not on this one.
                    logger.LogWrite(LogWriter.logLevel.Testing, $"No answer for: {awaited.Command}");
                    awaited = null;
                    raise = TimeIsUp;
                }
                else if (queueIsReady && queue.Count > 0)
                {
                    next = queue.Dequeue();
                    queueBusy = true;
                    // A no-wait command gets no deadline and is not awaited, so the next tick may
                    // send the following request. The check uses the command trimmed of spaces and
                    // its trailing ';'.
                    if (GlobalCommands.CMDS_SET_NO_WAIT.Contains(next.Command.Trim().TrimEnd(';')))
                    {
                        raise = sendingNoWaitComand;
                    }
                    else
                    {
                        next.Deadline = DateTime.Now.AddMilliseconds(next.Timeout);
                        awaited = next;
                    }
                    next.Cpu.setLastRequest(next.Command);
                }
                else if (queue.Count == 0 && queueBusy)
                {
                    queueBusy = false;
                    queueTimer.Stop();
                    raise = queueIsEmpty;
                }
            }

            if (next != null)
            {
                // Sending happens outside the lock, so a reply on the capture thread can enter
                // ReplyArrived at once.
                sendEncryptedMessage(next.Cpu, next.Command, string.Empty);
            }
            raise?.Invoke(this, EventArgs.Empty);
        }

        public int CountQueue()
        {
            lock (queueLock)
            {
                return queue.Count;
            }
        }

        /// <summary>
        /// Drops the queued requests and stops awaiting the one sent.
        /// </summary>
        public void ClearQueue()
        {
            lock (queueLock)
            {
                queue.Clear();
                // A late reply to the request dropped here is then logged as one that no request
                // awaits.
                awaited = null;
                queueBusy = false;
            }
        }

        public void StopQueueTimers()
        {
            // Only the timer stops; queued requests stay, and the next RequestEnqueue restarts the
            // timer.
            queueTimer.Stop();
        }

        /// <summary>
        /// A reply is taken only from the controller whose request is awaited. Its handlers run
        /// before the next request is sent, as that clears the controller's last response; the
        /// request is released even when a handler throws.
        /// </summary>
        private void ReplyArrived(string text, Func<CPU50x_LLDPDevice, bool> sentBy)
        {
            Request request;
            bool answers, complete = true;
            lock (queueLock)
            {
                request = awaited;
                if (request == null || request.Answered || !sentBy(request.Cpu))
                {
                    logger.LogWrite(LogWriter.logLevel.Debug, "Reply that no request awaits: " + text);
                    return;
                }

                string reply;
                try
                {
                    // Only a base64 format error is caught here.
                    reply = Encoding.UTF8.GetString(request.Cpu.blowfishCrypter.Decrypt_CBC(Convert.FromBase64String(text))).TrimEnd('\0');
                }
                catch (FormatException)
                {
                    logger.LogWrite(LogWriter.logLevel.Testing, "Reply that is not encrypted: " + text);
                    return;
                }

                // The request is marked before the lock is left, so a second reply is dropped and
                // CheckQueue does not time out the request while the handlers run.
                request.Answered = true;
                request.Cpu.setLastResponse(reply);
                // Each part of a partitioned reply counts as an answer; Answers is not checked for
                // such replies.
                if (request.Cpu.PartitionSupport)
                {
                    answers = true;
                    complete = PartitionComplete(request, reply);
                }
                else
                {
                    answers = Answers(request.Command, reply);
                }
            }

            try
            {
                if (answers)
                {
                    onCPU501AnswerReceived?.Invoke(this, request.Cpu.tableKey);
                }
                else
                {
                    logger.LogWrite(LogWriter.logLevel.Testing, $"Wrong answer for: {request.Command}: {request.Cpu.lastResponseFull}");
                    onWrongAnswerReceived?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                lock (queueLock)
                {
                    // The request may have been cleared or timed out during the handlers, so only
                    // the request still awaited is released or reopened.
                    if (awaited == request)
                    {
                        if (complete)
                        {
                            awaited = null;
                        }
                        else
                        {
                            // The next part is then accepted, and the deadline set at sending
                            // still applies to it.
                            request.Answered = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The verbs of CMDS_SET_OKFAIL are answered with ok or fail; a get with its key, or with
        /// the whole command as "get rsyslog" is.
        /// </summary>
        private static bool Answers(string command, string reply)
        {
            // Example: for the command "V K;", request is "V K", verb is V, the text before the
            // first SEPARATOR_CHR_EMPTY, and the key is K. A reply of K, SEPARATOR_CHR and a value
            // answers it.
            var request = command.Trim().TrimEnd(';');
            var verb = request.Split(OthersParameters.SEPARATOR_CHR_EMPTY)[0];
            if (GlobalCommands.CMDS_SET_OKFAIL.Split(OthersParameters.SEPARATOR_CHR_EMPTY).Contains(verb))
            {
                var status = reply.Trim().TrimEnd(';');
                // A fail reply counts as an answer too; it is only text that is neither ok nor
                // fail that is counted as wrong.
                return status == GlobalCommands.OK || status == GlobalCommands.FAIL;
            }

            var replyKey = reply.Split(OthersParameters.SEPARATOR_CHR)[0];
            return replyKey == request.Substring(verb.Length).Trim() || replyKey == request;
        }

        /// <summary>
        /// A partitioned reply is "part:total:payload"; the request is answered once the payloads
        /// reach the total.
        /// </summary>
        private static bool PartitionComplete(Request request, string reply)
        {
            // Splitting into at most three pieces keeps any colons inside the payload. A reply
            // that cannot be parsed ends the request.
            var parts = reply.Split(new[] {':'}, 3);
            if (parts.Length < 3 || !int.TryParse(parts[1], out var total))
            {
                return true;
            }

            // Example: "1:10:abcde" adds 5, and 5 is less than 10, so the request stays open.
            // "2:10:fghij" brings the sum to 10, which completes it. The part number itself is
            // never checked.
            request.Received += parts[2].Length;
            return request.Received >= total;
        }
    }
}
