// Stand-in for FParser's hidden strings (Resources.StringResolver): property, column, file and
// element names, labels and formats are reached only through numbered ids. Each call gives back
// a placeholder made from the id, never a text: the same for the same id, distinct between ids,
// and valid as an XML name and as a file name.
namespace Resources;

internal static class StringResolver
{
	public static string Get(int id) => "s" + id;

	public static string Resolve(int id) => Get(id);

	public static string GetString(int id) => Get(id);
}
