/*
 * Loads two JSON tables lazily from the assembly's folder and caches each in a static field. When
 * a file is missing, the load returns null and the cache stays null, so the next call looks for
 * the file again.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace WelmeTor.Model.Repository
{
    public class ZprojectorData
    {
        /// <summary>
        /// The outer dictionary keeps its case-insensitive comparer because Json.NET fills it in
        /// place. The inner dictionaries that Json.NET creates compare keys case-sensitively.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> Input { get; set; } = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>(System.StringComparer.OrdinalIgnoreCase);
    }

    public class ZprojecotrErrorData
    {
        public System.Collections.Generic.Dictionary<string, string> Led { get; set; }

        /// <summary>
        /// Json.NET fills this existing case-insensitive dictionary rather than replacing it, so
        /// Error keys match regardless of case. Led has no initializer and gets a new dictionary
        /// with the default case-sensitive comparer.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Error { get; set; } = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
    }

    public class ProjectorData
    {
        public ZprojectorData ZpjData { get; set; }
    }

    public class ErrorData
    {
        public ZprojecotrErrorData ZpjErrorData { get; set; }
    }

    public static class ProjectorRepository
    {
        private static ProjectorData s_projectorData;
        private static ErrorData s_errorData;

        private static string INPUTTABLE_FILENAME = "Z-PJM_Input_Table.json";
        private static string ERRORTABLE_FILENAME = "Z-PJM_ERROR_Table.json";

        public static ProjectorData Load()
        {
            // Once the cache is non-null, the file is not read again for the life of the process.
            if (s_projectorData == null)
            {
                string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), INPUTTABLE_FILENAME);

                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.TypeNameHandling = TypeNameHandling.Auto;
                if (File.Exists(filePath))
                {
                    s_projectorData = JsonConvert.DeserializeObject<ProjectorData>(File.ReadAllText(filePath), settings);
                }
            }

            return s_projectorData;
        }

        public static ErrorData LoadError()
        {
            if (s_errorData == null)
            {
                string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ERRORTABLE_FILENAME);

                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.TypeNameHandling = TypeNameHandling.Auto;
                if (File.Exists(filePath))
                {
                    s_errorData = JsonConvert.DeserializeObject<ErrorData>(File.ReadAllText(filePath), settings);
                }
            }

            return s_errorData;
        }
    }
}
