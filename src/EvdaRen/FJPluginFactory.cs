/*
 * Exposes the plugin to the host under a fixed display name and GUID, returning a new FJPlugin on
 * each CreateInstance call.
 */
using System;
using TFlex;

namespace WELBETOR.Plugins.Intergration.EvdaRen
{
	public class FJPluginFactory : PluginFactory
	{
		public override string Name
		{
			get
			{
				return "IN-CAD EvdaRen Plugin";
			}
		}

		public override Guid ID
		{
			get
			{
				return new Guid("ff10733a-01f0-40d2-8bbe-a18fb5f6622b");
			}
		}

		public override Plugin CreateInstance()
		{
			return new FJPlugin(this);
		}
	}
}
