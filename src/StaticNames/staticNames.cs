using System.Collections.Generic;
using MK500IODevices;

namespace StaticNames
{
	public static class ApplicationInfo
	{
		public const string APP_VERSION = "5.1.0.6";
		public const string BDAY = "2023-05-15";
		/// <summary>
		/// Built once from APP_VERSION and BDAY when the class is first used. It is static rather
		/// than const because it is an interpolated string.
		/// </summary>
		public static string TITLE_APP = $"MKLogic500 CPU 50x configurator v{APP_VERSION} ({BDAY})";
		/// <summary>
		/// Static and writable, so code elsewhere can change it at run time.
		/// </summary>
		public static LogWriter.logLevel LOG_LEVEL = LogWriter.logLevel.None;

	}
	/// <summary>
	/// Commands are plain text built as verb plus key. Verbs end in a space, so _SET + _NTP gives
	/// "set ntp", the same text as CMD_SET_NTP. Changing a verb or key means updating the matching
	/// CMD_ constants as well.
	/// </summary>
	public class GlobalCommands
    {
		/// <summary>
		/// Two placeholders with a trailing colon, e.g. string.Format with "a" and "b" gives
		/// "a:b:".
		/// </summary>
		public const string PARTITION_FORMAT_CMD = "{0}:{1}:";
		public const string OK = "ok";
		public const string FAIL = "fail";
		public const string _NTP = "ntp";
		public const string _SERVER = "server";
		public const string _ETH = "eth_";
		public const string _ROUTE = "route_";
		public const string _SET = "set ";
		public const string _GET = "get ";
		public const string _STOP = "stop ";
		public const string _START = "start ";
		public const string _RESTART = "restart ";
		public const string _CHECK = "check ";
		public const string _PASSWORD = "password ";
		public const string _FAILOVER = "failover";
		public const string _SPECIALS = "specials";
		public const string _EXTS = "exts";
		public const string _DATETIME = "currentdt";
		public const string _TIMEZONE = "currenttz";
		public const string _ETH_COUNT = "eth_count";
		public const string _ROUTE_COUNT = "route_count";
		public const string _ALLOWED_IP_COUNT = "allowed_ip_count";
		public const string _APPS_STATE = "apps_state";
		public const string _APPS_VERSION= "apps_version";
		public const string _FIRST_MESSAGE = "first_message";
		public const string _NEXT_MESSAGE = "next_message";
		public const string _PLC_SERIALMONITOR = "plc_serialmonitor";
		public const string _WEBSERVER = "webserver";
		public const string _RSYSLOG = "rsyslog";
		public const string _IP = "ip";
		public const string _CLEAR = "clear ";
		public const string _FIRMWARE = "firmware";
		public const string ROUTE = "route";
		public const string ALLOWED_IP = "allowed_ip";
		public const string _APPLY = "apply ";
		public const string _MOVE = "move ";
		public const string _DELETE = "delete ";
		public const string _CPU_PARAM = "cpu ";
		public const string _FTP_PARAM = "ftp_";
		/// <summary>
		/// The leading underscore joins it to a key, so _NTP + _SYNC gives "ntp_cpusync", as in
		/// CMD_START_NTP_SYNC.
		/// </summary>
		public const string _SYNC = "_cpusync";
		public const string _ISAGRAF_PROGRAM_STATE = "isagraf_program_state";
		public const string _MASK_IP_ADDRESSES = "mask_ip_addresses";
		public const string CMD_ACP_HANDSHAKE = "ISaGRAF Workbench ACP";
		public const string CMD_GET_ETH_COUNT = "get eth_count"; // get количество сетевых интерфейсов
		public const string CMD_GET_ROUTE_COUNT = "get route_count"; // get количество маршрутов
		public const string CMD_GET_ALLOWED_IP_COUNT = "get allowed_ip_count"; // get количество разрешенных IP адресов
		public const string CMD_SET_BLINK = "blink"; // set подсветить
		public const string CMD_CLEAR_FIRMWARE = "clear firmware";
		public const string CMD_CLEAR_ROUTE = "clear route";



		public const string CMD_APPLY_SYSTEM_PATCH = "apply system patch";
		/// <summary>
		/// The text starts with "start ", not "apply ", despite the name.
		/// </summary>
		public const string CMD_APPLY_DIAGNOSTIC_PATCH = "start diag collection";


		public const string CMD_SET_ALLOWED_IP = "set allowed_ip";
		public const string CMD_CLEAR_ALLOWED_IP = "clear allowed_ip";
		public const string CMD_GET_ALLOWED_IP = "get allowed_ip";


		public const string CMD_SET_ETH = "set eth_"; // set конфигурация сетевого интерфейса
		public const string CMD_GET_ETH = "get eth_"; // get конфигурация сетевого интерфейса

		public const string CMD_SET_ROUTE = "set route_"; // set конфигурация маршрута
		public const string CMD_GET_ROUTE = "get route_"; // get конфигурация маршрута

		public const string CMD_GET_NTP = "get ntp"; // get текущее состояние NTP

		public const string CMD_SET_NTP = "set ntp"; // set конфигурация NTP

		public const string CMD_STOP_NTP = "stop ntp"; // stop job NTP

		public const string CMD_START_NTP = "start ntp"; // start job NTP

		public const string CMD_RESTART_NTP = "restart ntp";// restart job NTP

		public const string CMD_STOP_NTP_SERVER = "stop ntpserver"; // stop ntp server

		public const string CMD_START_NTP_SERVER = "start ntpserver"; // start ntp server


		public const string CMD_STOP_NTP_SYNC = "stop ntp_cpusync"; // stop ntpcpusync - согласование времени PLC из NTP сервера

		public const string CMD_START_NTP_SYNC = "start ntp_cpusync"; // start ntpcpusync - согласование времени PLC из NTP сервера


		public const string CMD_GET_FAILOVER = "get failover"; // получить конфигурацию Failover

		public const string CMD_SET_FAILOVER = "set failover"; // установить конфигурацию Failover


		public const string CMD_GET_SPECIALS = "get specials"; // получить конфигурацию _specials

		public const string CMD_GET_EXTS = "get exts"; // получить конфигурацию _exts

		public const string CMD_SET_SPECIALS = "set specials"; // установить конфигурацию _specials


		public const string CMD_APPLY_NETCONFIG = "apply netconfig"; // рестарт аппликаций 


		public const string CMD_GET_DATETIME = "get currentdt"; // получить текущую дату и время контроллера


		public const string CMD_GET_TIMEZONE = "get currenttz"; // получить текущую временную зону контроллера


		public const string CMD_SET_DATETIME = "set currentdt"; // установить дату и время контроллера


		public const string CMD_SET_TIMEZONE = "set currenttz"; // установить временную зону контроллера


		public const string CMD_GET_APPS_STATE = "get apps_state"; // получить состояния аппликаций, входящих в SYS_Interface


		public const string CMD_GET_APPS_VERSION = "get apps_version"; // получить стеке версий


		public const string CMD_STOP_PLC_SERIALMONITOR = "stop plc_serialmonitor"; // управление проц Serial Monitor


		public const string CMD_START_PLC_SERIALMONITOR = "start plc_serialmonitor"; // управление проц Serial Monitor


		public const string CMD_RESTART_PLC_SERIALMONITOR = "restart plc_serialmonitor"; // управление проц Serial Monitor


		public const string CMD_START_WEBSERVER = "start webserver"; // управление webserver


		public const string CMD_STOP_WEBSERVER = "stop webserver"; // управление webserver


		public const string CMD_GET_ISAGRAF_PROGRAM_STATE = "get isagraf_program_state"; // получить состояния TCP_APP.


		public const string CMD_GET_FIRST_MESSAGE = "get first_message"; // получить первый диагностическое сообщение


		public const string CMD_GET_NEXT_MESSAGE = "get next_message"; // получить следующее диагностическое сообщение


		public const string CMD_ENCRYPT_SETTING = "encrypt setting"; // запруск механизма шифрования
		public const string CMD_APPLY_ENCRYPT_SETTING = "apply encrypt setting"; // запруск механизма шифрования
		public const string CMD_SET_DEFAULT_ENCRYPT = "set default encrypt setting"; // установить конфигурацию по умолчанию
		public const string CMD_GET_ENCRYPT_SETTING = "get encrypt setting"; // получить конфигурацию состояние шифрования
		public const string CMD_DELETE_ENCRYPT_SETTING = "delete encrypt setting"; // Удалить файл настроек шифрования
		public const string CMD_MOVE_DEFAULT_ENCRYPT = "move encrypt setting"; // Переместить файл настроек шифрования

		public const string CMD_GET_RSYSLOG_DATA = "get rsyslog";// получить настройки rsyslog
		public const string CMD_SET_RSYSLOG_DATA = "set rsyslog";// применить настройки rsyslog
		public const string CMD_START_RSYSLOG_DATA = "start rsyslog";// запустить настройки rsyslog
		public const string CMD_STOP_RSYSLOG_DATA = "stop rsyslog";// остановить настройки rsyslog


		/// <summary>
		/// The trailing space separates the password text appended after it.
		/// </summary>
		public const string CMD_CHECK_PASSWORD = "check password "; // проверить пароль 
		public const string CMD_SET_PASSWORD = "set password "; // задать пароль 
		public const string CMD_SET_FTP_PASSWORD = "set ftp_password "; // задать ftp пароль 

		/// <summary>
		/// Same text as CMD_GET_ALLOWED_IP, so the controller receives identical requests from
		/// either.
		/// </summary>
		public const string CMD_GET_ALLOWED_IP_STATUS = "get allowed_ip"; // состояние межсетевого экрана
		public const string CMD_START_ALLOWED_IP = "start allowed_ip"; // включить межсетевой экран
		public const string CMD_STOP_ALLOWED_IP = "stop allowed_ip"; // выключить межсетевой экран
		public const string CMD_APPLY_ALLOWED_IP = "apply allowed_ip"; // применить список разрешенных Ip адресров

		public const string CMD_GET_MASK_IP_ADDRESSES = "get mask_ip_addresses";//получить настройки маскирования IP адресов
		public const string CMD_SET_MASK_IP_ADDRESSES = "set mask_ip_addresses";//установить настройки маскирования IP адресов

		// commands set
		public const string CMDS_SET_NO_WAIT = "apply netconfigstart plc_serialmonitor";

		// commands_set
		public const string CMDS_SET_OKFAIL = "set blink start restart stop clear apply move delete check ";
		/// <summary>
		/// Whole commands whose own texts contain spaces, so this cannot be split on spaces into
		/// commands. Every entry repeats a CMD_ constant's text, e.g. "start diag collection" is
		/// CMD_APPLY_DIAGNOSTIC_PATCH, so renaming a command needs this string edited too.
		/// </summary>
		public const string CMDS_SET_PROLONGED = "start plc_serialmonitor stop plc_serialmonitor restart plc_serialmonitor clear firmware start webserver stop webserver apply system patch start diag collection apply netconfig";
		
	}

	/// <summary>
	/// PAR_APPS_STATE and PAR_APPS_VERSION hold the same text as GlobalCommands._APPS_STATE and
	/// _APPS_VERSION.
	/// </summary>
	public class AppsStateParameters
	{
		public const string PAR_APPS_STATE = "apps_state";
		public const string PAR_APPS_VERSION = "apps_version";
		public const string PAR_APPS_PLCSBUSDRIVER = "PLCBusDriver";
		public const string PAR_APPS_NANOBROKER = "NanoBroker";
		public const string PAR_APPS_PLCSERIALMONITOR = "PLCSerialMonitor";
		public const string PAR_APPS_PLCCONFIGSERVER = "PLCConfigServer";
		public const string PAR_APPS_PLCISAGRAF = "ISaGRAF";
		public const string PAR_APPS_PLCCODESYS = "Codesys";
		public const string PAR_APPS_PLCISAVM = "ISaVM";
		public const string PAR_APPS_PLCINDICATE = "PLCIndicate";
		public const string PAR_APPS_PLCPOWERLINK_MN = "PLCPowerlink_MN";
		public const string PAR_APPS_PLCPOWERLINK_CN = "PLCPowerlink_CN";
		public const string PAR_APPS_PLCDIAG = "PLCDiag";
		public const string PAR_APPS_PLCSTACK = "Общая версия";
		public const string PAR_APPS_EMBEDEDPLIS = "Версия ПЛИС";
		public const string PAR_APPS_EXTPLIS = "Версия ПЛИС ext";
	}

	public class EthStateParameters
	{
		public const string PAR_ETH = "eth";
		public const string PAR_ETH_Id = "eth_";
		public const string PAR_ETH_COUNT = "eth_count";
		public const string PAR_ETH_INDEX = "key";
		public const string PAR_ETH_IPV4 = "ip";
		public const string PAR_ETH_IPV4_SEC = "ip_sec";
		public const string PAR_ETH_MASK = "mask";
		public const string PAR_ETH_GATEWAY = "gateway";
		public const string PAR_ETH_MAC = "mac";
		public const string PAR_ETH_DHCP = "dhcp";
		public const string PAR_ETH_USE_GATEWAY = "usegateway";
		public const string PAR_ETH_ISUP = "isup";
		// ПОЛЕЙ В СПИСКЕ ETH, давайте вынесем в константу
		public const int ETH_FIELDS_COUNT = 9;

		// ПОЛЕЙ В СПИСКЕ ROUTE, давайте вынесем в константу
		public const int ROUTE_FIELDS_COUNT = 5;

	}

	public class RsyslogRules
	{
		public const int countIpRsyslog = 4;

		public const string PAR_APP_ERROR = "err";
		public const string PAR_AUTH = "auth";
		public const string PAR_AUTHP = "authp";
		public const string PAR_FTP = "ftp";
		public const string PAR_LINK = "lnk";
		public const string PAR_DAEMON = "dmn";
		public const string PAR_CHRONY = "chro";
		public const string PAR_PLC = "plc";
		public const string PAR_ISAGRAF = "rnt";
		public const string PAR_UPDATE = "upd";
		public const string PAR_SDCARD = "mmc";
	}
	public class NTPStateParameters
	{
		public const string PAR_NTP = "ntp";
		public const string PAR_NTP_PRIMARY = "primary ntp";
		public const string PAR_NTP_SECONDARY = "secondary ntp";
		public const string PAR_NTP_STATE = "ntpd state";
		public const string PAR_NTP_SERVER_ABSENT = "Отсутствует";
		public const string PAR_NTP_SERVER_NAME_ERROR = "Нельзя использовать пробел в адресе сервера";

	}
	public class OthersParameters
	{
		/// <summary>
		/// Only the first two octets with a trailing dot, not a complete address.
		/// </summary>
		public const string DEFAULT_IP = "192.168.";
		public const string MIN_VERSION_ISAGRAF_AUTHCHECK = "1.3.6.0";
		public const string MIN_VERSION_ISAGRAF_WINSCP = "1.3.8.0";
		public const string MIN_VERSION_CODESYS_AUTHCHECK = "0.0.1.1";
		public const string MIN_VERSION_CODESYS_WINSCP = "0.0.2.8";
		public const string PLC_CONFIG_SERVER_MIN_RSYSLOG = "0.10.1.2";
		public const string PLC_CONFIG_SERVER_MIN_ALLOWED_IP = "1.0.1.1";
		public const string PLC_CONFIG_SERVER_MIN_NTPSERVER_CONFIG = "1.0.2.0";
		public const string PLC_CONFIG_SERVER_MIN_FTP_PASSWORD_CHANGE = "1.0.2.2";
		public const string PLC_CONFIG_SERVER_MIN_OPCUA= "1.1.0.0";
		public const string PLC_CONFIG_SERVER_MIN_INTERFACE_OFF = "1.1.0.4";
		public const string PLC_CONFIG_SERVER_MIN_MASKING = "1.1.0.5";
		public const string PLC_CONFIG_SERVER_MIN_NTP_SYNC = "1.1.0.1";
		
		public const string ZERO_VERSION_STR = "0.0.0.0";
		/// <summary>
		/// Same text as ZERO_VERSION_STR, kept under a separate name for its meaning.
		/// </summary>
		public const string ZERO_IP_ADDRESS_STR = "0.0.0.0";
		public const string PARAM_IS_ENABLED = "1";
		public const string PARAM_IS_DISABLED = "0";
		/// <summary>
		/// The string and char separators must stay the same characters.
		/// </summary>
		public const string SEPARATOR_STR = ";";
		public const string SEPARATOR_STR_EMPTY = " ";
		public const char SEPARATOR_CHR = ';';
		public const char SEPARATOR_CHR_EMPTY = ' ';
		public const string DASH_SEPARATOR = "-";
		public const int KEY_LEN = 64;
		/// <summary>
		/// Milliseconds, so 3000 is 3 s. The 100 ms queue tick below runs 30 times within one
		/// answer timeout.
		/// </summary>
		public const int ANSWER_TIMEOUT = 3000; // таймаут ответа по порту
		public const int QUEUE_CHECKING_TIMER_TICK = 100; // тик таймера, в котором проверяется очередь команд, которые нужно отправить ( не весь список)
		/// <summary>
		/// 5000 ms is 5 s. The encryption wait below is 120000 ms, which is 2 minutes.
		/// </summary>
		public const int WAITING_FOR_CMD_TIMER_TICK = 5000; //тик таймера запаса времени в 5 секунд, в котором формируется список комманд, которые можно отправить 
		public const int WAITING_FOR_ENCRYPT_SETTINGS = 120000; // запас времени в 2 минуты на завершения шифрования настроек файла.

		public const string PREFIX_CONST = "PREFIX__";
		/// <summary>
		/// Exactly 32 ASCII characters, so 32 bytes. PREFIX_CONST above is 8.
		/// </summary>
		public const string POSTFIX_CONST = "POSTFIX_PLACEHOLDER_32_BYTES_LEN";
		/// <summary>
		/// Unlike the other PAR_ values, this holds a full command, the same text as
		/// CMD_GET_RSYSLOG_DATA.
		/// </summary>
		public const string PAR_RSYSLOG = "get rsyslog";
		public const string PAR_DATETIME = "currentdt";
		public const string PAR_TIMEZONE = "currenttz";
		public const string PAR_ISAGRAF_PROGRAM_STATE = "isagraf_program_state";
		/// <summary>
		/// A single space, not empty. EMPTY below is the zero-length string.
		/// </summary>
		public const string PAR_STATE_EMPTY = " ";
		public const string PAR_STATE_RUN = "Работает";
		public const string PAR_STATE_ERROR = "Ошибка";
		public const string PAR_STATE_STOP = "Остановлен";
		public const string PAR_STATE_UNKNOWN = "Неизвестен";
		public const string PAR_STATE_START = "Запустить";
		public const string PAR_STATE_IS_ON = "Включён";
		public const string PAR_STATE_IS_OFF = "Выключен";
		public const string PAR_STATE_ON = "Включить";
		public const string PAR_STATE_OFF = "Выключить";
		public const string PAR_FIRSTMESSAGE = "first_message";
		public const string PAR_NEXTMESSAGE = "next_message";
		/// <summary>
		/// The trailing space separates the text appended after it.
		/// </summary>
		public const string PAR_FINDDEVICE = "Поиск устройств ";
		public const string PAR_BLINK = "Подсветить ";
		public const string EMPTY = "";
		public const string PASSWORD_DEFAULT = "isagraf";
		public const string LOGIN_DEFAULT = "isagraf";
		public const string NO = "Нет";
		public const string YES = "Да";
		public const string PATH_NO_AUTH = "Resources/lockNoAuth.png";
		public const string PATH_AUTH_CLOSED = "Resources/lockAuthClosed.png";
		public const string PATH_AUTH_OK = "Resources/lockAuthOK.png";
	}

	/// <summary>
	/// Names are built by joining parts, e.g. _IP + _LABEL gives "ipLabel" (PAR_IP_LABEL) and _IP +
	/// _BOX gives "ipBox" (PAR_IP_BOX). The joined constants must stay equal to the concatenations.
	/// </summary>
	public class ControlsNamesParameters
	{
		public const string _LABEL = "Label";
		public const string _IP = "ip";
		public const string _IP_SEC = "ip_sec";
		public const string _MASK = "mask";
		public const string _MAC = "mac";
		public const string _GATEWAY = "gateway";
		public const string _BOX = "Box";

		// Имена TextBlock-ов, для параметров сетевых интерфейсов, отвечающих за показ главного ip интерфейса
		public const string TITLE_IP_NAME = "IP адрес (PR)"; // имя TextBlock-а с фиксированным значением "IP адрес"
		public const string TITLE_IP_SEC_NAME = "IP адрес (SE)"; // имя TextBlock-а с фиксированным значением "IP адрес"
		public const string TITLE_MASK_NAME = "Маска подсети"; // имя TextBlock-а с фиксированным значением "Маска подсети"
		public const string TITLE_MAC_NAME = "MAC адрес";  //имя TextBlock-а с фиксированным значением "MAC адрес"
		public const string TITLE_GATEWAY_NAME = "IP адрес шлюза"; // имя TextBlock-а с фиксированным значением "IP адрес шлюза"

		public const string PAR_IP_NAME = "ip"; // имя Control; содержит ip адрес интерфейса eth0
		public const string PAR_IP_SEC_NAME = "ip_sec"; // имя Control; содержит ip адрес интерфейса eth0
		public const string PAR_MASK_NAME = "mask"; // имя Control; содержит маску подсети
		public const string PAR_MAC_NAME = "mac"; // имя Control; содержит mac адрес
		public const string PAR_GATEWAY_NAME = "gateway"; // имя Control; содержит gateway
		public const string PAR_DHCP_CHECK = "dhcp"; // имя Control; содержит dhcp
		public const string PAR_USEGATEWAY_CHECK = "usegateway"; // имя Control; содержит usegateway

		public const string PAR_IP_LABEL = "ipLabel"; // имя Control; содержит ip адрес интерфейса eth0
		public const string PAR_IP_SEC_LABEL = "ip_secLabel"; // имя Control; содержит ip адрес интерфейса eth0
		public const string PAR_MASK_LABEL = "maskLabel"; // имя Control; содержит маску подсети
		public const string PAR_MAC_LABEL = "macLabel"; // имя Control; содержит mac адрес
		public const string PAR_GATEWAY_LABEL = "gatewayLabel"; // имя Control; содержит gateway


		public const string PAR_IP_BOX = "ipBox"; // имя Box; которое формируется по Key, этого control-а формируется Box1Tx для значения ip0
		public const string PAR_IP_SEC_BOX = "ip_secBox"; // имя Box; которое формируется по Key, этого control-а формируется Box1Tx для значения ip0
		public const string PAR_MASK_BOX = "maskBox"; // имя Box; которое формируется по Key, этого control-а формируется Box2Tx для значения mask
		public const string PAR_MAC_BOX = "macBox"; // имя Box; которое формируется по Key, этого control-а формируется Box3Tx для значения mac
		public const string PAR_GATEWEY_BOX = "gatewayBox"; // имя Box; которое формируется по Key, этого control-а формируется Box4Tx для значения gateway

	}

	/// <summary>
	/// Codes are strings, so matching is by exact text; "-1" is not "-01".
	/// </summary>
	public class ApplicationStateCode
    {
		public const string Absent = "-100";
		public const string Stop = "-1";
		public const string Run = "0";
		public const string Sleep = "1";
		public const string UWait = "2";
		public const string Zombie = "3";
		public const string SigStop = "4";
		public const string Wait = "5";
		public const string Idle = "6";
		public const string Dead = "7";
		public const string WakeKill = "8";
		public const string TraceStop = "9";
		public const string Parked = "10";

	}
	public class StateGroup
    {
		public string State { get; set; }
		public int Color { get; set; }
	}
	public class ApplicationState
	{
		/// <summary>
		/// Absent ("-100") has no entry, so looking it up needs TryGetValue or ContainsKey. Color
		/// groups are 0 for Run, Sleep, UWait, Wait and Parked, 1 for Stop, SigStop and Idle, and 2
		/// for Zombie, Dead, WakeKill and TraceStop. Sleep shows the same label as Run.
		/// </summary>
		public static Dictionary<string, StateGroup> Code = new Dictionary<string, StateGroup>
		{
			{ ApplicationStateCode.Stop, new StateGroup{ Color = 1, State = OthersParameters.PAR_STATE_STOP } },
			{ ApplicationStateCode.Run, new StateGroup{ Color = 0, State = OthersParameters.PAR_STATE_RUN } },
			{ ApplicationStateCode.Sleep, new StateGroup{ Color = 0, State = OthersParameters.PAR_STATE_RUN } },
			{ ApplicationStateCode.UWait, new StateGroup{ Color = 0, State = "UWait" } },
			{ ApplicationStateCode.Zombie, new StateGroup{ Color = 2, State = "Zombie" } },
			{ ApplicationStateCode.SigStop, new StateGroup{ Color = 1, State = "SigStop" } },
			{ ApplicationStateCode.Wait, new StateGroup{ Color = 0, State = "Wait" } },
			{ ApplicationStateCode.Idle, new StateGroup{ Color = 1, State = "Idle" } },
			{ ApplicationStateCode.Dead, new StateGroup{ Color = 2, State = "Dead" } },
			{ ApplicationStateCode.WakeKill, new StateGroup{ Color = 2, State = "WakeKill" } },
			{ ApplicationStateCode.TraceStop, new StateGroup{ Color = 2, State = "TraceStop" } },
			{ ApplicationStateCode.Parked, new StateGroup{ Color = 0, State = "Parked" } },
		};
	}
}
