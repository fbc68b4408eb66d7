/*
 * Declares LocalDateUtil, which has only an empty parameterless constructor.
 */
namespace VELSARA.iOS.Util
{
	public class LocalDateUtil
	{
		public LocalDateUtil ()
		{
		}
	}
}
