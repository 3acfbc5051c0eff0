/*
 * Holds fixed GUID strings for COM registration. The class attributes of PluginConnection,
 * PluginDataChannel, PluginDataStream and PluginLoader take their class ids from here.
 */
namespace VALMEBEX.LiveSwitch.ActiveX
{
    /// <summary>
    /// Changing any value changes the identity COM clients use to create or query the object, so
    /// existing registrations would no longer match.
    /// </summary>
    class PluginConstants
    {
        // interface identifiers

        public const string IPluginAudioStream = "09F641B3-199D-39E9-993B-B969B59A0A02";
        public const string IPluginConnection = "A4FB6EF6-ED60-3739-BB5C-8409583D5A2C";
        public const string IPluginDataChannel = "6F30D8DF-CBB4-36C6-9049-346E63D46062";
        public const string IPluginDataStream = "554C5D5F-D997-3342-BA7C-CE12FE766FC7";
        public const string IPluginLocalMedia = "76A78D2D-C321-3BCA-917E-4195A66D78EE";
        public const string IPluginRemoteMedia = "4A001614-BE65-3479-9CEA-BD18006054C8";
        public const string IPluginVideoStream = "AC305955-BA8B-3609-80ED-DCD715DA9F92";
        public const string IUserControl = "1E7E44C6-3A48-3DD4-8DA4-4E47F45B4E80";

        public const string IPluginLoader = "943C4A15-8BDA-355E-BFB0-82708665C8D4";

        // class identifiers

        public const string PluginAudioStream = "26DE81BE-7EEB-3CB8-AE8E-822E24222508";
        public const string PluginConnection = "BAE545B1-087D-3768-8C48-E498BDC0D77E";
        public const string PluginDataChannel = "A953CEDB-6A9D-3C99-850F-3D506F26D857";
        public const string PluginDataStream = "52AE1D50-C13C-37C0-A0D7-14F147D1E62F";
        public const string PluginLocalMedia = "7705A4BD-A954-3631-AF7A-3516713D50B3";
        public const string PluginRemoteMedia = "28235271-76CF-3DDF-9DEF-777DBE74558F";
        public const string PluginVideoStream = "961B293E-89B6-3E19-A477-2EA47FFDA22F";

        /// <summary>
        /// The loader and video view ids carry a ClassId suffix. PluginLoader's Guid attribute uses
        /// PluginLoaderClassId.
        /// </summary>
        public const string PluginLoaderClassId = "9BCF3E9E-7EC7-3EA2-921E-BAD6E4989491";
        public const string PluginVideoViewClassId = "FE10DF6B-51B5-39B0-B1FE-3EB66DFF458B";
    }
}
