using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Garmerel.IO;
using System.Text;
using Garmerel.Extension;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

using Garmerel.Native.Crossplatform;


/// <summary>
/// Debug 에러로그의 경우 최근의 5개의 로그와 함께 파일에 저장후 다음 실행시 중복되지 않은 에러 로그를 서버로 보낸다.(Elastic)
/// </summary>
public class DebugLogger : MonoBehaviour
{
    /// <summary>
    /// 서버로 전송할 시스템 정보 (json)
    /// </summary>
    [Serializable]
    private struct SystemInfoData
    {
        public string model;
        public string os;
        public string memory;
        public string lang;
    }

    /// <summary>
    /// Static so the nested LogForm can append sent messages to server.log. It stays empty until
    /// CreateLogFile runs.
    /// </summary>
    private static string _logServerFileFullName = string.Empty;

    /// <summary>
    /// 로거가 생성된 시점의 시간.
    /// </summary>
    private DateTime _startTime;

    /// <summary>
    /// 로그 파일에 작성한 로그 수 , 50개가 넘어가면 클리어.
    /// </summary>
    private int _countError;

    /// <summary>
    /// 로그 메세지 최대 길이
    /// </summary>
    private const int MAX_MESSAGE_LENGTH = 250;

    /// <summary>
    /// Debug Log Callback 발생시 최근에 보낸 로그를 5개의 cache log 저장.
    /// </summary>
    private const int MAX_DEBUG_LOG = 5;

    /// <summary>
    /// log file에 error 50개가 저장되면 리셋함.
    /// </summary>
    private const int MAX_QUANTITY_ERROR = 50;

    /// <summary>
    /// 서버에 전송한 error log 기록이 1000개 이상이면 기록을 지운다.
    /// 만약 지우지 않게 된다면 매번 로그를 읽어오기 때문에 어플의 성능이 저하될 수 있다.
    /// </summary>
    private const int MAX_QUANTITY_SERVER_ERROR = 1000;

    /// <summary>
    /// PlayerPrefs key holding the build version seen at the previous launch.
    /// </summary>
    private const string CURRENT_VERSION_KEY = "DebugObserverVer";
    /// <summary>
    /// 로그파일 작성 디렉토리
    /// </summary>
    private const string LOG_DIRECTORY_NAME = "Log";

    /// <summary>
    /// 로그파일 이름
    /// </summary>
    private const string LOG_FILE_NAME = "error.log";

    /// <summary>
    /// 서버 로그파일 이름
    /// </summary>
    private const string LOG_SERVER_FILE_NAME = "server.log";

    /// <summary>
    /// 로그파일의 풀 경로(file 명 완료)
    /// </summary>
    private string _logFileFullName;

    /// <summary>
    /// 로그서버 경로.
    /// </summary>
    private const string LOG_PF_URL = "https://log.example/elastic.php";

    /// <summary>
    /// 싱글톤
    /// </summary>
    private static DebugLogger _instance;

    /// <summary>
    /// Sent as the index field of every report.
    /// </summary>
    public string elasticSearchDb = "neon";

    /// <summary>
    /// 최근 5개 로그(화면에서 제일 상단에 보이는 로그) 캐시.
    /// </summary>
    private readonly List<string> _debugLog = new List<string>(MAX_DEBUG_LOG + MAX_DEBUG_LOG);

    /// <summary>
    /// 현재 사용자 디바이스 정보
    /// </summary>
    private static SystemInfoData SystemInfo = new SystemInfoData();

    /// <summary>
    /// 에러가 발생한 사용자를 구분하자.
    /// </summary>
    private static string Platform { get { return "and"; } }

    /// <summary>
    /// 빌드 타입 (debug / release)
    /// </summary>
    private static string BuildType
    {
        get { return Debug.isDebugBuild ? "debug" : "release"; }
    }

    /// <summary>
    /// 로그의 최초 발생 시점을 확인하기 위해 인스턴스 생성시 시간을 기록한다.
    /// </summary>
    private void Awake()
    {
        // The static logging methods do nothing until this Awake has set the instance.
        _instance = this;
        _startTime = DateTime.Now;

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 시작할때, log 찍어 보내주기.
    /// </summary>
    private void Start()
    {
        // An error logged before this Start has already created the log file.
        if (_logFileFullName == null)
        {
            CreateLogFile();
        }
    }

    private void OnDestroy()
    {
    }

    /// <summary>
    /// 로그 구조 {메세지, 실행시간, 최근 로그, 호출 스텍} 파일에 로그 저장.
    /// </summary>
    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        // 로그에 아무것도 없으면 파일이 꽉차기때문에 저장 안함
        if (string.IsNullOrEmpty(logString))
            return;

        // log size 축소.
        if (logString.Length > MAX_MESSAGE_LENGTH)
            logString = logString.Substring(0, MAX_MESSAGE_LENGTH);

        // The message and the recent messages each take one line of the block below.
        logString = logString.Replace('\r', ' ').Replace('\n', ' ');

        // Keeps at most MAX_DEBUG_LOG recent messages. The oldest is dropped first, and the
        // current message is always the last one.
        while (_debugLog.Count >= MAX_DEBUG_LOG)
        {
            _debugLog.RemoveAt(0);
        }

        _debugLog.Add(logString);

       

        // Every type enters the recent-message list, but only Error, Exception and Assert are
        // written to the file.
        if (type != LogType.Error && type != LogType.Exception && type != LogType.Assert)
            return;

        // File block layout, one item per line: "type : message", time elapsed since Awake, the
        // recent messages joined by three spaces, the stack trace lines, and then an empty line
        // that ends the block. AppendServerLogFile and GetJson rely on this order.
        StringBuilder sb = new StringBuilder();

        // error type, message, startup time
        sb.AppendFormat("{0} : {1}", type, logString);
        sb.AppendLine();
        // TimeSpan text: 1 hour 2 minutes 3.5 seconds after Awake prints as "01:02:03.5000000".
        var currentTime = (DateTime.Now - _startTime).ToString();
        sb.AppendLine(currentTime);

        // debug ring buffer log
        foreach (string log in _debugLog)
        {
            sb.Append(log);
            sb.Append("   ");
        }
        sb.AppendLine();

        // stack trace
        sb.Append(stackTrace);
        WriteLogFile(sb);
    }

    // 로깅 api overriding

    /// <summary>
    /// 로깅 함수1.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="context">Context.</param>
    public static void Log(object message, UnityEngine.Object context = null)
    {
        if (_instance == null)
            return;

        // Calls ToString on message, so a null message throws.
        _instance.HandleLog(message.ToString(), string.Empty, LogType.Log);
    }

    /// <summary>
    /// 로깅 함수2.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="context">Context.</param>
    public static void LogWarning(object message, UnityEngine.Object context = null)
    {
        if (_instance == null)
            return;

        _instance.HandleLog(message.ToString(), string.Empty, LogType.Warning);
    }

    /// <summary>
    /// Warnings only enter the recent-message list and never reach the file.
    /// </summary>
    public static void LogWarning(object message, object stack)
    {
        if (_instance == null)
            return;

        _instance.HandleLog(message.ToString(), stack.ToString(), LogType.Warning);
    }

    /// <summary>
    /// 로깅 함수3.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="context">Context.</param>
    public static void LogException(object message, UnityEngine.Object context = null)
    {
        if (_instance == null)
            return;

        string stackTrace = StackTraceUtility.ExtractStackTrace();

        _instance.HandleLog(message.ToString(), stackTrace, LogType.Exception);
    }

    public static void LogException(object message, object stack)
    {
        if (_instance == null)
            return;

        // An empty stack is replaced with the trace captured at this call.
        if (string.IsNullOrEmpty(stack.ToString()))
        {
            stack = StackTraceUtility.ExtractStackTrace();
        }

        _instance.HandleLog(message.ToString(), stack.ToString(), LogType.Exception);
    }

    /// <summary>
    /// 로깅 함수4.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="context">Context.</param>
    public static void LogError(object message, UnityEngine.Object context = null)
    {
        if (_instance == null)
            return;

        string stackTrace = StackTraceUtility.ExtractStackTrace();

        _instance.HandleLog(message.ToString(), stackTrace, LogType.Error);
    }

    /// <summary>
    /// 스텍 트레이스 문자열이 있는 경우 강제로 합치기
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="stack">stack String</param>
    public static void LogError(object message, object stack)
    {
        if (_instance == null)
            return;

        if (string.IsNullOrEmpty(stack.ToString()))
        {
            stack = StackTraceUtility.ExtractStackTrace();
        }

        _instance.HandleLog(message.ToString(), stack.ToString(), LogType.Error);
    }

    /// <summary>
    /// 로그 저장 기존 로그에 이어 append
    /// </summary>
    /// <param name="logString">Log string.</param>
    private void WriteLogFile(StringBuilder logString)
    {
        // This newline produces the empty line that closes the block for AppendServerLogFile.
        logString.AppendLine();
        // An error logged by another component before this logger's Start creates the file first.
        if (_logFileFullName == null)
        {
            CreateLogFile();
        }
        File.AppendAllText(_logFileFullName, logString.ToString());
        _countError += 1;

        // After 50 writes in this run the file is overwritten with only the newest block. The
        // counter restarts at 1 to count that block.
        if (_countError >= MAX_QUANTITY_ERROR)
        {
            File.WriteAllText(_logFileFullName, logString.ToString());
            _countError = 1;
        }
    }

    /// <summary>
    /// 로그 파일 생성, PersistentDataPath 하위 디렉토리 "Log/error.log".
    /// </summary>
    private void CreateLogFile()
    {
        var logDir = Application.persistentDataPath + "/" + LOG_DIRECTORY_NAME;
        _logFileFullName = logDir + "/" + LOG_FILE_NAME;
        _logServerFileFullName = logDir + "/" + LOG_SERVER_FILE_NAME;

        if (!Directory.Exists(logDir))
        {
            Directory.CreateDirectory(logDir);
        }

        var dataSendList = new List<string>(MAX_QUANTITY_SERVER_ERROR);

        // The stored value is read before it is overwritten. A missing key reads as the current
        // version, so only a stored version that differs takes the path that empties both files.
        var version = PlayerPrefs.GetString(CURRENT_VERSION_KEY, CurrentVersion);
        PlayerPrefs.SetString(CURRENT_VERSION_KEY, CurrentVersion);

        if (version.Equals(CurrentVersion))
        {
            if (File.Exists(_logServerFileFullName))
            {
                dataSendList = ReadServerLogFile(dataSendList);
            }
            else
            {
                File.Create(_logServerFileFullName).Close();
            }

            if (File.Exists(_logFileFullName))
            {
                // error.log left by earlier runs is parsed and sent here.
                AppendServerLogFile(dataSendList);
            }
            else
            {
                File.Create(_logFileFullName).Close();
            }
        }
        else
        {//처음 설치되었더나, 버젼이 새로운 경우에는 지운다.
            File.Create(_logServerFileFullName).Close();
            File.Create(_logFileFullName).Close();
        }
    }

    /// <summary>
    /// 서버에 전송한 로그 목록을 읽는다.
    /// </summary>
    /// <param name="errorList">List<string> => Error Line.</param>
    /// <returns>읽은 로그가 추가된 목록</returns>
    private static List<string> ReadServerLogFile(List<string> errorList)
    {
        // Each non-empty line is the first line of an error already sent. These lines serve as the
        // duplicate keys.
        var lines = File.ReadAllLines(_logServerFileFullName);

        foreach (var line in lines)
        {
            if (string.IsNullOrEmpty(line))
            {
                continue;
            }
            errorList.Add(line);
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log(string.Format("DebugLogger : ReadServerLogFile {0}", errorList.Count));
        }

        // At 1000 or more entries the file is emptied, but the list still holds them for this
        // run's duplicate check.
        if (errorList.Count >= MAX_QUANTITY_SERVER_ERROR)
        {
            File.Create(_logServerFileFullName).Close();
        }
        return errorList;
    }

    #region 서버전송, 쓰레드 X  for Elastic

    /// <summary>
    /// 로그 파일에서 중복되지 않은 에러를 읽어 서버로 전송.
    /// </summary>
    /// <param name="errorSendList">Error send list.</param>
    private void AppendServerLogFile(List<string> errorSendList)
    {
        // Without network the method returns before error.log is emptied, so its entries wait for
        // a later launch.
        if (!DeviceInfo.IsNetworkAvailable())
        {
            return;
        }

        var lines = File.ReadAllLines(_logFileFullName);

        var isFirstLine = true;
        bool isRead = false;
        LogForm errorForm = null;
        var formList = new List<LogForm>(MAX_QUANTITY_ERROR);

        // Blocks are split on empty lines. A block is queued only when an empty line follows it,
        // so a last block without one is dropped.
        foreach (var line in lines)
        {
            //한줄 한줄 읽는다.
            if (string.IsNullOrEmpty(line))
            {//내용이 없는 경우, 로그문의 시작 조건
                //하나의 로깅 문을 끝냄
                if (isRead)
                {
                    formList.Add(errorForm);
                }

                isFirstLine = true;
                isRead = false;
                continue;
            }

            //내용이 존재할 때 , 실제로 읽기 시작한다.
            if (isFirstLine)
            {//로그문의 내용 메세지
                isFirstLine = false;

                // errorSendList grows as blocks are read, so a message repeated within this file
                // is also sent only once.
                if (!IsUniqueLine(line, errorSendList))
                {//중복된 에러 메세지 무시
                    continue;//중복이 아닌 경우만 로그 전송
                }

                isRead = true;
                errorForm = new LogForm(line);
                errorSendList.Add(line);//새 에러 메세지 추가.
            }
            else if (isRead)
            {
                //로그내용 읽기
                errorForm.AppendLine(line);
            }
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log(string.Format("DebugLogger : AppendServerLogFile {0}", formList.Count));
        }

        // error.log is emptied before sending, so a block whose request fails is not read again at
        // the next launch.
        File.Create(_logFileFullName).Close();

        if (formList.Count > 0)
        {
            StartCoroutine(ElasticSend(formList));
        }
    }

    /// <summary>
    /// 로깅할때 신규 에러 메세지 체크
    /// 디버그모드에는 무조건 중복되지 않는 메세지로 처리
    /// </summary>
    /// <param name="firstLine">First line.</param>
    /// <param name="errorList">Error list.</param>
    private static bool IsUniqueLine(string firstLine, List<string> errorList)
    {
        // Debug builds send every block and skip the duplicate check.
        if (Debug.isDebugBuild)
        {
            return true;
        }

        foreach (var error in errorList)
        {
            if (error.Equals(firstLine))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 서버로 로그 전송.
    /// </summary>
    /// <returns>The coroutine.</returns>
    /// <param name="formList">List<LogForm> => LogForm object .</param>
    private IEnumerator ElasticSend(List<LogForm> formList)
    {
        // Reports go out one at a time. The first failed request stops the rest, and only
        // successful ones are recorded in server.log.
        foreach (var errorForm in formList)
        {
            using (var www = errorForm.GetRequest())
            {
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError("Debug logger : " + www.text);
                    errorForm.WriteServerLog();
                }
                else
                {
                    break;
                }
            }
        }
    }


    /// <summary>
    /// 서버로 로그를 보내기 위한 LogForm Class, Json 텍스트와 request Form 객체를 생성한다.
    /// </summary>
    private class LogForm
    {
        /// <summary>
        /// 서버로 로그를 보내기 위한 LogForm Class의 생성자.
        /// </summary>
        /// <param name="firstLine">First line.</param>
        public LogForm(string firstLine)
        {
            _stackTraceLog.Add(firstLine);
        }

        /// <summary>
        /// 서버로 로그를 보내기 위한 전송 데이터.
        /// </summary>
        [Serializable]
        private struct CommonData
        {
            public TypeData mobile;
            public UserData user;
        }

        /// <summary>
        /// 서버로 보낼 로그.
        /// </summary>
        [Serializable]
        private struct ErrorData
        {
         

            public string build_version;
            public string message;
            public string elapsed_time;
            public string log;
            public string lang;

            /// <summary>
            /// 스텍 트레이스
            /// </summary>
            public string stack_trace;

            public DebugLogger.SystemInfoData capabilities;
        }

        /// <summary>
        /// 서버로 보낼 로그.
        /// </summary>
        [Serializable]
        private struct ResultData
        {
            public string index;
            public string index_type;
            public CommonData data;
        }

        /// <summary>
        /// 서버로 보낼 로그.
        /// </summary>
        [Serializable]
        private struct TypeData
        {
            public string build_type;
            public ErrorData error;
        }

        /// <summary>
        /// 서버로 보낼 로그.
        /// </summary>
        [Serializable]
        private struct UserData
        {
            public string platform;
            public string uid;
        }

        private string _elapsedTime;
        private readonly List<string> _stackTraceLog = new List<string>(MAX_DEBUG_LOG + 5);

        /// <summary>
        /// 로그 파일에 작성된 내용을 LogForm에 추가한다(로그 파일).
        /// </summary>
        /// <param name="stackTraceLine">Stack trace line.</param>
        public void AppendLine(string stackTraceLine)
        {
            _stackTraceLog.Add(stackTraceLine);
        }

        /// <summary>
        /// 전송한 로그의 메세지를 서버 로그 파일에 기록한다.
        /// </summary>
        public void WriteServerLog()
        {
            if (_stackTraceLog.Count <= 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(_logServerFileFullName))
            {
                return;
            }

            var sb = new StringBuilder();
            // Only the first line, the message, is recorded, because that is the line IsUniqueLine
            // compares against.
            sb.AppendLine(_stackTraceLog[0]);
            File.AppendAllText(_logServerFileFullName, sb.ToString());
        }

        /// <summary>
        /// 서버로 로그를 보내는 Request 객체를 생성한다.
        /// </summary>
        /// <returns>The request.</returns>
        public WWW GetRequest()
        {
            string jsonString = GetJson();
            WWWForm form = new WWWForm();
            form.AddField("data", jsonString);

            WWW www = new WWW(LOG_PF_URL, form);
            return www;
        }

        /// <summary>
        /// Gets the json.
        /// </summary>
        /// <returns>The json.</returns>
        private string GetJson()
        {
            if (_stackTraceLog.Count < 1)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            // Indices follow the block layout from HandleLog: 0 is the message, 1 the elapsed
            // time, 2 the recent messages, and 3 onward the stack trace lines joined by three
            // spaces. Assumes at least three lines, as HandleLog always writes.
            for (int i = 3; i < _stackTraceLog.Count; i++)
            {
                sb.Append(_stackTraceLog[i]);
                sb.Append("   ");
            }

            var error = new ErrorData
            {
                build_version = CurrentVersion,
                message = _stackTraceLog[0],
                elapsed_time = _stackTraceLog[1],
                log = _stackTraceLog[2],
                stack_trace = sb.ToString(),
                capabilities = CapabilityDic, 
            };

            var type = new TypeData
            {
                build_type = BuildType,
                error = error
            };

            var user = new UserData
            {
                platform = Platform,
                uid = SharedPrefs.UniqueId
            };

            var common = new CommonData
            {
                mobile = type,
                user = user
            };

            // The index is read from the live logger instance.
            var result = new ResultData
            {
                index = _instance.elasticSearchDb,
                index_type = "error",
                data = common
            };

            var jsonString = JsonUtility.ToJson(result);
            return jsonString;
        }
    }

    #endregion



    #region System Info
    /// <summary>
    /// 현재 버젼
    /// </summary>
    private static string CurrentVersion
    {
        get { return DeviceInfo.BundleVersion; }
    }

    /// <summary>
    /// 로그 전송 정보 캐시.(사용자 디바이스 정보)
    /// </summary>
    private static SystemInfoData CapabilityDic
    {
        // Filled once, on the first read while model is empty. Later reads return the cached copy.
        get
        {
            // 캐싱
            if (string.IsNullOrEmpty(SystemInfo.model))
            {
                SystemInfo.model = UnityEngine.SystemInfo.deviceModel;
                SystemInfo.os = UnityEngine.SystemInfo.operatingSystem;
                SystemInfo.memory = UnityEngine.SystemInfo.systemMemorySize.ToString();
                SystemInfo.lang = Application.systemLanguage.ToString();
            }
            return SystemInfo;
        }
    }
    #endregion


}
