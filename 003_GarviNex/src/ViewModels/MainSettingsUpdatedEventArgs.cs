/*
 * Event data carrying the name of a changed setting and its new value as an untyped object.
 */
using System;
using AlvoTro.Config;
using AlvoTro.Platform;

namespace GarviNex.ViewModels
{
	public class MainSettingsUpdatedEventArgs : EventArgs
	{
		public string Setting;
		public object Value;

		public MainSettingsUpdatedEventArgs(string setting, object value)
		{
			this.Setting = setting;
			this.Value = value;
		}
	}
}
