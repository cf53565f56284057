// Stand-in for Xamarin.Firebase.Messaging and Xamarin.GooglePlayServices.Tasks (Android.Gms.Tasks, Android.Gms.Extensions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Android.Gms.Tasks
{
    public class Task
    {
        internal Task(System.Threading.Tasks.Task<object> result) => Result = result;

        internal System.Threading.Tasks.Task<object> Result { get; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Result.GetAwaiter();
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data) => Data = data;

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string p0)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage remoteMessage)
        {
        }
    }

    public class FirebaseMessaging
    {
        private static readonly string TokenFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "HiveMonitoring", "firebase-token");

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        // The install's token: made on first use and kept in the app's local data.
        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.Run<object>(() =>
        {
            lock (Instance)
            {
                if (!File.Exists(TokenFile))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(TokenFile));
                    // The token is a random GUID kept in a local file, and no server is contacted,
                    // whereas Firebase Messaging obtains its token from the FCM service.
                    File.WriteAllText(TokenFile, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(TokenFile);
            }
        }));
    }
}
