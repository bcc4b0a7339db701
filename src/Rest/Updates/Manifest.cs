/*
 * Holds an update manifest's version string and code, download url and checksum as settable
 * properties.
 */
namespace RemoteClockingIntegration.Classes.Rest.Updates
{
    public class Manifest
    {
        public string versionString { get; set; }
        public int versionCode { get; set; }
        public string url { get; set; }
        public string checksum { get; set; }

        public Manifest() { }
    }
}
