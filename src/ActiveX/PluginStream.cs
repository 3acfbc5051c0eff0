/*
 * Script-facing base that forwards stream properties to the Stream a subclass supplies. Enums such
 * as direction and type are converted to and from plain integers so they can cross the COM
 * boundary.
 */
namespace VALMEBEX.LiveSwitch.ActiveX
{
    public abstract class PluginStream : PluginObject
    {
        public abstract Stream Stream
        {
            get;
        }

        public int GetDirection()
        {
            return (int)Stream.Direction;
        }

        public string GetId()
        {
            return Stream.Id;
        }

        public string GetExternalId()
        {
            return Stream.ExternalId;
        }
        public void SetExternalId(string externalId)
        {
            Stream.ExternalId = externalId;
        }

        public string GetMediaDescriptionId()
        {
            return Stream.MediaDescriptionId;
        }

        public string GetLabel()
        {
            return Stream.Label;
        }

        public int GetLocalDirection()
        {
            return (int)Stream.LocalDirection;
        }
        /// <summary>
        /// The integer is cast straight to StreamDirection, so script passes the enum's numeric
        /// values.
        /// </summary>
        public void SetLocalDirection(int direction)
        {
            Stream.LocalDirection = (StreamDirection)direction;
        }

        public string GetTag()
        {
            return Stream.Tag;
        }
        public void SetTag(string tag)
        {
            Stream.Tag = tag;
        }

        public int GetStreamType()
        {
            return (int)Stream.Type;
        }

        public string ChangeDirection(int newDirection)
        {
            // The outcome of the direction change is returned as JSON produced by Error.ToJson.
            return Error.ToJson(Stream.ChangeDirection((StreamDirection)newDirection));
        }
    }
}
