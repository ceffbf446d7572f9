using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Windows;

#if CommonSet
using Common;
#endif

namespace Base
{
    public partial class App : Application
    {
        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
        }
        public static Dictionary<string, Assembly> LoadedAssemblies = new Dictionary<string, Assembly>();

        public static Assembly getAssembly(string Name)
        {
            string name = new AssemblyName(Name).Name;
            if (LoadedAssemblies.ContainsKey(name))
                return LoadedAssemblies[name];
            
            Assembly executingAssembly = Assembly.GetEntryAssembly();
            Stream stream = executingAssembly != null ? executingAssembly.GetManifestResourceStream("Base.dll." + name + ".dll.gz") : null;
            
            try 
            {
                if (stream == null)
                    return null;

                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);

                GZipStream gzipStream = new GZipStream(new MemoryStream(buffer), CompressionMode.Decompress);
                MemoryStream stream2 = new MemoryStream();
                
                try
                {
                    gzipStream.CopyTo(stream2);
                    gzipStream.Close();
                    executingAssembly = Assembly.Load(stream2.ToArray());
                    LoadedAssemblies[name] = executingAssembly;
                    return executingAssembly;
                }
                catch(Exception)
                {
                    
                }
                return null;
            }
            finally 
            {
                if (stream != null)
                    stream.Close();
            }
        }
        private Assembly OnAssemblyResolve(object a, ResolveEventArgs b)
        {
            return getAssembly(b.Name);
        }
    }
}
