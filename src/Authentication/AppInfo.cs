using System;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Windows;

namespace Sonic.Authentication
{
	public class AppInfo : IAppInfo
	{
		public string Name => "WelbeTor for Windows";

		public string Version => "1.0.0"; 

		public string DeviceTypeId => "DEVICE_TYPE_ID_PLACEHOLDER";

		/// <summary>
		/// Falls back in order: hardware UUID hash, disk serial hash, machine GUID, then a random
		/// GUID kept for the life of the process.
		/// </summary>
		public string DeviceSerialId
		{
			get
			{
				string id = null;

				try
				{
					id = DeviceInfo.HardwareUuid.ToHashString();
				}
				catch { }

				try
				{
					if (string.IsNullOrEmpty(id))
					{
						id = DeviceInfo.MainDiskSerialNumber.ToHashString();
					}
				}
				catch { }

				try
				{
					if (string.IsNullOrEmpty(id))
					{
						id = DeviceInfo.MachineGuid;
					}
				}
				catch { }

				if (string.IsNullOrEmpty(id)) {
					id = FallbackId;
				}

				// Combined with the Windows user name, so each user on one machine gets a
				// different id.
				id = (System.Environment.UserName + id).ToHashString();

				return id;
			}
		}

		private static readonly string FallbackId = Guid.NewGuid().ToString("N");

		public string DeviceName => "WelbeTor";

		public bool RegisterDeviceNameWithPanda => false;

		/// <summary>
		/// The application's own folder, whatever the working directory it was started from.
		/// </summary>
		public string LocalStoragePath => AppDomain.CurrentDomain.BaseDirectory;

		public string HttpUserAgentName => "WelbeTor";
	}
}
