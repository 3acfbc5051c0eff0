/*
 * Holds one region of a video layout: its frame and bounds as LayoutFrame values, plus user,
 * device, client and connection identifiers, aliases, tags and client roles. Each property has a
 * private setter and is assigned once in the constructor, with no checks on the arguments. The
 * ClientRoles array is stored by reference, so its elements can still be changed by whoever passed
 * it in.
 */
namespace VALMEBEX.LiveSwitch {
	public class VideoLayoutRegion {

		public LayoutFrame Frame { get; private set; }
		public LayoutFrame Bounds { get; private set; }
		public string UserId { get; private set; }
		public string UserAlias { get; private set; }
		public string DeviceId { get; private set; }
		public string DeviceAlias { get; private set; }
		public string ClientId { get; private set; }
		public string ClientTag { get; private set; }
		public string[] ClientRoles { get; private set; }
		public string ConnectionId { get; private set; }
		public string ConnectionTag { get; private set; }

		public VideoLayoutRegion(LayoutFrame frame, LayoutFrame bounds, string userId, string userAlias, string deviceId, string deviceAlias, string clientId, string clientTag, string[] clientRoles, string connectionId, string connectionTag) {
			this.Frame = frame;
			this.Bounds = bounds;
			this.UserId = userId;
			this.UserAlias = userAlias;
			this.DeviceId = deviceId;
			this.DeviceAlias = deviceAlias;
			this.ClientId = clientId;
			this.ClientTag = clientTag;
			this.ClientRoles = clientRoles;
			this.ConnectionId = connectionId;
			this.ConnectionTag = connectionTag;
		}
	}
}
