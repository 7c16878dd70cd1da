/*
 * Static class with an empty static constructor and no other members or state.
 */
using System.Web;

static public class DynamicAssemblyLoader
{
	static DynamicAssemblyLoader()
	{
	}
}
