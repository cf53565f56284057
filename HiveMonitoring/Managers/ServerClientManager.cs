using System;
using System.IO;
using System.Threading.Tasks;
using HiveMonitoring.Models;
using HiveServer.Client;
using Microsoft.AppCenter.Crashes;
using SQLite;
using Xamarin.Forms;

namespace HiveMonitoring.Managers
{
    /// <summary>
    /// Owns the server client; the API key and the device token the server knows are kept in the app's database.
    /// </summary>
    public class ServerClientManager
    {
        public static ServerClientManager Instance { get; } = new ServerClientManager();

        private const int ApiKeyId = 1;
        private const int DeviceTokenId = 2;
        private readonly SQLiteConnection _db;
        private string _apiKey;

        private ServerClientManager()
        {
            _db = new SQLiteConnection(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "HiveMonitoring.db3"));
            _db.CreateTable<KeyValueModel>();
            _apiKey = Read(ApiKeyId);
            Client = CreateClient();

            MessagingCenter.Subscribe<object, string>(this, "NotificationTokenChanged", async (sender, token) =>
            {
                if (!IsApiKeyPresent) return;
                try
                {
                    await RegisterForNotifications(token);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }

        public ServerClient Client { get; private set; }

        public bool IsApiKeyPresent => !string.IsNullOrEmpty(_apiKey);

        public string ServerDeviceToken => Read(DeviceTokenId);

        public event EventHandler ApiKeyChanged;

        /// <summary>
        /// Stores the key and rebuilds the client; with refresh, listeners are told so they reload.
        /// The device token the server knew was registered under the old key, so it is forgotten.
        /// </summary>
        public Task ChangeApiKey(string apiKey, bool refresh)
        {
            Write(ApiKeyId, apiKey);
            _db.Delete<KeyValueModel>(DeviceTokenId);
            _apiKey = apiKey;
            Client = CreateClient();
            if (refresh)
                ApiKeyChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public async Task RegisterForNotifications(string token)
        {
            await Client.PostAsync("/api/notifications/register", new { token, type = Device.RuntimePlatform.ToLower() });
            Write(DeviceTokenId, token);
        }

        private ServerClient CreateClient() =>
            new ServerClient(_apiKey, DependencyService.Get<IVersionManager>().IsSslWorking());

        private string Read(int key) => _db.Find<KeyValueModel>(key)?.Value;

        private void Write(int key, string value) => _db.InsertOrReplace(new KeyValueModel { Key = key, Value = value });
    }
}
