/*
 * Saves and loads through AsyncJsonSaveGameHandler under a separate folder for each Steam account,
 * with encryption on. Initialisation polls every 10 ms until Steam is initialised, reads the
 * user's Steam id and then runs the base initialisation. CacheSavePath leaves the path unset until
 * that id exists, then appends it as a subfolder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Steamworks;

namespace Welbelor.Save
{
    public class SteamSaveGameHandler : AsyncJsonSaveGameHandler
    {
        private string _steamUserId = null;

        public override bool ShouldEncryptSave => true;

        protected override async void OnAsyncInitialize(Action<string> onDone)
        {
            // Fetch the user id in the game.
            await GetSteamId();

            base.OnAsyncInitialize(onDone);
        }

        private async Task GetSteamId()
        {
            while (!SteamManager.Initialized)
            {
                await Task.Delay(10);
            }

            CSteamID steamID = SteamUser.GetSteamID();
            _steamUserId = steamID.ToString();
        }

        protected override void CacheSavePath()
        {
            if (string.IsNullOrEmpty(_steamUserId))
            {
                return;
            }

            base.CacheSavePath();

            // Append steam user id to the existing save path.
            SavePath = Path.Combine(SavePath, _steamUserId);
        }
    }
}
