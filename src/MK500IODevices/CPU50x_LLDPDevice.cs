/*
 * Builds a description of one controller from either a received LLDP datagram or a
 * semicolon-separated discovery message, and then answers capability questions about it. The LLDP
 * constructor walks TLV records, fills MAC, IP, TTL and the identity strings, and sets IsValid
 * when it reaches the end record. The message constructor fills the same identity fields and
 * checks a Base64 signature by Blowfish decryption, trying two key derivations in turn. Both
 * constructors first call initCPUParameters, whose product-code sets and alias tables every later
 * query reads. setLastRequest must precede setLastResponse, which stores idData for
 * createTableItem and the getters, while setExtProductCode updates the slot state that getEthAlias
 * reads.
 */
using BlowFishCS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using StaticNames;

namespace MK500IODevices
{
    /// <summary>
    /// Each instance builds its own lookup tables in initCPUParameters, so changes made through
    /// setExtProductCode or clearCPUPowerlinkEthNames affect only this object.
    /// </summary>
    public class CPU50x_LLDPDevice
    {
        /// <summary>
        /// Minimum number of response arguments that setLastResponse and createTableItem need
        /// before reading idData; a 25th argument, when present, carries the PowerlinkSupport flag
        /// at index 24.
        /// </summary>
        public const int idDataCount = 24;
        /// <summary>
        /// Minimum number of handshake fields, counted after the leading field is dropped, that the
        /// message constructor accepts; with more than this, the signature is read from index 25
        /// instead of idDataSignIndex.
        /// </summary>
        public const int idPlainDataCount = 25;
        // index of data in array :response
        public const int idDataNameIndex = 1;
        public const int idDataSwVersion = 3;
        public const int idDataVendorIDIndex = 4;
        public const int idDataProductCodeIndex = 5;
        public const int idDataRevisionNumberIndex = 6;
        public const int idDataSerialIndex = 7;
        public const int idDataFOSupportIndex = 8;
        public const int idDataEth0IPIndex = 9;
        public const int idDataEth0GatewayIndex = 11;
        public const int idDataEth0MACIndex = 12;
        public const int idDataEth1IPIndex = 16;
        public const int idDataEth1GatewayIndex = 18;
        public const int idDataResourseNameIndex = 23;
        public const int idDataPowelinkSupportIndex = 24;
        /// <summary>
        /// Shares the value 24 with idDataPowelinkSupportIndex: the message constructor reads the
        /// signature there only when exactly 25 handshake fields arrive, while setLastResponse
        /// reads the flag there from the response arguments.
        /// </summary>
        public const int idDataSignIndex = 24;
        /// <summary>
        /// Read only when at least 27 handshake fields are present; otherwise PartitionSupport
        /// keeps its default false.
        /// </summary>
        public const int idDataPartitionSupportIndex = 26;

        /// <summary>
        /// Extension slot number (1 to 4) mapped to the product code installed there; "0" is the
        /// initial value of every slot and means no extension.
        /// </summary>
        private Dictionary<int, string> ExtsPresents;

        /// <summary>
        /// Nine-digit product codes compared as exact strings with ProductCode; createTableItem
        /// separately treats any product code in idData that contains 999 as a simulator.
        /// </summary>
        public const string CPU501 = "100501022";
        public const string CPU502 = "100502142";
        public const string CPU503 = "100503120";
        public const string CPU504 = "100504120";
        public const string SIM504 = "999504120";
        public const string CPU545 = "100545010";
        public const string MK544 = "100544040";
        public const string MK546 = "100546010";
        public const string CPU542_imx6 = "100542140";

        /// <summary>
        /// Extension slots are numbered 1 to CPU503_maxExts, and each slot owns CPU503_maxEthInExt
        /// consecutive eth numbers; getEthAlias and setExtProductCode both rely on this layout.
        /// </summary>
        public const int CPU503_maxExts = 4;
        public const int CPU503_maxEthInExt = 4;

        /// <summary>
        /// Created by initBfchOld or initBfchNew; each successful initBfch call replaces it with a
        /// new cipher and IV.
        /// </summary>
        public BlowFish blowfishCrypter;

        public PhysicalAddress MAC { get; set; }
        public IPAddress IP { get; private set; }
        public String tableKey { get; private set; }
        public int TTL { get; private set; }

        /// <summary>
        /// True only after a successful parse: an LLDP end record, or a decrypted signature equal
        /// to the expected text.
        /// </summary>
        public bool IsValid { get; private set; }
        /// <summary>
        /// Copy of the arguments from the last accepted identification reply; empty until
        /// setLastResponse accepts one.
        /// </summary>
        public List<string> idData { get; private set; }
        /// <summary>
        /// Decides in the message constructor whether MAC is read from the message, and is shown as
        /// ListViewData.BackColor.
        /// </summary>
        public bool useUdp { get; private set; }

        // eth_X - eth_name в lldp пакете; {ProductCode, eth_name} -> eth_alias_name;
        public Dictionary<string, Dictionary<string, string>> EthNames {get; private set; }

        /// <summary>
        /// Per product code, the eth_N names for which isEthAcceptsPowerlink answers true; the
        /// CPU503 set starts empty and grows through setExtProductCode.
        /// </summary>
        public Dictionary<string, HashSet<string>> PowerlinkEthNames { get; private set; }

        // {ProductCode, SLOT, ETH_NUMINSLOT} -> ETHALIAS
        public Dictionary<string, Dictionary<int, string>> ExtEthNames { get; private set; }
        /// <summary>
        /// Slot number mapped to the text placed before an extension port alias; slot 3, for
        /// example, gives R1-.
        /// </summary>
        public Dictionary<int, string> ExtsPrefixes { get; private set; }
        /// <summary>
        /// Number of eth ports each extension product code provides.
        /// </summary>
        public Dictionary<string, int> ExtsEths { get; private set; }

        /// <summary>
        /// Product codes the LLDP constructor accepts; any other code in the System Description
        /// marks the device invalid.
        /// </summary>
        public HashSet<string> ProductCodes_dec { get; private set; }
        public HashSet<string> ProductCodesWithIsagraf_dec { get; private set; }
        public HashSet<string> ProductCodesWithCodesys_dec { get; private set; }
        public HashSet<string> ProductCodesWithPowerlink_dec { get; private set; }
        /// <summary>
        /// Port Description values accepted in an LLDP datagram; any other value marks the device
        /// invalid.
        /// </summary>
        public HashSet<string> UplinkInterfaceName { get; private set; }

        /// <summary>
        /// Raw flag text: "Undefine" after LLDP parsing, then the value from an identification
        /// reply; only "1" counts as supported.
        /// </summary>
        public string FailoverSupport { get; private set; }
        public string PowerlinkSupport { get; private set; }
        public bool PartitionSupport { get; private set; }

        public bool NTPserverState { get; set; }
        public bool NTPserverSyncState { get; set; }

        public bool Auth { get; set; }
        public bool MaskIps { get; set; }

        public bool MaskIpsSupport { get; set; }

        /// <summary>
        /// Set by setLastRequest; while it is empty, setLastResponse ignores every response.
        /// </summary>
        public string lastRequest { get; private set; }
        public string lastResponseFull { get; private set; }
        public string responseCode { get; private set; }
        /// <summary>
        /// Fields that follow responseCode; a multi-field response replaces this list with a new
        /// one.
        /// </summary>
        public List<string> responseArgs { get; private set; }

        public int IterPart { get; set; }
        public int MessageSize { get; set; }
        public int ArrivedSize { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Builds fresh tables on each call; both constructors call it before anything reads
        /// ProductCodes_dec, EthNames or ExtsPresents, which would otherwise still be null.
        /// </summary>
        private void initCPUParameters()
        {
            // вставить продуктовые коды CPU5.0 и псевдонимы сетевых интрефейсов
            ProductCodes_dec = new HashSet<string>();   // продуктовые коды, с которыми можно взаимодействовать
            ProductCodes_dec.Add(CPU501);
            ProductCodes_dec.Add(CPU502);
            ProductCodes_dec.Add(CPU503);
            ProductCodes_dec.Add(CPU504);
            ProductCodes_dec.Add(SIM504);
            ProductCodes_dec.Add(CPU545);
            ProductCodes_dec.Add(CPU542_imx6);

            ProductCodesWithIsagraf_dec = new HashSet<string>(); // продуктовые коды с поддержкой ISaGRAF
            ProductCodesWithIsagraf_dec.Add(CPU501);
            ProductCodesWithIsagraf_dec.Add(CPU502);
            ProductCodesWithIsagraf_dec.Add(CPU503);

            ProductCodesWithCodesys_dec = new HashSet<string>(); // продуктовые коды с поддержкой Codesys
            ProductCodesWithCodesys_dec.Add(CPU504);
            ProductCodesWithCodesys_dec.Add(SIM504);

            ProductCodesWithPowerlink_dec = new HashSet<string>(); // продуктовые коды с поддержкой Стандарта Powerlink
            ProductCodesWithPowerlink_dec.Add(CPU502);
            ProductCodesWithPowerlink_dec.Add(CPU503);
            ProductCodesWithPowerlink_dec.Add(CPU504);
            ProductCodesWithPowerlink_dec.Add(CPU545);
            ProductCodesWithPowerlink_dec.Add(CPU542_imx6);


            UplinkInterfaceName = new HashSet<string>();    // имена сетевых интерфейсов
            UplinkInterfaceName.Add("eth0");
            UplinkInterfaceName.Add("eth1");

            // Maps the eth_N names a device reports to display aliases; getEthAlias tries this
            // table first for every product code.
            EthNames = new Dictionary<string, Dictionary<string, string>>()
            {
                { CPU501, new Dictionary<string, string>() { { "eth_1", "ETH1" }, { "eth_2", "ETH2" }}},
                { CPU502, new Dictionary<string, string>() { { "eth_1", "Fiber" }, { "eth_2", "ETH1" }, { "eth_3", "ETH2" }, { "eth_4", "ETH3" }, { "eth_5", "ETH4" }}},
                { CPU503, new Dictionary<string, string>() { { "eth_1", "SFP" }, { "eth_2", "ETH1" }, { "eth_3", "ETH2" }}},
                { CPU504, new Dictionary<string, string>() { { "eth_1", "SFP" }, { "eth_2", "ETH1" }, { "eth_3", "ETH2" }}},
                { SIM504, new Dictionary<string, string>() { { "eth_1", "SFP" }, { "eth_2", "ETH1" }, { "eth_3", "ETH2" }}},
                { CPU545, new Dictionary<string, string>() { { "eth_1", "PORT1" }}},
                { CPU542_imx6, new Dictionary<string, string>() { { "eth_1", "Fiber" }, { "eth_2", "ETH1" }, { "eth_3", "ETH2" }, { "eth_4", "ETH3" }, { "eth_5", "ETH4" }}}
            };

            // Only product codes listed here can get true from isEthAcceptsPowerlink; codes
            // missing from the dictionary, such as CPU501, always get false.
            PowerlinkEthNames = new Dictionary<string, HashSet<string>>
            {
                { CPU502, new HashSet<string>() { "eth_3", "eth_4", "eth_5" }},
                { CPU503, new HashSet<string>() },
                { CPU504, new HashSet<string>() },
                { SIM504, new HashSet<string>() },
                { CPU545, new HashSet<string>() { "eth_1" }},
                { CPU542_imx6, new HashSet<string>() { "eth_3", "eth_4", "eth_5" }}
            };

            // Per extension product code, maps the 1-based port number within a slot to an alias;
            // getEthAlias puts the slot prefix in front of it.
            ExtEthNames = new Dictionary<string, Dictionary<int, string>>() {
                { MK546, new Dictionary<int, string>() { { 1, "PORT1" } } },
                { MK544, new Dictionary<int, string>() { { 1, "ETH1" }, { 2, "ETH2" }, { 3, "ETH3" }, { 4, "ETH4" } } }
            };
            ExtsPrefixes = new Dictionary<int, string>() { { 1, "L2-" }, { 2, "L1-" }, { 3, "R1-" }, { 4, "R2-" } };
            ExtsEths = new Dictionary<string, int>() { { MK544, 4 }, { MK546, 1 } };

            // All four slots start empty; a slot left at "0" has no entry in ExtEthNames, so
            // getEthAlias returns the raw name for its ports.
            ExtsPresents = new Dictionary<int, string>() { { 1, "0" }, { 2, "0" }, { 3, "0" }, { 4, "0" } };


        }
        /// <summary>
        /// Parses LLDP TLV records in order. Mac must be the expected port MAC, because a Port Id
        /// record carrying another MAC rejects the device. With a null datagram only the defaults
        /// are set, and IsValid stays false.
        /// </summary>
        public CPU50x_LLDPDevice(byte[] datagram, PhysicalAddress Mac, bool udp)    // lldp packets parsing init
        {
            lastRequest = "";
            lastResponseFull = "";
            idData = new List<string>();
            responseArgs = new List<string>();
            IP = new IPAddress(0);

            // Must run before the loop, because the Port Description and System Description cases
            // read UplinkInterfaceName and ProductCodes_dec.
            initCPUParameters();
            useUdp = udp;
            if (datagram != null)
            {

                int offset = 0;
                int bytesLeft = datagram.Length;
                MAC = Mac;

                // Each record needs a two-byte header; fewer than two remaining bytes end the loop
                // even without an end record, which leaves IsValid false.
                while (bytesLeft >= 2)
                {
                    byte[] TLV_header = datagram.SubArray(offset, 2);
                    // The header packs a 7-bit type and a 9-bit length. The type is the upper
                    // seven bits of the first byte, and the length is the second byte plus 256
                    // when the first byte's low bit is set. Example: 0x03 0x02 gives type 1 and
                    // length 2 + 256 = 258, while 0x02 0x07 gives type 1 and length 7.
                    int type = TLV_header[0] >> 1;
                    int valueLen = (TLV_header[1] + ((TLV_header[0] * 256) & 0x0001FF));

                    offset += 2;
                    bytesLeft -= 2;
                    // A record whose declared length exceeds the remaining bytes is not decoded;
                    // the offsets below still advance, bytesLeft goes negative, and the loop ends.
                    if (bytesLeft >= valueLen)                                      // сверка длины заявленной и на самом деле
                    {
                        byte[] value_bytes = datagram.SubArray(offset, valueLen);   // получить массив байт для поля
                        String value;

                        switch (type)
                        {
                            // The end record sets IsValid, but parsing goes on with any bytes
                            // after it, and a later rejecting record can still clear the flag and
                            // return.
                            case 0:     // End of LLDPDU
                                {
                                    value = "End of LLDPDU";
                                    this.IsValid = true;
                                    break;
                                }
                            case 1:     // Type Field Chassis Id Subtype =4
                                {
                                    // Subtype 4 means the rest of the value is a MAC address; its
                                    // bytes become dash-separated hex text and are parsed back
                                    // into a PhysicalAddress.
                                    if (value_bytes[0] == 4)
                                    {
                                        value = PhysicalAddress.Parse(BitConverter.ToString(value_bytes.SubArray(1, valueLen - 1))).ToString();
                                        break;
                                    }
                                    else
                                    {
                                        value = "Unknown Chassis Id subtype";
                                        Console.WriteLine(string.Format("error with code {0}. {1}", type, value));
                                        break;
                                    }
                                }
                            case 2:     // Type Port Id Subtype = 3  -- MAC
                                {
                                    // Subtype 3 carries a MAC that must equal the Mac passed in;
                                    // otherwise the device is marked invalid and the constructor
                                    // stops, leaving tableKey unset.
                                    if (value_bytes[0] == 3)
                                    {
                                        PhysicalAddress phyA = PhysicalAddress.Parse(BitConverter.ToString(value_bytes.SubArray(1, valueLen - 1)));
                                        value = phyA.ToString();
                                        if (Mac.Equals(phyA))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            this.IsValid = false;
                                            Console.WriteLine(string.Format("error with code {0}. {1}", type, value));
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        value = "Unknown Port Id subtype";
                                        Console.WriteLine(value);
                                        break;
                                    }
                                }
                            case 3:     // Type Time to Live
                                {
                                    // The TTL is big-endian: bytes 0x00 0x78 give 120.
                                    if (valueLen >= 2)
                                    {
                                        int ttl = value_bytes[1] + value_bytes[0] * 0x100;
                                        value = ttl.ToString();
                                        this.TTL = ttl;
                                        break;
                                    }
                                    else
                                    {
                                        value = "Bad TTL value";
                                        Console.WriteLine(string.Format("error with code {0}. {1}", type, value));
                                        break;
                                    }
                                }
                            case 4:     // Port Description =eth0
                                {
                                    // The port name must be eth0 or eth1 exactly; any other text,
                                    // including one with extra trailing bytes, rejects the device.
                                    value = System.Text.Encoding.ASCII.GetString(value_bytes);
                                    if (UplinkInterfaceName.Contains(value))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        this.IsValid = false;
                                        Console.WriteLine(string.Format("error with code {0}. {1}", type, value));
                                        return;
                                    }
                                }
                            case 5:     // System Name
                                {
                                    value = System.Text.Encoding.ASCII.GetString(value_bytes);
                                    break;
                                }
                            case 6:     // System Description
                                {
                                    value = System.Text.Encoding.ASCII.GetString(value_bytes);
                                    // get VendorID, ProductCode, RevisionNumber, SerialNumber
                                    string[] words = value.Split(' ');
                                    string[] pair;
                                    foreach (string item in words)
                                    {
                                        pair = item.Split('=');
                                        if (pair.Length < 2)
                                        {
                                            continue;
                                        }
                                        if (item.Contains("VendorID"))
                                        {
                                            VendorID = pair[1].Trim(' ', ';');
                                            continue;
                                        }
                                        if (item.Contains("ProductCode"))
                                        {
                                            ProductCode = pair[1].Trim(' ', ';');
                                            continue;
                                        }
                                        if (item.Contains("RevisionNumber"))
                                        {
                                            RevisionNumber = pair[1].Trim(' ', ';');
                                            continue;
                                        }
                                        if (item.Contains("SerialNumber"))
                                        {
                                            SerialNumber = pair[1].Trim(' ', ';');
                                            continue;
                                        }
                                    }
                                    // chek ProductCode as CPU50x
                                    if (!ProductCodes_dec.Contains(ProductCode))
                                    {
                                        this.IsValid = false;
                                        Console.WriteLine("Product code isn't in list: " + ProductCode);
                                        return;
                                    }

                                    // Both flags stay undefined until an identification reply
                                    // passes through setLastResponse.
                                    FailoverSupport = "Undefine";
                                    PowerlinkSupport = "Undefine";
                                    break;
                                }
                            case 7:     // System Capabilities
                                {
                                    value = "System Capabilities don't care for me";
                                    break;
                                }
                            case 8:     // Management Address
                                {
                                    // Accepts only a management address whose length byte is 5 and
                                    // whose subtype byte is 1, which means a four-byte IPv4
                                    // address follows.
                                    if ((valueLen >= 6) && (value_bytes[0] == 5) && (value_bytes[1] == 1))
                                    {
                                        byte[] IPbytes = value_bytes.SubArray(2, 4);
                                        StringBuilder IPsb = new StringBuilder();
                                        for (int i = 0; i <= IPbytes.Length - 2; i++)
                                        {
                                            IPsb.Append(IPbytes[i].ToString());
                                            IPsb.Append(".");
                                        }
                                        IPsb.Append(IPbytes[IPbytes.Length - 1]);

                                        IPAddress sIP = IPAddress.Parse(IPsb.ToString());
                                        value = sIP.ToString();
                                        IP = sIP;
                                        break;
                                    }
                                    else
                                    {
                                        value = "Unknown Management Address";
                                        Console.WriteLine(string.Format("error with code {0}. {1}", type, value));
                                        break;
                                    }
                                }
                            case 127:   // Organization Specific TLV
                                {
                                    value = "Organization Specific don't care for me";
                                    break;
                                }
                            default:
                                value = "Unknown field type";

                                break;
                        }
                    }
                    // Advances even when the record was not decoded, so the next header is read
                    // right after the declared value.
                    offset += valueLen;
                    bytesLeft -= valueLen;
                }

                tableKey = Mac.ToString() + IP.ToString();

            }
        }

        /// <summary>
        /// Builds the device from a semicolon-separated discovery message whose first field is
        /// dropped; the rest are read through the idData index constants. Validity comes from
        /// decrypting the signature field and comparing it with the expected text, first with the
        /// old key derivation and then with the new one.
        /// </summary>
        public CPU50x_LLDPDevice(PhysicalAddress mac, IPAddress ip, string message, bool udp) // UDP init
        {
            idData = new List<string>();
            responseArgs = new List<string>();
            useUdp = udp;
            initCPUParameters();
            // Splitting "H;a;b" gives H, a and b; removing element 0 puts a at index 0, which is
            // the numbering the index constants use.
            List<string> handshakeFields = message.Split(';').ToList();
            handshakeFields.RemoveAt(0);

            if (handshakeFields.Count >= idPlainDataCount)
            {
                string expectedSign = "ISaGRAF Workbench ACP";
                TTL = 0;
                SwVersion = handshakeFields[idDataSwVersion];
                // Numeric fields arrive as decimal text and are stored as eight hex digits, so
                // 1234 becomes 0x000004D2; these formatted strings are part of the old Blowfish
                // key, and non-numeric text throws here.
                VendorID = String.Format("0x{0:X8}", Convert.ToUInt32(handshakeFields[idDataVendorIDIndex]));
                ProductCode = handshakeFields[idDataProductCodeIndex];
                RevisionNumber = String.Format("0x{0:X8}", Convert.ToUInt32(handshakeFields[idDataRevisionNumberIndex]));
                SerialNumber = handshakeFields[idDataSerialIndex];
                IP = ip;

                if (handshakeFields.Count >= (idDataPartitionSupportIndex + 1))
                {
                    // The field must be integer text; 0 gives false and any other integer gives
                    // true.
                    PartitionSupport = Convert.ToBoolean(Convert.ToInt32(handshakeFields[idDataPartitionSupportIndex]));
                }


                // For UDP the MAC comes from the message as a decimal number, which ParseUInt48
                // turns into twelve hex digits; otherwise the mac argument is used.
                if (useUdp)
                {
                    MAC = PhysicalAddress.Parse(Extensions.ParseUInt48(handshakeFields[idDataEth0MACIndex]));
                }
                else
                {
                    if (MAC == null)
                    {
                        MAC = mac;
                    }
                }

                // Built from the mac and ip arguments, not from the MAC property, so for UDP the
                // key can differ from the parsed MAC.
                tableKey = mac.ToString() + ip.ToString();

                logger.LogWrite(LogWriter.logLevel.Testing, "use old decyptor");
                // The old derivation is tried first. If its decryption does not give the expected
                // text, the flag is cleared and the cipher is rebuilt with the new derivation. The
                // flag keeps whichever derivation was used last, so later initBfch calls reuse it.
                useOldCryptAlgorithm = true;
                // When this first initBfch call fails, IsValid is never assigned and keeps its
                // default false.
                if (initBfch())
                {
                    byte[] decoded;
                    // The signature is the field after the 25 plain fields when there is one,
                    // otherwise the field at idDataSignIndex.
                    if (handshakeFields.Count > idPlainDataCount)
                    {
                        decoded = Convert.FromBase64String(handshakeFields[idPlainDataCount]);
                    }
                    else
                    {
                        decoded = Convert.FromBase64String(handshakeFields[idDataSignIndex]);
                    }
                    byte[] decryptedBytes = blowfishCrypter.Decrypt_CBC(decoded);
                    // Padding NUL characters are removed before the comparison.
                    string decryptedSign = Encoding.ASCII.GetString(decryptedBytes).Replace("\0", string.Empty);
                    if (decryptedSign != expectedSign)
                    {
                        logger.LogWrite(LogWriter.logLevel.Testing, "use new decyptor");
                        useOldCryptAlgorithm = false;
                        if (initBfch())
                        {
                            if (handshakeFields.Count > idPlainDataCount)
                            {
                                decoded = Convert.FromBase64String(handshakeFields[idPlainDataCount]);
                            }
                            else
                            {
                                decoded = Convert.FromBase64String(handshakeFields[idDataSignIndex]);
                            }
                            decryptedBytes = blowfishCrypter.Decrypt_CBC(decoded);
                            decryptedSign = Encoding.ASCII.GetString(decryptedBytes).Replace("\0", string.Empty);
                        }
                    }

                    // If the new cipher could not be built, this compares the earlier non-matching
                    // result and so gives false.
                    this.IsValid = decryptedSign == expectedSign;
                }
            }
            else
            {
                IsValid = false;
            }
        }

        /// <summary>
        /// Selects the key derivation that initBfch uses; set by the message constructor.
        /// </summary>
        internal bool useOldCryptAlgorithm { get; set; }

        /// <summary>
        /// Gives false instead of throwing when the cipher cannot be built.
        /// </summary>
        internal bool initBfch()
        {
            if (useOldCryptAlgorithm)
                return initBfchOld();
            else
                return initBfchNew();
        }

        /// <summary>
        /// Keys the cipher with the ASCII text of VendorID, ProductCode, RevisionNumber and
        /// SerialNumber joined without separators. The IV is the first six MAC bytes followed by
        /// two zero bytes. Any exception, for example from a null MAC, is logged and gives false.
        /// </summary>
        private bool initBfchOld()
        {
            try
            {
                blowfishCrypter = new BlowFish(Encoding.ASCII.GetBytes(VendorID + ProductCode + RevisionNumber + SerialNumber));
                byte[] iv = new byte[8];
                int i = 0;
                foreach (byte item in MAC.GetAddressBytes())
                {
                    iv[i] = item;
                    i++;
                }
                // Zeroing the last two bytes completes the eight-byte IV after a six-byte MAC.
                iv[6] = 0;
                iv[7] = 0;
                blowfishCrypter.IV = iv;
                return true;
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.Testing, "Failed init crypter (old).");
                logger.LogWrite(LogWriter.logLevel.Debug, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Keys the cipher with the 16-byte MD5 digest of the 64-byte block from getBfshKey and
        /// takes the digest's first eight bytes as the IV. A null key, which comes from a MAC
        /// shorter than six bytes, gives false.
        /// </summary>
        private bool initBfchNew()
        {
            using MD5 md5Hash = MD5.Create();
            try
            {

                byte[] encrypted;
                byte[] key = getBfshKey();

                if (key != null)
                {
                    encrypted = md5Hash.ComputeHash(key);
                }
                else
                {
                    logger.LogWrite(LogWriter.logLevel.Testing, "Failed computing hash from key.");
                    return false;
                }
                blowfishCrypter = new BlowFish(encrypted);
                byte[] iv = new byte[8];
                for (int i = 0; i <= iv.Length - 1; i++)
                {
                    iv[i] = encrypted[i];
                }
                blowfishCrypter.IV = iv;
                return true;
            }
            catch (Exception ex)
            {
                logger.LogWrite(LogWriter.logLevel.Testing, "Failed initBfchNew.");
                logger.LogWrite(LogWriter.logLevel.Debug, ex.ToString());
                return false;
            }
        }

        public string VendorID { get; private set; }
        public string SwVersion { get; set; }
        public string ProductCode { get; private set; }
        public string RevisionNumber { get; private set; }
        public string SerialNumber { get; private set; }
        /// <summary>
        /// Assembles a 64-byte block from a fixed eight-byte ASCII prefix, sixteen bytes that
        /// interleave ProductCode and SerialNumber, six MAC bytes, two 0xFF bytes and a fixed
        /// 32-byte ASCII block. ProductCode needs at least nine characters and SerialNumber at
        /// least seven, or the indexing throws. A MAC shorter than six bytes gives null, and a
        /// longer one is cut to six.
        /// </summary>
        public byte[] getBfshKey()
        {
            byte[] PC = Encoding.ASCII.GetBytes(ProductCode);
            byte[] SN = Encoding.ASCII.GetBytes(SerialNumber);
            byte[] macBytes = MAC.GetAddressBytes();
            if (macBytes.Length > 6)
            {
                Array.Resize(ref macBytes, 6);
            }
            else if (macBytes.Length < 6)
            {
                return null;
            }
            byte[] desc = Encoding.ASCII.GetBytes("KEY_PART");
            // Interleaving example: ProductCode 100503120 and SerialNumber ABCDEFG give
            // 10A0BC50DE31F2G0.
            byte[] descres = { PC[0], PC[1], SN[0], PC[2], SN[1], SN[2], PC[3], PC[4], SN[3], SN[4], PC[5], PC[6], SN[5], PC[7], SN[6], PC[8] };
            byte[] spec = Encoding.ASCII.GetBytes("SECRET_KEY_PLACEHOLDER_32_BYTES_");
            // A char of 65535 converts to the two bytes 0xFF 0xFF.
            byte[] endecs = BitConverter.GetBytes((char)65535);

            // The part sizes add up to 8 + 16 + 6 + 2 + 32 = 64, so the parts fill the buffer
            // exactly.
            byte[] result = new byte[64];
            int i = 0;

            result = SummarizeArray(result, new Array[] { desc, descres, macBytes, endecs, spec }, i);

            return result;
        }

        /// <summary>
        /// Copies InputArr[i] into result at the sum of the lengths of the earlier parts, then
        /// recurses for the next part until the last one is copied. The same array is filled in
        /// place and returned. For the parts from getBfshKey the offsets are 0, 8, 24, 30 and 32.
        /// result must hold all the parts, or Array.Copy throws.
        /// </summary>
        public byte[] SummarizeArray(byte[] result, Array[] InputArr, int i)
        {
            int ofset = 0;
            for (int j = 0; j <= i - 1; j++)
            {
                ofset += InputArr[j].Length;
            }
            Array.Copy(InputArr[i], 0, result, ofset, InputArr[i].Length);
            i += 1;
            if (i <= (InputArr.Length - 1))
            {
                result = SummarizeArray(result, InputArr, i);
                return result;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Also clears the previous full response, so an old reply is not kept alongside the new
        /// request.
        /// </summary>
        public void setLastRequest(string request)
        {
            lastRequest = request;
            lastResponseFull = "";
        }

        /// <summary>
        /// Ignored when no request has been recorded. A reply is split on ';': the first field
        /// becomes responseCode and the rest become responseArgs, while a single-field reply sets
        /// only responseCode and leaves responseArgs empty.
        /// </summary>
        public void setLastResponse(string response)
        {
            if (lastRequest != "")
            {
                lastResponseFull = response;
                responseCode = "";
                responseArgs.Clear();

                List<string> responseFields = lastResponseFull.Split(';').ToList();
                if (responseFields.Count > 1)
                {
                    responseCode = responseFields[0];
                    responseArgs = responseFields.GetRange(1, responseFields.Count - 1);
                    // Only an identification reply with at least 24 arguments replaces idData and
                    // the support flags; other replies leave them as they were. Example: 25
                    // arguments set PowerlinkSupport from argument 24, while exactly 24 set it to
                    // 0.
                    if ((responseCode == "ISaGRAF Workbench ACP") && (responseArgs.Count >= idDataCount))
                    {
                        // ToList makes idData a separate list; without the copy,
                        // responseArgs.Clear() on the next response would empty idData as well.
                        idData = responseArgs.ToList();
                        FailoverSupport = idData[idDataFOSupportIndex];
                        PowerlinkSupport = "0";
                        if (responseArgs.Count > idDataCount)
                        {
                            PowerlinkSupport = idData[idDataPowelinkSupportIndex];
                        }
                    }
                }
                else
                {
                    responseCode = responseFields[0];
                }
            }
        }

        public string Prefix { get; set; } = "";
        ///* Таблица устройств */
        public class ListViewData
        {
            public string ImageSource { get; set; }
            public string Name { get; set; }    // должно быть такое же как и в массиве(ответ CPU50x)
            public string ETH0 { get; set; }
            public string ETH1 { get; set; }
            public string Serial { get; set; }
            public string ResourceName { get; set; }
            /* Горячее резервирование */
            public string FailoverSupport { get; set; }
            public string PowerlinkSupport { get; set; }
            /// <summary>
            /// Set from useUdp by createTableItem.
            /// </summary>
            public bool BackColor { get; set; }
            /// <summary>
            /// Set from tableKey by createTableItem.
            /// </summary>
            public string Key { get; set; }
            public bool AuthCheckIsEnabled { get; set; }
            public string SwVersion { get; set; }
            public bool IsSimulator { get; set; }
        }


        /// <summary>
        /// Builds a table row from idData and returns null until an identification reply with at
        /// least 24 arguments has been stored. The address columns are passed through
        /// IPAddress.Parse, so malformed address text throws FormatException.
        /// </summary>
        public ListViewData createTableItem()
        {
            var viewData = new ListViewData();

            if (idData.Count >= idDataCount)
            {
                viewData.SwVersion = idData[idDataSwVersion];
                // A CPU name containing 504 is checked against MIN_VERSION_CODESYS_AUTHCHECK and
                // any other name against MIN_VERSION_ISAGRAF_AUTHCHECK; both checks need four-part
                // version text.
                if (idData[idDataNameIndex].Contains("504"))
                {
                    viewData.AuthCheckIsEnabled = Extensions.VersionIsFreshEnough(viewData.SwVersion, OthersParameters.MIN_VERSION_CODESYS_AUTHCHECK);
                }
                else
                {
                    viewData.AuthCheckIsEnabled = Extensions.VersionIsFreshEnough(viewData.SwVersion, OthersParameters.MIN_VERSION_ISAGRAF_AUTHCHECK);
                }
                string ip0 = String.Concat(IPAddress.Parse(idData[idDataEth0IPIndex]).ToString(),
                    "|",
                    IPAddress.Parse(idData[idDataEth0GatewayIndex]).ToString());
                string ip1 = String.Concat(IPAddress.Parse(idData[idDataEth1IPIndex]).ToString(),
                    "|",
                    IPAddress.Parse(idData[idDataEth1GatewayIndex]).ToString());
                viewData.Name = idData[idDataNameIndex];
                viewData.ETH0 = ip0;
                viewData.ETH1 = ip1;
                viewData.Serial = idData[idDataSerialIndex];
                viewData.ResourceName = idData[idDataResourseNameIndex];
                // Only the exact flag text 1 shows as Да; Undefine, 0 or anything else shows Нет.
                viewData.FailoverSupport = FailoverSupport == "1" ? "Да" : "Нет";
                viewData.PowerlinkSupport = PowerlinkSupport == "1" ? "Да" : "Нет";
                viewData.BackColor = useUdp;
                viewData.Key = tableKey;
                if (viewData.AuthCheckIsEnabled)
                {
                    viewData.ImageSource = "Resources/lockAuthClosed.png";
                }
                else
                {
                    viewData.ImageSource = "Resources/lockNoAuth.png";
                }
                viewData.IsSimulator = idData[idDataProductCodeIndex].Contains("999");
            }
            else
            {
                viewData = null;
            }
            return viewData;
        }

        /// <summary>
        /// Returns an empty string until idData has at least two entries.
        /// </summary>
        public string getCpuTypeName()
        {
            if (idDataNameIndex < idData.Count)
            {
                return idData[idDataNameIndex];
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string until idData has at least eight entries.
        /// </summary>
        public string getSerialNumber()
        {
            if (idDataSerialIndex < idData.Count)
            {
                return idData[idDataSerialIndex];
            }
            return "";
        }
        public bool getIsFailoverSupport()
        {
            return FailoverSupport == "1";
        }
        public bool getIsPowerlinkSupport()
        {
            return PowerlinkSupport == "1";
        }

        /// <summary>
        /// Checks the ProductCode field, whereas createTableItem looks for 999 in the product code
        /// stored in idData.
        /// </summary>
        public bool DeviceIsSimulator()
        {
            {
                return ProductCode == SIM504;
            }
        }

        public bool DeviceHasIsagraf()
        {
            return ProductCodesWithIsagraf_dec.Contains(ProductCode);
        }

        public bool DeviceHasCodesys()
        {
            return ProductCodesWithCodesys_dec.Contains(ProductCode);
        }

        /// <summary>
        /// Needs both a listed product code and a reported flag of 1, so a CPU501, or a device
        /// whose reply lacked the flag, gets false.
        /// </summary>
        public bool DeviceSupportsPowerlink()
        {
            return ProductCodesWithPowerlink_dec.Contains(ProductCode) && getIsPowerlinkSupport();
        }
        public bool isDeviceCPU503()
        {
            return ProductCode == CPU503;
        }
        public bool isDeviceCPU504()
        {
            return (ProductCode == CPU504) || (ProductCode == SIM504);
        }
        public bool isDeviceCPU545()
        {
            return ProductCode == CPU545;
        }

        public bool DeviceSupportsOpcUa()
        {
            return isDeviceCPU503() || isDeviceCPU504();
        }

        /// <summary>
        /// Only CPU501 to CPU504 and SIM504 count; CPU545 and CPU542_imx6 pass ProductCodes_dec but
        /// get false here.
        /// </summary>
        public bool isDeviceCPU()
        {
            switch (ProductCode)
            {
                case CPU501:
                case CPU502:
                case CPU503:
                case CPU504:
                case SIM504:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Slots outside 1 to 4 are ignored. Installing MK546 adds the first eth number of that
        /// slot to the CPU503 set, whatever this device's own code is: slot 2 gives eth_9, which
        /// getEthAlias maps back to slot 2, port 1. Installing another code later does not remove
        /// the name.
        /// </summary>
        public void setExtProductCode(int slot, string productCode)
        {
            if ((slot >= 1) && (slot <= CPU503_maxExts))
            {
                ExtsPresents[slot] = productCode;
                if (productCode == MK546)
                {
                    int i = slot * CPU503_maxEthInExt + 1;
                    PowerlinkEthNames[CPU503].Add("eth_" + i.ToString());
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a product code that PowerlinkEthNames does not contain.
        /// </summary>
        public void clearCPUPowerlinkEthNames(string ProductCode)
        {
            PowerlinkEthNames[ProductCode].Clear();
        }
        /// <summary>
        /// Products without extension slots use EthNames only and fall back to the raw name. For
        /// CPU503, CPU504 and SIM504, unknown names are read as eth_N with slot = (N-1)/4 and port
        /// = (N-1)%4+1, and the slot prefix is joined with the extension's alias for that port.
        /// Example: eth_6 with MK544 in slot 1 gives L2-ETH2.
        /// </summary>
        public string getEthAlias(string eth_name)
        {
            if ((ProductCode != CPU503) && (ProductCode != CPU504) && (ProductCode != SIM504))
            {
                string alias;
                // Indexing EthNames throws for a product code without an entry; only the codes
                // added in initCPUParameters have one.
                if (!EthNames[ProductCode].TryGetValue(eth_name, out alias))
                {
                    return eth_name;
                }
                return alias;
            }
            else
            {
                try
                {
                    string eth_alias;
                    if (EthNames[ProductCode].TryGetValue(eth_name, out eth_alias))
                    {
                        return eth_alias;
                    }
                    else
                    {
                        // eth_4 gives slot 0 and eth_21 gives slot 5; both fall outside 1 to 4, so
                        // the raw name is returned below.
                        int eth_num = Convert.ToInt32(eth_name.Replace("eth_", ""));
                        int slot = (eth_num - 1) / CPU503_maxEthInExt;
                        int eth_num_in_base = ((eth_num - 1) % CPU503_maxEthInExt) + 1;
                        if ((slot >= 1) && (slot <= CPU503_maxExts))
                        {
                            string ExtProductCode = ExtsPresents[slot];
                            string Prefix = ExtsPrefixes[slot];
                            // An empty slot holds "0", which has no ExtEthNames entry, so the
                            // lookup throws and the catch returns the raw name. A port number
                            // without an alias shows as the bare number after the prefix.
                            if (!ExtEthNames[ExtProductCode].TryGetValue(eth_num_in_base, out eth_alias))
                            {
                                eth_alias = eth_num_in_base.ToString();
                            }
                            return Prefix + eth_alias;
                        }
                    }
                }
                catch
                {
                    // Any failure, such as non-numeric text after eth_, gives the raw name.
                    return eth_name;
                }

            }
            return eth_name;
        }

        /// <summary>
        /// The ContainsKey check makes unknown product codes get false instead of throwing.
        /// </summary>
        public bool isEthAcceptsPowerlink(string eth_name)
        {
            return PowerlinkEthNames.ContainsKey(ProductCode) && PowerlinkEthNames[ProductCode].Contains(eth_name);
        }

        public bool isStaticRoutesEnabled()
        {
            return DeviceHasIsagraf() || DeviceHasCodesys();
        }

        /// <summary>
        /// Shared log writer from LogWriter.SingletonPoint, used by the signature and cipher code.
        /// </summary>
        private LogWriter logger = LogWriter.SingletonPoint;
    }
}
