/*
 * Resolves assemblies the runtime cannot find by loading DEFLATE-compressed DLLs embedded as
 * manifest resources. Each assembly it loads is cached under its simple name, so later requests
 * for that name reuse it.
 */
using WelviZa.Cleaner;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;

namespace WelviZa.Cleaner
{
	public partial class App : Application
	{
		public App()
		{
			AppDomain.CurrentDomain.AssemblyResolve += _OnResolveEventHandler;
		}

		private Assembly _OnResolveEventHandler(object sender, ResolveEventArgs args)
		{
			string name = new AssemblyName(args.Name).Name;
			if (LoadedAssemblies.ContainsKey(name))
			{
				return LoadedAssemblies[name];
			}
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			executingAssembly.GetManifestResourceNames();
			using (Stream stream = executingAssembly?.GetManifestResourceStream($"cleaner.{name}.dll"))
			{
				if (stream != null)
				{
					MemoryStream memoryStream = new MemoryStream();
					DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
					deflateStream.CopyTo(memoryStream);
					deflateStream.Close();
					executingAssembly = Assembly.Load(memoryStream.GetBuffer());
					LoadedAssemblies[name] = executingAssembly;
					return executingAssembly;
				}
			}
			return null;
		}

		public static Dictionary<string, Assembly> LoadedAssemblies = new Dictionary<string, Assembly>();
	}
}
