// Stand-in for the Android platform (host): intents with their extras, and logcat written to stderr.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Bundle
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public void Put(string key, object value) => values[key] = value;

        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
    }

    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        /// <summary>
        /// Never null here; on Android Extras is null until an extra is put.
        /// </summary>
        public Bundle Extras { get; } = new Bundle();

        public Intent PutExtra(string key, object value)
        {
            Extras.Put(key, value);
            return this;
        }
    }
}

namespace Android.Util
{
    /// <summary>
    /// Each returns void here, an int in Xamarin.Android.
    /// </summary>
    public static class Log
    {
        public static void Verbose(string tag, string message) => Write("V", tag, message);
        public static void Debug(string tag, string message) => Write("D", tag, message);
        public static void Info(string tag, string message) => Write("I", tag, message);
        public static void Warn(string tag, string message) => Write("W", tag, message);
        public static void Error(string tag, string message) => Write("E", tag, message);

        private static void Write(string priority, string tag, string message) => Console.Error.WriteLine($"{priority}/{tag}: {message}");
    }
}
