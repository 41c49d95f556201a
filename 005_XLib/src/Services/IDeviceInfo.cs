/*
 * Exposes device details as a dictionary of string keys and values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace XLib.Services
{
	public interface IDeviceInfo
	{
		Dictionary<String, String> DeviceInfo { get; }
    }
}
