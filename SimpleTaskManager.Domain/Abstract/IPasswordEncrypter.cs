/*
 * Contract for turning a plain password string into a hashed string.
 */
namespace SimpleTaskManager.Domain.Abstract
{
	public interface IPasswordEncrypter
	{
		string HashPassword(string password);
	}
}
