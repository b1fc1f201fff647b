/*
 * A named, collectible AssemblyLoadContext, so it can be unloaded; Load returns null, which leaves
 * assembly resolution to the default context.
 */
using System.Runtime.Loader;
using System.Reflection;
using System.Xml.Serialization;

namespace ApplicationLogic.Scripting
{
	public class AppLoadContext : AssemblyLoadContext
	{
		public AppLoadContext(string name) : base(name, isCollectible: true)
		{

		}

		protected override Assembly? Load(AssemblyName assemblyName)
		{
			return null;
		}
	}

}
