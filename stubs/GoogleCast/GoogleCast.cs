// Stand-in for GoogleCast: receivers come from the host; loads are recorded and raised.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using GoogleCast.Channels;
using GoogleCast.Models.Media;

namespace GoogleCast
{
    public interface IReceiver
    {
        string FriendlyName { get; }
        string Id { get; }
    }

    public class Receiver : IReceiver
    {
        public string FriendlyName { get; set; }
        public string Id { get; set; }
    }

    public class DeviceLocator
    {
        // Hook: the receivers found (none by default).
        public static List<Receiver> Receivers { get; } = new();

        /// <summary>
        /// Gives only the receivers added to Receivers; unlike the library, it does no network
        /// discovery.
        /// </summary>
        public Task<IEnumerable<IReceiver>> FindReceiversAsync() => Task.FromResult<IEnumerable<IReceiver>>(Receivers.ToArray());
    }

    public class Sender : IMediaChannel
    {
        // Hook: "Cast to <receiver>: <ContentId> (<ContentType>)" for each load.
        public static event Action<string> Loaded;

        // What each receiver shows, by receiver name.
        public static ConcurrentDictionary<string, MediaStatus> Showing { get; } = new();

        IReceiver receiver;

        /// <summary>
        /// Only stores the receiver; the library opens a connection to the device.
        /// </summary>
        public Task ConnectAsync(IReceiver receiver) => Task.FromResult(this.receiver = receiver);

        public TChannel GetChannel<TChannel>() => (TChannel)(object)this;

        public Task LaunchAsync(IMediaChannel channel) => receiver != null ? Task.CompletedTask : throw new InvalidOperationException("Not connected");

        Task<MediaStatus> IMediaChannel.LoadAsync(MediaInformation media)
        {
            var status = Showing[receiver.FriendlyName] = new MediaStatus { Media = media };
            Loaded?.Invoke($"Cast to {receiver.FriendlyName}: {media.ContentId} ({media.ContentType})");
            return Task.FromResult(status);
        }
    }
}

namespace GoogleCast.Channels
{
    public interface IMediaChannel
    {
        Task<MediaStatus> LoadAsync(MediaInformation media);
    }
}

namespace GoogleCast.Models.Media
{
    public class MediaInformation
    {
        public string ContentId { get; set; }
        public string ContentType { get; set; }
    }

    public class MediaStatus
    {
        public MediaInformation Media { get; set; }
    }
}
