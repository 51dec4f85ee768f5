/*
 * Contract for packet types that turn themselves into bytes.
 */
namespace ConfigurationManagement.Interface
{
	public interface IPackage
	{

      byte[] ToBytes();

    }
}
