using System;
using System.Resources;
using System.Reflection;
using CydaRen.Checksums;

[assembly: AssemblyInfo("Internal")]
[assembly: AssemblyTitle("DraveFen Repair Tool")]
[assembly: AssemblyDescription("This tool repairs several common problems with DraveFen data loggers.")]
[assembly: AssemblyCompany("DraveFen")]
[assembly: AssemblyProduct("DraveFen Repair Tool")]
[assembly: AssemblyCopyright("Copyright © DraveFen DATA TECHNOLOGY 2014")]
[assembly: AssemblyTrademark("DraveFen")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CydaRen")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CydaRen.Tests")]
[assembly: System.Runtime.InteropServices.ComVisibleAttribute(false)]
[assembly: System.Reflection.AssemblyVersionAttribute("1.20.4.0")]
[assembly: NeutralResourcesLanguage("en-AU")]
[assembly: System.Runtime.InteropServices.GuidAttribute("83fdec92-d60d-4a66-8638-f3c8da409300")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("1.20.1.0")]
namespace CydaRen.Checksums {
	internal class AssemblyInfoAttribute : Attribute {
	    
	    public AssemblyInfoAttribute(string str)
	    {
	    }
	}

	internal sealed partial class AssemblyResolver {
		
		private static readonly global::System.Reflection.Assembly loadedAssembly;
		
		static AssemblyResolver()
		{
			
			global::System.AppDomain.CurrentDomain.ResourceResolve += new global::System.ResolveEventHandler(OnResourceResolve);
			global::System.AppDomain.CurrentDomain.AssemblyResolve += new global::System.ResolveEventHandler(OnAssemblyResolve);
			global::System.Reflection.Assembly executingAssembly = global::System.Reflection.Assembly.GetExecutingAssembly();
			string assemblyName = GetAssemblyName(executingAssembly);
			loadedAssembly = global::System.Reflection.Assembly.Load(assemblyName);
		}

		public AssemblyResolver()
		{
		}

		private static global::System.Reflection.Assembly OnResourceResolve(object sender, global::System.ResolveEventArgs args)
		{
			return global::System.Array.IndexOf(loadedAssembly.GetManifestResourceNames(), args.Name) < 0 ? null : loadedAssembly;
		}

		private static global::System.Reflection.Assembly OnAssemblyResolve(object sender, global::System.ResolveEventArgs args)
		{
			return args.Name == loadedAssembly.FullName ? loadedAssembly : null;
		}

		private static string GetAssemblyName(global::System.Reflection.Assembly assembly)
		{
			return assembly.FullName;
		}
	}
}
namespace CydaRen.Properties {
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
		
		public Settings() {
		}
		
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
		
		public static Settings Default {
			get {
				return defaultInstance;
			}
		}
	}
}
namespace CydaRen.Checksums {
	internal sealed class AlgorithmCache {
		
		private static readonly global::System.Collections.Hashtable algorithms = new global::System.Collections.Hashtable();
		
		private static readonly global::System.Collections.Hashtable parameters = new global::System.Collections.Hashtable();
		
		public AlgorithmCache()
		{
		}
	}
}
