/*
 * Body that passes a raw byte array through unchanged.
 */
using ConfigurationManagement.Interface;
using ConfigurationManagement.Tool;

namespace ConfigurationManagement.Library.Package
{
	public class CustomPackage : IPackage
	{

		public byte[] Data { get; set; }

		

		public CustomPackage(byte[] data)
		{
			Data = data;
		}

		public byte[] ToBytes()
		{
			// Returns the same array as Data, not a new one.
			return Data;
		}
	}
}
