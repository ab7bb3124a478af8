/*
 * Host abstraction for printing console messages and saving byte arrays.
 */
namespace QuavoZa
{
	public interface IPlatform
	{
		void console(string msg);

		void saveBin(string path, byte[] bytes);
	}
}
