/*
 * Holds the process-wide tables for cultures and settings. InitConfig takes a system configuration
 * section, sets the first day of the week, fills the supported cultures from a comma or space
 * separated list (or from the built-in list when none is given) and copies the app settings into a
 * name-value table. The first culture listed becomes the default key. Lookups go both ways between
 * keys (culture names with '-' turned into '_') and CultureInfo objects. Per-request lookups read
 * the client culture from the current request context and fall back to the default when it is
 * missing or not supported. The init methods clear and refill the dictionaries without any
 * locking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config.Runtime;

namespace VALRELIO.Runtime.Core
{
    public class SystemInfo
    {

        #region singleton
        private static readonly SystemInfo _instance = new SystemInfo();
        public static SystemInfo Instance
        {
            get
            {
                // In thread-local mode each storage gets its own instance, created on first access
                // under a key built from the type name. Such an instance starts with empty tables
                // and needs its own initialization; otherwise every caller shares the single
                // static instance.
                if (RuntimeResolver.ThreadLocalMode)
                {
                    String keyName = typeof(SystemInfo).FullName + "._instance";
                    Hashtable slot = RuntimeResolver.ThreadLocalStorage;
                    SystemInfo systemInfo = null;
                    if (slot[keyName] != null)
                    {
                        systemInfo = (SystemInfo)slot[keyName];
                    }
                    else
                    {
                        systemInfo = new SystemInfo();
                        slot[keyName] = systemInfo;
                    }
                    return systemInfo;
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Keyed by normalized culture name. Because it is sorted, key and value listings come out
        /// in comparer order, not in the configured order, so the default culture is tracked
        /// separately in _defaultCultureKey.
        /// </summary>
        private readonly SortedDictionary<String, CultureInfo> _supportCultures;
        private readonly Dictionary<String, String> _defines;

        //默认语言支持
        public static readonly string[] DEFAULT_LANGUAGES = { "zh-CN", "zh-TW", "en" };

        /// <summary>
        /// Static, so it is shared by the static instance and every thread-local instance alike.
        /// </summary>
        private static Hashtable _dynamicAssemblies = new Hashtable();

        /// <summary>
        /// DynamicAssemblies
        /// </summary>
        public static IDictionary DynamicAssemblies
        {
            get
            {
                return _dynamicAssemblies;
            }
        }

        /// <summary>
        /// 默认的区域/文化
        /// </summary>
        private string _defaultCultureKey;

        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<SystemInfo>();

        /// <summary>
        /// CurrentCultureKey
        /// </summary>
        public string CurrentCultureKey
        {
            get
            {
                RequestContext requestContext = DataContextManager.RequestContext;
                if (requestContext != null && requestContext.ClientCulture != null)
                {
                    // A client culture that matches no supported culture gets null from
                    // GetCultureKey, which falls back here to the default key.
                    return GetCultureKey(requestContext.ClientCulture) ?? _defaultCultureKey;
                }
                return _defaultCultureKey;
            }
        }

        /// <summary>
        /// DefaultCultureKey
        /// </summary>
        public string DefaultCultureKey { get { return _defaultCultureKey; } }
        /// <summary>
        /// DefaultCulture
        /// </summary>
        public CultureInfo DefaultCulture { get { return GetCulture(null); } }

        /// <summary>
        /// 应用系统支持的语言列表以及其对应的Culture实例<br/>
        /// 修改值无效，框架调用 <see cref="InitCultures"/> 方法来修改值
        /// </summary>
        public CultureInfo[] SupportedCultures
        {
            get
            {
                // Builds a fresh array on each call, so a caller that changes it leaves the table
                // untouched.
                CultureInfo[] cultures = new CultureInfo[_supportCultures.Count];
                _supportCultures.Values.CopyTo(cultures, 0);
                return cultures;
            }
        }

        public CultureInfo GetCulture(String cultureKey)
        {
            // Null or empty asks for the default culture. If no default has been set yet, for
            // example before any initialization, the next check returns null.
            if (String.IsNullOrEmpty(cultureKey))
            {
                cultureKey = _defaultCultureKey;
            }
            if (String.IsNullOrEmpty(cultureKey))
            {
                return null;
            }

            CultureInfo ci = null;
            // An unknown key, or one stored with a null value, is logged as a warning and gives
            // null rather than throwing.
            if (_supportCultures.TryGetValue(cultureKey, out ci) && ci != null)
            {
                return ci;
            }
            logger.WriteTraceLog(LogLevel.Warn, String.Format("未找到给定cultureKey对应的Culture实例: {0}", cultureKey));
            return null;
        }

        /// <summary>
        /// 系统初始化支持的国际化语言列表的CultureKey<br/>
        /// 修改值无效，框架调用 <see cref="InitCultures"/> 方法来修改值
        /// </summary>
        public string[] SupportedCultureKeys
        {
            get
            {
                string[] array = new String[_supportCultures.Count];
                _supportCultures.Keys.CopyTo(array, 0);
                return array;
            }
        }

        /// <summary>
        /// GetCultureKey
        /// </summary>
        public String GetCultureKey(CultureInfo culture)
        {
            if (culture == null)
            {
                return _defaultCultureKey;
            }
            // Linear scan over the supported keys that compares CultureInfo instances with Equals.
            // CurrentCultureKey and GetCurrentCulture both run this scan on every call.
            foreach (string cultureKey in SupportedCultureKeys)
            {
                if (GetCulture(cultureKey).Equals(culture))
                {
                    return cultureKey;
                }
            }
            logger.WriteTraceLog(LogLevel.Warn, String.Format("未找到给定culture实例对应的CultureKey: {0}", culture.ToString()));
            return null;
        }

        private const string LANGUAGE_GROUP = "language";
        private const string DEFINE_GROUP = "define";
        public const string I18N_SEPERATOR = ".";

        /// <summary>
        /// 供UT使用
        /// </summary>
        internal SystemInfo(Dictionary<String, CultureInfo> cultures, Dictionary<String, String> defines)
        {
            // Copies the given map into a sorted one using the default string comparer, so the
            // case-insensitive matching of the private constructor does not hold for instances
            // built here.
            _supportCultures = new SortedDictionary<string, CultureInfo>(cultures);
            _defines = defines;
        }

        private SystemInfo()
        {
            // Both tables ignore case, so "EN" and "en" are the same culture key and "Debug" finds
            // the "debug" setting.
            _defines = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _supportCultures = new SortedDictionary<string, CultureInfo>(StringComparer.OrdinalIgnoreCase);
        }

        #region 初始化方法

        public void InitConfig(SystemConfigSection system)
        {
            logger.WriteSystemLog(LogLevel.Info, "开始初始化全局系统配置....");
            //设置一周的起始日
            DateTimeUtils.SetFirstWeekDay((DayOfWeek)system.FirstWeekDayOffset);
            //初始化支持的国际化语言
            InitSupportedCultureInfo(system);
            //初始化预定义的全局集合
            InitDefines(system);
            logger.WriteSystemLog(LogLevel.Info, "初始化全局系统配置完成！");
        }

        public void InitCultures(CultureInfo[] cultures)
        {
            // Replaces the whole table with the given cultures in array order. Two cultures with
            // the same name make Add throw after the table was cleared. An empty array leaves the
            // table empty and the previous default key unchanged.
            _supportCultures.Clear();
            for (int i = 0; i < cultures.Length; i++)
            {
                CultureInfo language = cultures[i];
                string cultureName = language.ToString();
                string cultureKey = GetNormalizedCultureName(cultureName);
                _supportCultures.Add(cultureKey, language);
                if (i == 0)
                {
                    _defaultCultureKey = cultureKey;
                }
            }
        }

        private void InitializeDefaultSupportCultures()
        {
            // Unlike the configured path, this does not clear the table. Defaults are added beside
            // any existing entries, keys already present are skipped, and the default key is
            // always reset to the first built-in language, "zh_CN".
            for (int i = 0; i < DEFAULT_LANGUAGES.Length; i++)
            {
                String cultureName = DEFAULT_LANGUAGES[i];
                String normalizeName = GetNormalizedCultureName(cultureName);
                if (!_supportCultures.ContainsKey(normalizeName))
                {
                    _supportCultures.Add(normalizeName, CultureInfo.GetCultureInfo(cultureName));
                }
                if(i==0)
                {
                    _defaultCultureKey = normalizeName;
                }
            }
        }

        /// <summary>
        /// InitSupportedCultureInfo
        /// </summary>
        private void InitSupportedCultureInfo(SystemConfigSection system)
        {
            logger.WriteSystemLog(LogLevel.Info, "开始初始化系统支持的国际化语言...");
            string cultureNames = system.SupportLaguages;
            InitSupportedCultureInfo(cultureNames);
            logger.WriteSystemLog(LogLevel.Info, "初始化系统支持的国际化语言完成！");
        }

        public void InitSupportedCultureInfo(string value)
        {
            // A null or empty list keeps whatever cultures are already loaded and only adds the
            // built-in ones.
            if (String.IsNullOrEmpty(value))
            {
                logger.WriteTraceLog(LogLevel.Info, String.Format("没有配置系统支持的国际化语言，启用默认值：{0}",
                    String.Join(", ", DEFAULT_LANGUAGES)));
                InitializeDefaultSupportCultures();
                return;
            }
            _supportCultures.Clear();
            // Commas and spaces both separate names and empty pieces are dropped, so "zh-CN, en"
            // gives "zh-CN" and "en", with "zh_CN" becoming the default key.
            string[] cultures = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < cultures.Length; i++)
            {
                string item = cultures[i];
                // GetCultureInfo throws for an unknown culture name, and Add throws on a duplicate
                // key. Either one leaves the table cleared and only partly refilled.
                CultureInfo cul = CultureInfo.GetCultureInfo(item);
                string cultureKey = GetNormalizedCultureName(item);
                _supportCultures.Add(cultureKey, cul);
                if (i == 0)
                {
                    _defaultCultureKey = cultureKey;
                }
            }
        }
        /// <summary>
        /// get resource Key string 
        /// </summary>
        private string GetNormalizedCultureName(string cultureName)
        {
            //在这里做这个兼容是处于资源文件命名的考虑
            if (cultureName.IndexOf('-') > 0)
            {
                // Only a hyphen after the first character triggers the swap. "zh-CN" becomes
                // "zh_CN", while "en" and a name starting with '-' pass through unchanged.
                return cultureName.Replace('-', '_');
            }
            return cultureName;
        }

        private void InitDefines(SystemConfigSection system)
        {
            logger.WriteSystemLog(LogLevel.Info, "初始化全局预定义常量...");
            // Settings are replaced wholesale on each call. Keys are matched case-insensitively,
            // and a key given twice keeps the last value.
            _defines.Clear();
            foreach (KeyValue keyValue in system.AppSettings)
            {
                _defines[keyValue.Key] = keyValue.Value;
            }
            logger.WriteSystemLog(LogLevel.Info, "初始化全局预定义常量完成！");
        }
        #endregion

        /// <summary>
        /// ApplicationDebugMode
        /// </summary>
        public bool ApplicationDebugMode
        {
            get
            {
                //此参数取自于 AppSettings/debug
                bool debug;
                // Boolean.TryParse accepts "true" or "false" in any case. An absent setting reads
                // as an empty string, which fails to parse and gives false, as does any other text
                // such as "1".
                if (Boolean.TryParse(GetDefine("debug"), out debug))
                {
                    return debug;
                }
                return false;
            }
        }

        /// <summary>
        /// GetDefine
        /// </summary>
        public string GetDefine(string key)
        {
            String value;
            // Missing keys and null values both come back as String.Empty, so callers never
            // receive null.
            if (!_defines.TryGetValue(key, out value) || value == null)
            {
                return String.Empty;
            }
            return value;
        }

        /// <summary>
        /// GetCurrentCulture
        /// </summary>
        public CultureInfo GetCurrentCulture()
        {
            RequestContext requestContext = DataContextManager.RequestContext;
            if (requestContext != null)
            {
                CultureInfo locale = requestContext.ClientCulture;
                // The client culture is returned as is only when it equals a supported culture.
                // Otherwise the default culture is returned, which may be null before
                // initialization.
                if (locale != null && GetCultureKey(locale) != null)
                {
                    return locale;
                }
            }
            return DefaultCulture;
        }
    }
}
