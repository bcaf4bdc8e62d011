// Stands in for the maker's utility library: a process-wide settings object kept as a JSON file.
using System;
using System.IO;
using Newtonsoft.Json;
using Utilizr.Async;
using Utilizr.Info;
using Utilizr.Logging;

namespace Utilizr
{
    public abstract class Loadable<T> where T : Loadable<T>, new()
    {
        private static readonly object InstanceLock = new object();
        private static readonly object FileLock = new object();
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
        private static volatile T _instance;

        protected Loadable()
        {
        }

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (InstanceLock)
                    {
                        if (_instance == null)
                            _instance = Load();
                    }
                }
                return _instance;
            }
        }

        private static T Load()
        {
            var fresh = new T();
            try
            {
                string path = fresh.getLoadPath();
                if (System.IO.File.Exists(path))
                {
                    T loaded = JsonConvert.DeserializeObject<T>(fresh.CustomDesializeStep(System.IO.File.ReadAllText(path)), Settings);
                    if (loaded != null)
                        return loaded;
                }
            }
            catch (Exception e)
            {
                Log.Exception("LOADABLE", e, "Could not read " + typeof(T).Name);
            }
            return fresh;
        }

        public static void SaveInstance()
        {
            Instance.Save(null);
        }

        public static IAsyncResult SaveInstanceAsync()
        {
            return Instance.SaveAsync();
        }

        // An empty path means the type's own load path.
        public void Save(string path)
        {
            if (string.IsNullOrEmpty(path))
                path = getLoadPath();
            lock (FileLock)
            {
                string text = CustomSerializeStep(JsonConvert.SerializeObject(this, Formatting.Indented));
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
                System.IO.File.WriteAllText(path, text);
            }
        }

        public IAsyncResult SaveAsync()
        {
            return AsyncHelper.BeginExecute(() =>
            {
                try
                {
                    Save(null);
                }
                catch (Exception e)
                {
                    Log.Exception("LOADABLE", e, "Could not save " + typeof(T).Name);
                    throw;
                }
            });
        }

        protected virtual string getLoadPath()
        {
            return System.IO.Path.Combine(AppInfo.DataDirectory, typeof(T).Name.ToLowerInvariant() + ".jdat");
        }

        protected virtual string CustomSerializeStep(string source)
        {
            return source;
        }

        protected virtual string CustomDesializeStep(string source)
        {
            return source;
        }
    }
}
