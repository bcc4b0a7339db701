/*
 * Declares the data shapes exchanged with the remote clocking API: clock records and job
 * summaries, devices with their create and update bodies, employee lists and sync payloads, and
 * the web auth token reply. Property names are lowercase to line up with the JSON keys, as the
 * comments on the sync and list types note. Most classes are plain settable properties with an
 * empty constructor; Device and DeviceInfo instead fill in defaults, and the two device body
 * classes take every field through their constructor.
 */
using System.Collections.Generic;

namespace RemoteClockingIntegration.Classes.Rest
{
    /// <summary>
    /// Piecework is the first member and so the default value, so a Clock or JobSummaryEntry whose
    /// mode is never set reads as Piecework.
    /// </summary>
    public enum ClockMode
    {
        Piecework,
        Weighing,
        JobCosting,
    }

    public class Clock
    {
        public Clock() {}

        public string timeId { get; set; }
        public string employeeId { get; set; }
        public ClockMode mode { get; set; }
        public string lookup1 { get; set; }
        public string lookup2 { get; set; }
        public string lookup3 { get; set; }
        /// <summary>
        /// Nullable, so a record without a quantity stays null rather than becoming zero.
        /// </summary>
        public double? quantity { get; set; }
        /// <summary>
        /// Held as a double, the same numeric type the range queries in the clock controller use
        /// for their from and to bounds.
        /// </summary>
        public double timestamp { get; set; }
        public string deviceId { get; set; }
        public Coordinates coordinates { get; set; }
        public string attendanceState { get; set; }
    }

    public class JobSummaryEntry
    {
        public JobSummaryEntry() { }

        public string systemId { get; set; }
        public string employeeId { get; set; }
        public string timeId { get; set; }
        public string lookup1 { get; set; }
        public string lookup2 { get; set; }
        public ClockMode mode { get; set; }
        /// <summary>
        /// Start and end timestamps and totalTime are whole longs here, unlike the double timestamp
        /// on Clock.
        /// </summary>
        public long startTimestamp { get; set; }
        public long endTimestamp { get; set; }
        public double totalUnits { get; set; }
        public long totalTime { get; set; }
    }

    public class GetDeviceByIdResponse
    {
        public GetDeviceByIdResponse() { }
        public Device device { get; set; }
    }

    // Result container for list endpoints
    public class GetDevicesResult
    {
        public GetDevicesResult() { }
        public List<Device> devices { get; set; }
    }

    public class GetDeviceResult
    {
        public GetDeviceResult() { }
        public Device device { get; set; }
    }

    public class BeginActivationResult
    {
        public BeginActivationResult() { }
        public string activationToken { get; set; }
    }

    public class CreateUpdateDeviceResult
    {
        public CreateUpdateDeviceResult() { }
        /// <summary>
        /// The id and rev returned here mirror the _id and _rev fields that Device and
        /// DeviceUpdateBody carry.
        /// </summary>
        public bool ok { get; set; }
        public string id { get; set; }
        public string rev { get; set; }
    }

    public class DeleteDeviceResponse
    {
        public DeleteDeviceResponse() { }
        public bool ok { get; set; }
    }

    public class DeviceInfo
    {
        /// <summary>
        /// Each descriptive field starts as the text Unknown, so a DeviceInfo that is never filled
        /// in still serializes with non-null strings.
        /// </summary>
        public DeviceInfo()
        {
            this.model = "Unknown";
            this.make = "Unknown";
            this.platform = "Unknown";
            this.platformVersion = "Unknown";
            this.clientVersion = "Unknown";
        }

        public string model { get; set; }
        public string make { get; set; }
        public string platform { get; set; }
        public string platformVersion { get; set; }
        public string clientVersion { get; set; }
    }

    /// <summary>
    /// Static readonly strings rather than constants; the Device constructor uses RemoteClockingV1
    /// as its default type.
    /// </summary>
    public static class DeviceType
    {
        public static readonly string RemoteClockingV1 = "rc-app";
        public static readonly string RemoteClockingV2 = "rc-app-v2";
        public static readonly string BiometricADMS = "biometric-adms";
    }

    public class Device
    {
        /// <summary>
        /// Defaults give a new device that is active but not activated, with an empty employee list
        /// and an Unknown DeviceInfo; previousActivations, supervisorPin and lastActive are left
        /// null and supervisorFeaturesLocked false.
        /// </summary>
        public Device()
        {
            deviceType = DeviceType.RemoteClockingV1;

            isActive = true;
            isActivated = false;

            description = "New Device";

            employeeIds = new List<string>();

            deviceInfo = new DeviceInfo();

            supervisorFeaturesEnabled = true;
        }

        public string _id { get; set; }
        public string _rev { get; set; }

        public string deviceType { get; set; } // default "rc-app"

        public bool isActive { get; set; }
        public bool isActivated { get; set; }

        public string description { get; set; }

        public List<string> employeeIds { get; set; }

        public DeviceInfo deviceInfo { get; set; }

        public bool supervisorFeaturesEnabled { get; set; }

        public bool supervisorFeaturesLocked { get; set; }
        public string supervisorPin { get; set; }
        public List<DeviceInfo> previousActivations { get; set; }

        /// <summary>
        /// Nullable, so a device with no recorded activity keeps null instead of zero.
        /// </summary>
        public long? lastActive { get; set; }
    }

    // Creation body (no _id)
    internal class DeviceCreateBody
    {
        /// <summary>
        /// Beyond _id, this body also leaves out _rev, previousActivations and lastActive. The list
        /// and DeviceInfo passed in are stored as the same references, so later changes by the
        /// caller show in the body.
        /// </summary>
        public DeviceCreateBody(string deviceType, bool isActive, bool isActivated, string description, List<string> employeeIds, DeviceInfo deviceInfo, bool supervisorFeaturesEnabled, bool supervisorFeaturesLocked, string supervisorPin)
        {
            this.deviceType = deviceType;
            this.isActive = isActive;
            this.isActivated = isActivated;
            this.description = description;
            this.employeeIds = employeeIds;
            this.deviceInfo = deviceInfo;
            this.supervisorFeaturesEnabled = supervisorFeaturesEnabled;
            this.supervisorFeaturesLocked = supervisorFeaturesLocked;
            this.supervisorPin = supervisorPin;
        }

        public string deviceType { get; set; }
        public bool isActive { get; set; }
        public bool isActivated { get; set; }
        public string description { get; set; }

        public List<string> employeeIds { get; set; }

        public DeviceInfo deviceInfo { get; set; }
        public bool supervisorFeaturesEnabled { get; set; }
        public bool supervisorFeaturesLocked { get; set; }
        public string supervisorPin { get; set; }
    }

    // Update body (includes _id and _rev)
    public class DeviceUpdateBody
    {
        /// <summary>
        /// Same fields as DeviceCreateBody plus _id and _rev; like it, previousActivations and
        /// lastActive are absent and the caller's list and DeviceInfo are stored by reference.
        /// </summary>
        public DeviceUpdateBody(string _id, string _rev, string deviceType, bool isActive, bool isActivated, string description, List<string> employeeIds, DeviceInfo deviceInfo, bool supervisorFeaturesEnabled, bool supervisorFeaturesLocked, string supervisorPin)
        {
            this._id = _id;
            this._rev = _rev;
            this.deviceType = deviceType;
            this.isActive = isActive;
            this.isActivated = isActivated;
            this.description = description;
            this.employeeIds = employeeIds;
            this.deviceInfo = deviceInfo;
            this.supervisorFeaturesEnabled = supervisorFeaturesEnabled;
            this.supervisorFeaturesLocked = supervisorFeaturesLocked;
            this.supervisorPin = supervisorPin;
        }

        public string _id { get; set; }
        public string _rev { get; set; }

        public string deviceType { get; set; }
        public bool isActive { get; set; }
        public bool isActivated { get; set; }
        public string description { get; set; }

        public List<string> employeeIds { get; set; }

        public DeviceInfo deviceInfo { get; set; }
        public bool supervisorFeaturesEnabled { get; set; }
        public bool supervisorFeaturesLocked { get; set; }
        public string supervisorPin { get; set; }
    }

    // Request body for employee sync (JSON key: "employees")
    internal class EmployeeSyncRequest
    {
        public EmployeeSyncRequest() { }
        /// <summary>
        /// A plain string array, unlike the List used for errors in the matching response.
        /// </summary>
        public string[] employees { get; set; }
    }

    // Response for employee sync (JSON key: "errors")
    internal class EmployeeSyncResponse
    {
        public EmployeeSyncResponse() { }
        public List<string> errors { get; set; }
    }
    
    /// <summary>
    /// Each field is a settable property, so a deserialized employee missing a key keeps null, or
    /// false for isActive.
    /// </summary>
    public class Employee
    {
        public Employee() { }

        public string systemId { get; set; }
        public string number { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public bool isActive { get; set; }
        public string timeId { get; set; }
        public string companyId { get; set; }
        public string jobDescriptionId { get; set; }
        public string employeeGroupId { get; set; }
        public string timeGroupId { get; set; }
    }

    // Result container for the employee list endpoint
    internal class EmployeeGetResult
    {
        public EmployeeGetResult() { }
        public List<Employee> employees { get; set; } 
    }

    public class GetWebAuthTokenResponse
    {
        public string webAuthToken { get; set; }
        public string redirectBaseUrl { get; set; }

        public GetWebAuthTokenResponse()
        {
        }
    }
}
