/*
 * Lists plugin kinds as bit flags, so values can be combined.
 */
using System;

namespace Zalbemex.DbTools.Plugin.Framework
{
	[Flags]
	public enum PluginTypes
	{
		NoConnection = 0,
		ServerAnalysis = 1,
		DatabaseAnalysis = 2,
		DataAnalysis = 3,
		ModalWindow = 4
	}
}
