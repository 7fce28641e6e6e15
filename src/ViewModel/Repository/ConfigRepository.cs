/*
 * Keeps the application settings in one indented JSON file in a fixed public folder, read and
 * written with Json.NET. Prepare creates the folder and, when absent, a file of defaults; Load
 * reads that file or returns defaults without writing them; Save and Write replace the whole file;
 * Clone makes a deep copy. The settings form a tree of groups, each holding projector entries,
 * plus the selected group name, two timing values and a broadcast address.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using WelmeTor.DataAccess;

namespace WelmeTor.ViewModel.Repository
{
    /// <summary>
    /// 登録プロジェクター
    /// </summary>
    public class ProjectorSetting
    {
        public string Name { get; set; }

        public string IPAddress { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// プロジェクターグループ
    /// </summary>
    public class ProjectorGroup
    {
        public string Name { get; set; }

        /// <summary>
        /// Starts empty, so a new group, or one read from JSON without this key, has a list rather
        /// than null.
        /// </summary>
        public List<ProjectorSetting> Projectors { get; set; } = new List<ProjectorSetting>();
    }

    /// <summary>
    /// アプリケーション設定
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// Required, so that a JSON file that is not a settings file fails to load.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public List<ProjectorGroup> Groups { get; set; } = new List<ProjectorGroup>();

        public string SelectedGroupName { get; set; }

        /// <summary>
        /// 定期更新間隔(分)
        /// </summary>
        public int RefreshInterval { get; set; } = 5;

        /// <summary>
        /// 通信タイムアウト(秒)
        /// </summary>
        public int CommunicationTimeout { get; set; } = 3;

        public string BroadcastAddress { get; set; } = PjlinkCommandUdp.DEFAULT_BROADCAST_ADDRESS;
    }

    /// <summary>
    /// 設定ファイルの読み書き。ZLoggerのログと同じ公開ドキュメントフォルダーに置く。
    /// </summary>
    public static class ConfigRepository
    {
        private const string CONFIG_FOLDERPATH = "C:/Users/Public/Documents/DRAVONOR/ALREVIO/Config";
        private static readonly string CONFIG_FILEPATH = Path.Combine(CONFIG_FOLDERPATH, "Z-PJM_Config.json");

        /// <summary>
        /// 設定ファイルとフォルダーがなければ既定値で作成する
        /// </summary>
        public static void Prepare()
        {
            Directory.CreateDirectory(CONFIG_FOLDERPATH);
            if (!File.Exists(CONFIG_FILEPATH))
            {
                // The default file gets "Groups": [] from the empty list, so it passes the
                // required check when it is read back.
                Save(new ConfigData());
            }
        }

        public static ConfigData Load()
        {
            return File.Exists(CONFIG_FILEPATH) ? Read(CONFIG_FILEPATH) : new ConfigData();
        }

        public static void Save(ConfigData config)
        {
            Write(CONFIG_FILEPATH, config);
        }

        public static ConfigData Read(string filePath)
        {
            // JSON that lacks Groups, or sets it to null, makes Json.NET throw. A file holding
            // only null gives a null result, which becomes an InvalidDataException carrying the
            // path.
            return JsonConvert.DeserializeObject<ConfigData>(File.ReadAllText(filePath)) ?? throw new InvalidDataException(filePath);
        }

        public static void Write(string filePath, ConfigData config)
        {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(config, Formatting.Indented));
        }

        public static ConfigData Clone(ConfigData config)
        {
            // A JSON round trip gives a deep copy: groups and projector lists are new objects, so
            // editing the copy leaves the argument as it was.
            return JsonConvert.DeserializeObject<ConfigData>(JsonConvert.SerializeObject(config));
        }
    }
}
