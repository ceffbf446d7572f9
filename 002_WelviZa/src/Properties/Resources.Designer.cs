using System.Resources;

namespace cleaner.Properties
{
	/// <summary>The strongly typed access to Resources.resx.</summary>
	internal class Resources
	{
		static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("cleaner.Properties.Resources", typeof(Resources).Assembly);

		/// <summary>The genre catalogue, one genre a line, in the format that Genre.Parse reads.</summary>
		internal static string genres => ResourceManager.GetString("genres");
	}
}
