/*
 * Stores galleries and the assets chosen for them in a local SQLite database through an async
 * connection. Asset rows point to their gallery only through GalleryId, so a gallery is saved
 * first to get its id.
 */
using NLog;
using GalleryLib.Models;
using GalleryLib.Models.Assets;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalleryLib.Services
{
    public class DataService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        readonly SQLiteAsyncConnection _database;
        public DataService(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath, true);
            _database.EnableWriteAheadLoggingAsync().ConfigureAwait(false);
            _database.CreateTableAsync<Gallery>().Wait();
            _database.CreateTableAsync<GalleryAssets>().Wait();
        }
        public async Task<List<Gallery>> GetGalleries()
        {
            return await _database.Table<Gallery>().OrderBy(g => g.Name).ToListAsync();
        }
        public async Task<Gallery> GetGallery(int id)
        {
            // FirstAsync has no default value, so an id with no row raises an exception instead of
            // returning null.
            return await _database.Table<Gallery>().Where(g => g.Id == id).FirstAsync();
        }
        public async Task<int> SaveGallery(Gallery gallery)
        {
            // An Id of 0 marks an unsaved gallery. InsertAsync writes the auto-increment key back
            // into Id, so the returned value is the gallery's id in both branches.
            if (gallery.Id == 0)
                await _database.InsertAsync(gallery);
            else
                await _database.UpdateAsync(gallery);
            return gallery.Id;
        }
        public async Task<int> DeleteGalleryAsync(Gallery gallery)
        {
            // Removes only the Gallery row; its GalleryAssets rows stay until DeleteGalleryAssets
            // is called.
            return await _database.DeleteAsync(gallery);
        }
        public async Task<List<GalleryAssets>> GetGalleryAssets(int galleryId)
        {
            return await _database.Table<GalleryAssets>().Where(g => g.GalleryId == galleryId).ToListAsync();
        }
        public async Task<int> DeleteGalleryAssets(int galleryId)
        {
            return await _database.Table<GalleryAssets>().Where(g => g.GalleryId == galleryId).DeleteAsync();
        }
        public async Task<int> SaveGalleryAssets(Gallery gallery, List<object> assets)
        {
            Logger.Info("SaveGalleryAssets called");
            int count = 0; 
            // Old rows go first, so the list replaces the gallery's assets: three assets leave
            // three rows and return 3. Items that are not BaseAsset make the casts null and throw.
            await DeleteGalleryAssets(gallery.Id);
            foreach (var asset in assets)
            {
                Logger.Info($"gallery id={gallery.Id} and asset id={(asset as IAsset).TokenId}");
                await _database.InsertAsync(new GalleryAssets
                {
                    GalleryId = gallery.Id,
                    AssetId = (asset as BaseAsset).TokenId,
                    AssetContractAddresses = (asset as BaseAsset).AssetContract.Address,
                });
                count++;
            }
            return count;
        }
    }
}
