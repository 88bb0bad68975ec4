/*
 * Holds a device identifier and name as two plain string properties.
 */
namespace TalreMex
{
	public class DeviceInfo
	{
		public string device_id { get; set; }
		public string device_name { get; set; }
	}
}
